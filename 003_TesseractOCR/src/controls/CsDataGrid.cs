using System.Windows.Controls;

namespace TesseractOCR.controls
{
    /// <summary>
    /// データグリッド：カスタムコントロール
    /// </summary>
    public class CsDataGrid : DataGrid
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsDataGrid()
        {
        }
    }
}
