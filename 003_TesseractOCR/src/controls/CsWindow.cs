/*
 * Window subclass whose only change is to open centred over the window set as its Owner.
 */
using System.Windows;
using System.Windows.Controls;

namespace TesseractOCR.controls
{
    /// <summary>
    /// ウインドウ：カスタムコントロール
    /// </summary>
    public class CsWindow : Window
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CsWindow()
        {
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
    }
}
