using System.Windows.Controls;

namespace TesseractOCR.controls
{
    /// <summary>
    /// チェックボックス：カスタムコントロール
    /// </summary>
    public class CsCheckBox : CheckBox
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsCheckBox()
        {
        }
    }
}
