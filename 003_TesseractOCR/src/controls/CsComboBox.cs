using System.Windows.Controls;

namespace TesseractOCR.controls
{
    /// <summary>
    /// コンボボックス：カスタムコントロール
    /// </summary>
    public class CsComboBox : ComboBox
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsComboBox()
        {
        }
    }
}
