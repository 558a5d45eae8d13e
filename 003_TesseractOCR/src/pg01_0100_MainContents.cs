/*
 * Builds the top-menu page. On construction it loads the not-yet-downloaded job list and the
 * report-definition list into its view model, binds that model as the DataContext, and hooks the
 * grid events. After the page has loaded, it relabels the host window's F1–F3, F5–F9, F11 and F12
 * buttons and attaches handlers to them. Those handlers open report, job and settings windows
 * owned by the host, start the OCR manager, reload the lists or close the host. Grid double-clicks
 * and host activation simulate clicks on F2, F6 and F9, so they run through the same handlers.
 * Making a report row current stores its id in the view model, which then reloads that report's
 * job list.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using TesseractOCR.controls;
using TesseractOCR.modelbase;

namespace TesseractOCR
{
    /// <summary>
    /// pg01_0100_Main のビジネスロジックを記述するクラス
    /// </summary>
    public partial class pg01_0100_Main : CsPage
    {
        #region ViewModelを紐づけ
        /// <summary>
        /// ViewModelを紐づけ
        /// </summary>
        private ViewModel ThisViewModel = new ViewModel();
        #endregion
        #region ビルドアウトメソッド
        /// <summary>
        /// ScreenID : pg01_0100_Main
        /// ModuleName : トップメニュー
        /// Create Date : 2022/03/25
        /// コンストラクタ
        /// </summary>
        public pg01_0100_Main()
        {
            // InitializeComponent has to run first, because dgReport and dgJob are created by it
            // and SetEvents attaches handlers to them.
            InitializeComponent();

            //一覧データをバインド
            ThisViewModel.RefreshDtYetDownload();
            // The job list is not loaded here. DtJob stays unset until a report row becomes
            // current (through intCurrentReportId) or the F9 handler calls RefreshDtJob.
            ThisViewModel.RefreshDtReport();
           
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
            // The job grid follows whichever report row is current, not only the selected one,
            // because this handler feeds intCurrentReportId on every current-cell move.
            dgReport.CurrentCellChanged += new EventHandler<EventArgs>(dgReport_CurrentCellChanged);
            // Function-button setup waits for Loaded, so it works on the BaseWindow that hosts the
            // page at that time.
            this.Loaded += pg01_0100_Main_Loaded_SetEventsToBaseWindow;
            this.dgReport.MouseDoubleClick += dgReport_MouseDoubleClick;
            this.dgJob.MouseDoubleClick += dgJob_MouseDoubleClick;
        }
        #endregion
        #region イベント制御

        /// <summary>
        /// 親画面Activateイベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param> 
        private void BaseWindow_Activated(object sender, EventArgs e)
        {
            // Every activation of the host, for example when focus returns from a child window,
            // reloads all three lists through the F9 handler.
            BaseWindow.btnF9.PerformClick();
        }

        /// <summary>
        /// ジョブ一覧行ダブルクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param> 
        private void dgJob_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the job grid goes through F6. With no row selected, F6 shows a
            // message and opens nothing.
            BaseWindow.btnF6.PerformClick();
        }

        /// <summary>
        /// 帳票一覧行ダブルクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param> 
        private void dgReport_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click on the report grid goes through F2, which opens the selected report
            // or asks for a selection.
            BaseWindow.btnF2.PerformClick();
        }

        /// <summary>
        /// 親画面がセットしてある場合、このページのファンクションキーをセットする。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pg01_0100_Main_Loaded_SetEventsToBaseWindow(object sender, RoutedEventArgs e)
        {
            // Returning to the host window then triggers the F9 reload.
            BaseWindow.Activated += BaseWindow_Activated;

            // Each button gets a caption and a Click handler. The handlers read this page's grids
            // and view model.
            BaseWindow.btnF1.Content = "帳票新規";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF1.Click += F1Button_Click;     //　編集ボタンのイベントをセット。
            BaseWindow.btnF2.Content = "帳票詳細";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF2.Click += F2Button_Click;     //　編集ボタンのイベントをセット。
            BaseWindow.btnF3.Content = "帳票一覧";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF3.Click += F3Button_Click;     //　編集ボタンのイベントをセット。

            // F4 and F10 are not touched by this page.
            BaseWindow.btnF5.Content = "ジョブ新規";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF5.Click += F5Button_Click;     //　編集ボタンのイベントをセット。
            BaseWindow.btnF6.Content = "ジョブ詳細";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF6.Click += F6Button_Click;     //　編集ボタンのイベントをセット。
            BaseWindow.btnF7.Content = "ジョブ一覧";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF7.Click += F7Button_Click;     //　編集ボタンのイベントをセット。
            BaseWindow.btnF8.Content = "OCR実行";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF8.Click += F8Button_Click;     //　編集ボタンのイベントをセット。

            // F9 is also the shared reload path: host activation and jobWindow_Closed both trigger
            // it instead of calling the view model directly.
            BaseWindow.btnF9.Content = "画面更新";       //　編集ボタンのキャプションをセット。
            BaseWindow.btnF9.Click += F9Button_Click;     //　編集ボタンのイベントをセット。

            BaseWindow.btnF11.Content = "各種設定";           //　編集ボタンのキャプションをセット。      
            BaseWindow.btnF11.Click += F11Button_Click;         //　編集ボタンのイベントをセット。　
            BaseWindow.btnF12.Content = "終了";           //　編集ボタンのキャプションをセット。      
            BaseWindow.btnF12.Click += F12Button_Click;         //　編集ボタンのイベントをセット。　            
        }
        #endregion

        #region ビジネスロジック

        /// <summary>
        /// 一覧行選択イベント
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dgReport_CurrentCellChanged(object sender, EventArgs e)
        {
            // CurrentItem can be null, for example when the grid has no current row. In that case
            // the previous report id is kept and the job list is left as it is.
            DataRowView dr = (DataRowView)dgReport.CurrentItem;
            if (dr != null)
            {
                //現在選択中帳票Idセット
                ThisViewModel.intCurrentReportId = (int)dr["intReportId"];
            }
        }

        /// <summary>
        /// F1ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F1Button_Click(object sender, RoutedEventArgs e)
        {
            // F1 opens the report page without an id, which matches its "new report" caption.
            // Setting Owner keeps the child window in front of the host and minimises it with the
            // host.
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
            // F2 uses SelectedItem rather than intCurrentReportId, so it opens the highlighted
            // row. With no selection it shows a message and returns.
            DataRowView dr = (DataRowView)dgReport.SelectedItem;
            if (dr == null)
            {
                ProjectCommon.ShowMessage(this.BaseWindow, "帳票定義一覧を選択してください。", MessageBoxButton.OK);
                return;
            }

            // The report id is unboxed as int and passed to the report page as a string.
            BaseWindow rpt = new BaseWindow(new pg02_0200_Rpt(((int)dr["intReportId"]).ToString()));
            rpt.Owner = this.BaseWindow;
            rpt.Show();
        }

        /// <summary>
        /// F3ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F3Button_Click(object sender, RoutedEventArgs e)
        {
            // F3 opens the report-definition list page in a new window owned by the host.
            BaseWindow rpt = new BaseWindow(new pg02_0100_Rpt());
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
            // A new job needs a report, so F5 also requires a selected row in the report grid.
            DataRowView dr = (DataRowView)dgReport.SelectedItem;
            if (dr == null)
            {
                ProjectCommon.ShowMessage(this.BaseWindow, "帳票定義一覧を選択してください。", MessageBoxButton.OK);
                return;
            }

            // The report id reaches the job page through SetRptId after the page is constructed
            // and before the window is shown.
            BaseWindow job = new BaseWindow(new pg03_0200_Job());
            ((pg03_0200_Job)job.ThisPage).SetRptId(((int)dr["intReportId"]).ToString());
            // Only windows opened here get the Closed handler, so only new-job windows can trigger
            // a reload when they close.
            job.Closed += jobWindow_Closed;
            job.Owner = this.BaseWindow;
            job.Show();
        }

        /// <summary>
        /// F6ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F6Button_Click(object sender, RoutedEventArgs e)
        {
            // F6 reads intJobId from the selected job-grid row and opens that job in an owned
            // window.
            DataRowView dr = (DataRowView)dgJob.SelectedItem;
            if (dr == null)
            {
                ProjectCommon.ShowMessage(this.BaseWindow, "ジョブ一覧を選択してください。", MessageBoxButton.OK);
                return;
            }

            BaseWindow job = new BaseWindow(new pg03_0200_Job(((int)dr["intJobId"]).ToString()));
            job.Owner = this.BaseWindow;
            job.Show();
        }

        /// <summary>
        /// ジョブウィンドウが閉じられた時のイベント処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void jobWindow_Closed(object sender, EventArgs e)
        {
            // sender is the closed host window. Its page is cast back to pg03_0200_Job to read
            // fblnIsUpdated, and the lists are reloaded only when that flag is true.
            if (((pg03_0200_Job)((BaseWindow)sender).ThisPage).fblnIsUpdated)
            {
                //ジョブ一覧リフレッシュのため
                BaseWindow.btnF9.PerformClick();
            }
        }

        /// <summary>
        /// F7ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F7Button_Click(object sender, RoutedEventArgs e)
        {
            // F7 opens the job list page in an owned window.
            BaseWindow job = new BaseWindow(new pg03_0100_Job());
            job.Owner = this.BaseWindow;
            job.Show();
        }

        /// <summary>
        /// F8ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F8Button_Click(object sender, RoutedEventArgs e)
        {
            //マネージャを起動
            ProjectCommon.StartOcrManager();
        }

        /// <summary>
        /// F9ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F9Button_Click(object sender, RoutedEventArgs e)
        {
            // The wait cursor spans three synchronous reloads. RefreshDtJob uses the report id
            // last stored from the report grid.
            Mouse.SetCursor(Cursors.Wait);

            ThisViewModel.RefreshDtYetDownload();
            ThisViewModel.RefreshDtReport();
            ThisViewModel.RefreshDtJob();

            Mouse.SetCursor(Cursors.Arrow);
        }

        /// <summary>
        /// F11ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F11Button_Click(object sender, RoutedEventArgs e)
        {
            // F11 opens the pg90_0100_Opt page, which is captioned as settings, in an owned
            // window.
            BaseWindow rpt = new BaseWindow(new pg90_0100_Opt());
            rpt.Owner = this.BaseWindow;
            rpt.Show();
        }


        /// <summary>
        /// F12ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F12Button_Click(object sender, RoutedEventArgs e)
        {
            // F12 closes the host window, and the page goes with it.
            BaseWindow.Close();
        }

        /// <summary>
        /// ダウンロードボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbtDownLoad_Click(object sender, RoutedEventArgs e)
        {
            //ダウンロードを実行
            ProjectCommon.DonloadFile((int)((DataRowView)((Button)sender).Tag)["intJobId"], true);

            //再表示
            ThisViewModel.RefreshDtYetDownload();
        }

        /// <summary>
        /// 詳細ボタン押下制御
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void cbtDetail_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's Tag is read as the DataRowView of its row. A null Tag shows the
            // same message as an empty F6 selection.
            DataRowView dr = (DataRowView)((Button)sender).Tag;
            if (dr == null)
            {
                ProjectCommon.ShowMessage(this.BaseWindow, "ジョブ一覧を選択してください。", MessageBoxButton.OK);
                return;
            }

            // This opens the job in the same way as F6, but takes the job from the button's row
            // rather than from the grid selection.
            BaseWindow job = new BaseWindow(new pg03_0200_Job(((int)dr["intJobId"]).ToString()));
            job.Owner = this.BaseWindow;
            job.Show();
        }

        #endregion
    }

}
