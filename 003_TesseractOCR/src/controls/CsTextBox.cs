/*
 * TextBox whose Mode property, stored as a dependency property, selects a character filter: digits
 * only, digits with commas, digits with hyphens, or none. Typed input is checked in
 * PreviewTextInput against the text it would produce and is refused when that fails. TextChanged
 * catches changes that arrive by other routes and strips every disallowed character. Both paths
 * share one regex check.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TesseractOCR.controls
{
    /// <summary>
    /// テキストボックス：カスタムコントロール
    /// </summary>
    public class CsTextBox : TextBox
    {
        /// <summary>
        /// 入力モード
        /// </summary>
        public enum InputMode
        {
            None, NumberOnly, Number, Zip
        }

        /// <summary>
        /// 入力モードプロパティ
        /// </summary>
        public InputMode Mode
        {
            // The property only wraps the static get and set methods, so XAML and code share one
            // stored value.
            get { return GetMode(this); }
            set { SetMode(this, value); }
        }

        /// <summary>
        /// 入力モードプロパティ取得関数。(XAMLマークアップ用)
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static InputMode GetMode(DependencyObject obj)
        {
            return (InputMode)obj.GetValue(ModeProp);
        }

        /// <summary>
        /// 入力モードプロパティ 設定関数。(XAMLマークアップ用)
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="value"></param>
        public static void SetMode(DependencyObject obj, InputMode value)
        {
            // The attached form lets the value be set from markup; it has effect only on a
            // CsTextBox, whose handlers read it.
            obj.SetValue(ModeProp, value);
        }

        /// <summary>
        /// 入力モードプロパティ
        /// </summary>
        public static readonly DependencyProperty ModeProp
            = DependencyProperty.RegisterAttached(
                "Mode",
                typeof(InputMode),
                typeof(CsTextBox),
                new FrameworkPropertyMetadata(InputMode.None));

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsTextBox()
        {
            // The handlers are attached in the constructor, so every instance filters input from
            // creation.
            this.PreviewKeyDown += CsTextBox_PreviewKeyDown;
            this.PreviewTextInput += CsTextBox_PreviewTextInput;
            this.TextChanged += CsTextBox_TextChanged;
        }

        /// <summary>
        /// PreviewKeyDownイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CsTextBox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            MoveFocus_PreviewKeyDown(sender, e);
        }

        /// <summary>
        /// TextChangedイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CsTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            InputCheck_TextChanged(sender, e);
        }

        /// <summary>
        /// PreviewTextInputイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CsTextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            InputCheck_PreviewTextInput(sender, e);
        }

        /// <summary>
        /// PreviewTextInputイベントの入力チェック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputCheck_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The text is built as it would look after the input replaces the selection. Worked
            // example: Text "1234", SelectionStart 1, SelectionLength 2 and input "9" give "1" +
            // "9" + "4" = "194".
            string strCheck
                = this.Text.Substring(0, this.SelectionStart)
                  + e.Text
                  + this.Text.Substring(this.SelectionStart + this.SelectionLength,
                    this.Text.Length - this.SelectionStart - this.SelectionLength);

            // Setting Handled to true drops the input, so the text is left as it was.
            e.Handled = !_inputCheck(strCheck);//チェック結果
        }

        /// <summary>
        /// TextChangedイベントの入力チェック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void InputCheck_TextChanged(object sender, TextChangedEventArgs e)
        {
            // This handles changes that bypass PreviewTextInput, such as pasting or setting Text
            // from code.
            string strCheck = this.Text;//コントロールのテキスト
            // The filtered text passes the check, so the TextChanged raised by assigning it stops
            // after one more pass.
            if (!_inputCheck(strCheck))
            {
                //NGの場合

                //チェックOKの文字のみを返す
                string strOK = "";
                // Each character is checked alone. In Number mode, "1a,2" becomes "1,2".
                for (int i = 0; i < this.Text.Length; i++)
                {
                    if (_inputCheck(this.Text.Substring(i, 1)))
                    {
                        strOK += this.Text.Substring(i, 1);
                    }
                }
                //チェックOKの文字をセット
                this.Text = strOK;
            }
        }

        /// <summary>
        /// 入力チェック
        /// </summary>
        /// <param name="text">チェック文字</param>
        /// <returns></returns>
        private bool _inputCheck(string text)
        {
            // With no mode set, every text is accepted.
            if (this.Mode == InputMode.None)
                return true;

            string strRegex = "";//正規表現の正規表現
            if (this.Mode == InputMode.Number)
            {
                //数値値(カンマOK)
                strRegex = @"[^0-9,]+";
            }
            else if (this.Mode == InputMode.NumberOnly)
            {
                //数値のみ
                strRegex = @"[^0-9]+";
            }
            else if (this.Mode == InputMode.Zip)
            {
                //数値(ハイフンOK)
                strRegex = @"[^0-9\-]+";
            }
            // The pattern matches any disallowed character, so a match means rejection. Empty text
            // has no match and passes, so the box can be cleared. Position and count are not
            // checked: ",,1" passes in Number mode, and "--" passes in Zip mode.
            var reg = new Regex(strRegex, RegexOptions.IgnoreCase);

            if (reg.IsMatch(text))
                return false;
            else
                return true;
        }

        /// <summary>
        /// PreviewKeyDownイベントの移動制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MoveFocus_PreviewKeyDown(object sender, KeyEventArgs e)
        {

        }

    }
}
