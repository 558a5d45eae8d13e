/*
 * Hosts a page in a frame and lets F1 to F12 trigger the button of the same number. The page
 * constructor links the page and window both ways, takes the page's title, hides the function-key
 * grid, navigates to the page and then attaches handlers. The grid reappears once loading
 * completes.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;

namespace TesseractOCR.controls
{
    /// <summary>
    /// BaseWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BaseWindow :CsWindow
    {
        public CsPage ThisPage { get; set; }
        /// <summary>
        /// Attaches no handlers, so function keys and the grid reveal work only through the page
        /// constructor.
        /// </summary>
        public BaseWindow()
        {
            InitializeComponent();
        }
        public BaseWindow(CsPage showpage)
        {
            InitializeComponent();

            this.ThisPage = showpage;
            // Back-reference so the page can reach the window hosting it.
            ThisPage.BaseWindow = this;

            this.Title = ThisPage.Title;
            // Kept hidden until LoadCompleted, so the buttons appear only after the page has
            // loaded.
            gdFunctionKey.Visibility = Visibility.Collapsed;

            MainFrame.Navigate(this.ThisPage);

            SetEvents();
        }
        public void SetEvents()
        {
            MainFrame.LoadCompleted += MainFrame_LoadCompleted;
            // Preview event, so the window sees function keys before focused controls inside the
            // page.
            this.PreviewKeyDown += BaseWindow_PreviewKeyDown;
        }

        private void MainFrame_LoadCompleted(object sender, NavigationEventArgs e)
        {
            gdFunctionKey.Visibility = Visibility.Visible;
        }
        private void BaseWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.F1:
                    btnF1.PerformClick();
                    break;
                case Key.F2:
                    btnF2.PerformClick();
                    break;
                case Key.F3:
                    btnF3.PerformClick();
                    break;
                case Key.F4:
                    btnF4.PerformClick();
                    break;
                case Key.F5:
                    btnF5.PerformClick();
                    break;
                case Key.F6:
                    btnF6.PerformClick();
                    break;
                case Key.F7:
                    btnF7.PerformClick();
                    break;
                case Key.F8:
                    btnF8.PerformClick();
                    break;
                case Key.F9:
                    btnF9.PerformClick();
                    break;
                case Key.F10:
                    btnF10.PerformClick();
                    break;
                // WPF reports a lone F10 as a system key with the real key in SystemKey, so F10
                // can arrive here too.
                case Key.System:
                    if (e.SystemKey == Key.F10)
                        btnF10.PerformClick();
                    break;
                case Key.F11:
                    btnF11.PerformClick();
                    break;
                case Key.F12:
                    btnF12.PerformClick();
                    break;
                default:
                    break;
            }
        }
    }
}
