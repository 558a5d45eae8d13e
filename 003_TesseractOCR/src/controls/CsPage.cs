using System.Windows.Controls;

namespace TesseractOCR.controls
{
    /// <summary>
    /// ページ：カスタムコントロール
    /// </summary>
    public class CsPage : Page
    {
        /// <summary>
        /// 参照元格納プロパティ
        /// </summary>
        public BaseWindow BaseWindow { get; set; } = null;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsPage()
        {
        }
    }
}
