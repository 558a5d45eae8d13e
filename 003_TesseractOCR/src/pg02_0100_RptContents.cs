using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TesseractOCR.controls;
using TesseractOCR.modelbase;


namespace TesseractOCR
{
    /// <summary>
    /// pg02_0100_Rptのビジネスロジックを記述するクラス
    /// </summary>
    public partial class pg02_0100_Rpt : CsPage
    {
        #region ViewModelを紐づけ
        /// <summary>
        /// ViewModelを紐づけ
        /// </summary>
        private ViewModel ThisViewModel = new ViewModel();
        #endregion

        #region ビルドアウトメソッド
        /// <summary>
        /// ScreenID : pg02_0100_Rpt
        /// ModuleName : 帳票定義一覧画面
        /// Create Date : 2022/03/25
        /// コンストラクタ
        /// </summary>
        public pg02_0100_Rpt()
        {
            InitializeComponent();

            //Viewモデルを紐づけ
            this.DataContext = ThisViewModel;

            //画面のイベントをセット
            this.SetEvents();
        }

        /// <summary>
        /// 画面のイベントをセットする。
        /// </summary>
        private void SetEvents()
        {
            //親画面Loadedイベント
            this.Loaded += pg02_0100_Rpt_Loaded_SetEventsToBaseWindow;

            //一覧イベント
            this.btnSeach.Click += btnSeach_Click;
            this.dg.MouseDoubleClick += dg_MouseDoubleClick;
        }
        #endregion
        #region イベント制御

        /// <summary>
        /// 検索ボタン押下(F5ボタン押下と同じ)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSeach_Click(object sender, RoutedEventArgs e)
        {
            // The search button goes through F5 so that the screen has only one search path.
            BaseWindow.btnF5.PerformClick();
        }

        /// <summary>
        /// 一覧ダブルクリック(F2ボタン押下と同じ)
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dg_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double click goes through F2, which checks for a selected row first.
            BaseWindow.btnF2.PerformClick();
        }

        /// <summary>
        /// 親画面がセットしてある場合、このページのファンクションキーをセットする。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pg02_0100_Rpt_Loaded_SetEventsToBaseWindow(object sender, RoutedEventArgs e)
        {
            // Handlers are added on each Loaded event, so loading the page again would add
            // duplicate handlers.
            BaseWindow.btnF1.Content = "新規";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF1.Click += F1Button_Click;     //　編集ボタンのイベントをセット。

            BaseWindow.btnF2.Content = "詳細";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF2.Click += F2Button_Click;     //　編集ボタンのイベントをセット。

            BaseWindow.btnF5.Content = "検索";             //　検索ボタンのキャプションをセット。
            // F5 on this page searches, unlike the main menu where F5 creates a job.
            BaseWindow.btnF5.Click += F5Button_Click;           //　検索ボタンのイベントをセット。

            BaseWindow.btnF12.Content = "終了";           //　編集ボタンのキャプションをセット。      
            BaseWindow.btnF12.Click += F12Button_Click;         //　編集ボタンのイベントをセット。　            
        }
        
        /// <summary>
        /// F1ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F1Button_Click(object sender, RoutedEventArgs e)
        {
            BaseWindow rpt = new BaseWindow(new pg02_0200_Rpt());
            rpt.Owner = this.BaseWindow;
            rpt.Show();
        }

        /// <summary>
        /// F2ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F2Button_Click(object sender, RoutedEventArgs e)
        {
            // The id is turned into a string directly, so any value type in the cell works here.
            DataRowView dr = (DataRowView)dg.SelectedItem;
            if (dr == null)
            {
                ProjectCommon.ShowMessage(this.BaseWindow, "対象行を選択してください。",MessageBoxButton.OK);
                return;
            }

            // Detail windows are modeless and owned by the host window.
            BaseWindow rpt = new BaseWindow(new pg02_0200_Rpt(dr["intReportId"].ToString()));
            rpt.Owner = this.BaseWindow;
            rpt.Show();
        }

        /// <summary>
        /// F5ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F5Button_Click(object sender, RoutedEventArgs e)
        {
            //検索条件で一覧を取得し直す。
            ThisViewModel.RefreshDtReport(); //再セット
        }

        /// <summary>
        /// F12ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F12Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing the host also closes the detail windows it owns.
            BaseWindow.Close();
        }
        #endregion
    }

}
