/*
 * Lists OCR jobs from a database on a WPF page, with search filters, and opens a window to create
 * a job or to view the selected one. The page's own search button and grid double-click forward to
 * the host window's F5 and F2 buttons, so each action is handled in one place. Those host buttons
 * get their labels and handlers only when the page's Loaded event fires. The nested view model
 * holds the filter values bound from the screen. It builds a parameterised SELECT from whichever
 * filters are non-empty and replaces the bound job table with the result.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using System.Windows.Input;
using TesseractOCR.controls;
using TesseractOCR.modelbase;

namespace TesseractOCR
{
    public partial class pg03_0100_Job : CsPage
    {
        /// <summary>
        /// One view model per page, used as the DataContext. F5 refreshes write into it, so the
        /// bound grid and filter controls see the same instance.
        /// </summary>
        private ViewModel ThisViewModel = new ViewModel();
        public pg03_0100_Job()
        {
            InitializeComponent();

            // Set after InitializeComponent so the XAML bindings resolve against ThisViewModel.
            DataContext = ThisViewModel;

            SetEvents();
        }
        private void SetEvents()
        {
            //Loaded
            this.Loaded += pg03_0100_Job_Loaded_SetEventsToBaseWindow;

            //Control Event
            //検索
            this.btnSeach.Click += btnSeach_Click;

            // A double-click anywhere on the grid goes through the F2 path. If no row is selected
            // at that moment, F2 shows the select-a-row warning instead of opening a window.
            dg.MouseDoubleClick += dg_MouseDoubleClick;
        }
        /// <summary>
        /// 検索ボタン処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSeach_Click(object sender, RoutedEventArgs e)
        {
            // Triggers the host window's F5 button so the search button and the F5 key run the
            // same refresh handler.
            BaseWindow.btnF5.PerformClick();
        }
        /// <summary>
        /// 対象一覧ダブルクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dg_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            BaseWindow.btnF2.PerformClick();
        }

        /// <summary>
        /// ベースウィンドウのボタンにイベントを登録
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void pg03_0100_Job_Loaded_SetEventsToBaseWindow(object sender, RoutedEventArgs e)
        {
            // Only F1, F2, F5 and F12 get a label and a handler here. Any other host button is
            // left as the host window set it.
            BaseWindow.btnF1.Content = "新規";
            BaseWindow.btnF1.Click += F1Button_Click;
            BaseWindow.btnF2.Content = "詳細";
            BaseWindow.btnF2.Click += F2Button_Click;
            BaseWindow.btnF5.Content = "検索";
            BaseWindow.btnF5.Click += F5Button_Click;
            BaseWindow.btnF12.Content = "終了";
            BaseWindow.btnF12.Click += F12Button_Click;
        }

        /// <summary>
        /// F1ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F1Button_Click(object sender, RoutedEventArgs e)
        {
            //OCRジョブ登録画面へ遷移
            BaseWindow baseWindow = new BaseWindow(new pg03_0200_Job());
            // With the new window owned by this page's host window, WPF keeps it above that
            // window. Show is modeless, so the list stays usable, and it is not refreshed when the
            // new window closes; the user must search again to see changes.
            baseWindow.Owner = this.BaseWindow;
            baseWindow.Show();
        }

        /// <summary>
        /// F2ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F2Button_Click(object sender, RoutedEventArgs e)
        {
            //選択行のintJobIdを取得
            DataRowView selectedRow = (DataRowView)dg.SelectedItem;

            // Stays empty only on the path that returns early, so the detail window always
            // receives an id read from the row.
            String strJobId = "";
            // The cast expects grid items to be DataRowView, as produced when the grid is bound to
            // a DataTable such as DtJob.
            if (selectedRow != null)
            {
                // intJobIdを取得
                strJobId = selectedRow["intJobId"].ToString();
            }
            else
            {
                //未選択ならワーニングメッセージを出してreturn
                ProjectCommon.ShowMessage(BaseWindow, "対象行を選択してください。", MessageBoxButton.OK);
                // Returning here means no window opens when nothing is selected.
                return;
            }

            //OCRジョブ登録画面へ遷移
            BaseWindow baseWindow = new BaseWindow(new pg03_0200_Job(strJobId));
            // The id is the intJobId column as text; the query maps a NULL id to 0, so the value
            // is never empty here.
            baseWindow.Owner = this.BaseWindow;
            baseWindow.Show();
        }

        /// <summary>
        /// F5ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F5Button_Click(object sender, RoutedEventArgs e)
        {
            // Reads the filter values as they are at the moment of the click.
            ThisViewModel.RefreshDtJob();
        }

        /// <summary>
        /// F12ボタン押下時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F12Button_Click(object sender, RoutedEventArgs e)
        {
            //Windowを閉じる
            BaseWindow.Close();
        }

        /// <summary>
        /// ViewModelクラス
        /// </summary>
        public class ViewModel : ViewModelBase
        {
            /// <summary>
            /// ステータス定義
            /// </summary>
            private ObservableCollection<String> _statusItems;

            /// <summary>
            /// 未・済定義
            /// </summary>
            private const string DownLoadYet = "未";
            /// <summary>
            /// These two strings are both the combo box items and the values RefreshDtJob compares
            /// against, so changing one changes the display text and the filter match together.
            /// </summary>
            private const string DownLoadAlready = "済";

            /// <summary>
            /// ダウンロード未・済定義
            /// </summary>
            private ObservableCollection<String> _downloadKbn;

            // 検索条件
            public string strJobId
            {
                get
                {
                    return _strJobId;
                }
                set
                {
                    _strJobId = value;
                    NotifyPropertyChanged("strJobId");
                }
            }
            public string strJobName
            {
                get
                {
                    return _strJobName;
                }
                set
                {
                    _strJobName = value;
                    NotifyPropertyChanged("strJobName");
                }
            }
            /// <summary>
            /// An empty string means "no condition" for every filter; RefreshDtJob adds a condition
            /// only when a value differs from "".
            /// </summary>
            private string _strJobId = "";
            private string _strJobName = "";

            /// <summary>
            /// ステータスのコンボボックスアイテムのバインド項目
            /// </summary>
            public ObservableCollection<String> StatusItems
            {
                get
                {
                    return _statusItems;
                }
                set
                {
                    _statusItems = value;
                    NotifyPropertyChanged("StatusItems");
                }
            }

            /// <summary>
            /// 選択されたステータスのバインド項目
            /// </summary>
            public String SelectedStatus
            {
                get
                { 
                    return _selectedStatus;
                }
                set
                {
                    _selectedStatus = value;
                    NotifyPropertyChanged("SelectedStatus");
                }
            }

            /// <summary>
            /// 未・済の選択項目
            /// </summary>
            public ObservableCollection<String> DownloadKbn
            {
                get
                {
                    return _downloadKbn;
                }
                set
                {
                    _downloadKbn = value;
                    NotifyPropertyChanged("DownloadKbn");
                }
            }

            /// <summary>
            /// 選択された未・済項目
            /// </summary>
            public String SelectedDownloadKbn
            {
                get
                {
                    return _selectedDownloadKbn;
                }
                set
                {
                    _selectedDownloadKbn = value;
                    NotifyPropertyChanged("SelectedDownloadKbn");
                }
            }

            /// <summary>
            /// 選択されたステータス
            /// </summary>
            private String _selectedStatus = "";

            /// <summary>
            /// 選択された未・済
            /// </summary>
            private String _selectedDownloadKbn = "";

            //検索条件
            public string strRptId
            {
                get
                {
                    return _strRptId;
                }
                set
                {
                    _strRptId = value;
                    NotifyPropertyChanged("strRptId");
                }
            }
            public string strRptTitle
            {
                get
                {
                    return _strRptTitle;
                }
                set
                {
                    _strRptTitle = value;
                    NotifyPropertyChanged("strRptTitle");
                }
            }
            public string strRemarks
            {
                get
                {
                    return _strRemarks;
                }
                set
                {
                    _strRemarks = value;
                    NotifyPropertyChanged("strRemarks");
                }
            }

            /// <summary>
            /// 帳票ID・帳票名・備考のテキストボックスのバインド項目
            /// </summary>
            private string _strRptId = "";
            private string _strRptTitle = "";
            private string _strRemarks = "";

            /// <summary>
            /// Constructor
            /// </summary>
            public ViewModel()
            {
                // The first, empty item means no status filter. Every other item begins with the
                // one-character status code that RefreshDtJob extracts with Substring(0, 1). For
                // example, "8:エラー" gives "8", which is the same code the SELECT's CASE turns back
                // into エラー.
                StatusItems = new ObservableCollection<string>();
                StatusItems.Add("");
                StatusItems.Add("0:未処理");
                StatusItems.Add("5:実行中");
                StatusItems.Add("8:エラー");
                StatusItems.Add("9:完了");

                // The empty first item means no download filter; the other two are matched by
                // value in RefreshDtJob.
                DownloadKbn = new ObservableCollection<string>();
                DownloadKbn.Add("");
                DownloadKbn.Add(DownLoadYet);
                DownloadKbn.Add(DownLoadAlready);
            }

            /// <summary>
            /// OCRジョブ情報格納テーブル
            /// </summary>
            private DataTable _dtJob;

            /// <summary>
            /// OCRジョブ情報格納テーブルのバインド用プロパティ
            /// </summary>
            public DataTable DtJob
            {
                get
                {
                    return _dtJob;
                }
                set
                {
                    // RefreshDtJob assigns a new table each time rather than filling the old one,
                    // and this notification is what makes the grid pick up the new table.
                    _dtJob = value;
                    NotifyPropertyChanged("DtJob");
                }
            }

            /// <summary>
            /// ジョブのテーブルを更新する
            /// </summary>
            public void RefreshDtJob()
            {
                //DBアクセスクラス生成
                DataBaseAccess dbAccess = new DataBaseAccess(SolutionCommon.DbFilePath);

                //OCRジョブ情報取得SQL実行
                List<DataBaseAccess.ExecutionSQL> arrExecutionSQL = new List<DataBaseAccess.ExecutionSQL>();
                // The single SELECT is wrapped in a list because GetDatas takes a batch. The
                // result table is then looked up by TableName.
                DataBaseAccess.ExecutionSQL executionSQL1 = new DataBaseAccess.ExecutionSQL();
                executionSQL1.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;

                //SQL組み立て
                string sql = "";

                //select句
                sql += " SELECT IFNULL(T_JobBasic.intJobId,0) AS intJobId ";
                // IFNULL replaces NULL columns with 0 or '' so the grid shows a blank or zero
                // instead of a null cell.
                sql += "       ,IFNULL(T_JobBasic.txtJobName,'') AS txtJobName ";
                sql += " \t   ,IFNULL(T_JobBasic.intReportId,0) AS intReportId ";
                sql += " \t   ,IFNULL(T_RptBasic.txtReportTitle,'') AS txtReportTitle ";
                // Maps the stored status code to its label. Any code other than 0, 5, 8 or 9 shows
                // as blank, while the status filter still compares the raw code.
                sql += " \t   ,CASE  ";
                sql += "             WHEN T_JobBasic.txtStatus = '0' THEN '未処理' ";
                sql += "             WHEN T_JobBasic.txtStatus = '5' THEN '実行中' ";
                sql += "             WHEN T_JobBasic.txtStatus = '8' THEN 'エラー' ";
                sql += "             WHEN T_JobBasic.txtStatus = '9' THEN '完了' ";
                sql += " \t\t\tELSE '' ";
                sql += " \t\tEND AS txtStatus ";
                sql += " \t  ,IFNULL(T_JobBasic.txtRemarks,'') AS txtRemarks ";
                // In SQLite, datetime returns NULL for text it cannot parse as a date. IFNULL then
                // shows such values, like missing ones, as an empty string rather than failing the
                // query.
                sql += " \t  ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(T_JobBasic.txtDownloadDateTime)),'') AS txtDownloadDateTime ";
                sql += " \t  ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(T_JobBasic.txtStartDateTime)),'') AS txtStartDateTime ";
                sql += " \t  ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(T_JobBasic.txtEndDateTime)),'') AS txtEndDateTime ";
                sql += " FROM T_OCRJobBasic AS T_JobBasic ";

                //join句
                sql += " LEFT JOIN T_ReportLayoutBasic AS T_RptBasic ";
                // A LEFT JOIN keeps jobs whose report id has no layout row; their report title
                // comes out as ''.
                sql += " ON T_JobBasic.intReportId = T_RptBasic.intReportId ";

                //where句
                string wheresql = "";
                //ジョブID
                if (this.strJobId != "")
                {
                    // The first condition added needs no leading AND; every later filter prepends
                    // AND only when wheresql already has text. With only a job name and remarks
                    // set, the result is the job-name LIKE, then AND, then the remarks LIKE.
                    wheresql += " T_JobBasic.intJobId = @intJobId ";
                    // The text box value is passed as a parameter rather than placed into the SQL
                    // text.
                    executionSQL1.Parameters.Add(new DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                }
                //ジョブ名
                if (this.strJobName != "")
                {
                    if (wheresql != "") { wheresql += " AND "; }
                    wheresql += " IFNULL(T_JobBasic.txtJobName,'') LIKE @txtJobName ";
                    // Wrapping the value in % on both sides gives a contains match, so "inv"
                    // becomes "%inv%". A % or _ typed by the user still acts as a wildcard.
                    executionSQL1.Parameters.Add(new DataBaseAccess.SQLPara("@txtJobName", "%" + this.strJobName + "%"));
                }
                //ステータス
                if (this.SelectedStatus != "")
                {
                    if (wheresql != "") { wheresql += " AND "; }
                    wheresql += " T_JobBasic.txtStatus = @txtStatus ";
                    // Only the code digit before the colon is compared with txtStatus.
                    executionSQL1.Parameters.Add(new DataBaseAccess.SQLPara("@txtStatus", this.SelectedStatus.Substring(0, 1)));
                }
                //未・済（ダウンロード）
                if (this.SelectedDownloadKbn != "")
                {
                    if (wheresql != "") { wheresql += " AND "; }
                    // "Not yet" means the download timestamp is NULL or empty; "already" means it
                    // holds any text at all.
                    if (this.SelectedDownloadKbn == DownLoadYet)
                    {
                        wheresql += " IFNULL(T_JobBasic.txtDownloadDateTime,'') = '' ";
                    }
                    else if (this.SelectedDownloadKbn == DownLoadAlready)
                    {
                        wheresql += " IFNULL(T_JobBasic.txtDownloadDateTime,'') <> '' ";
                    }
                }
                //帳票ID
                if (this.strRptId != "")
                {
                    if (wheresql != "") { wheresql += " AND "; }
                    wheresql += " T_JobBasic.intReportId = @intReportId ";
                    // Same contains-free exact match as the job id: the report id text is compared
                    // with intReportId.
                    executionSQL1.Parameters.Add(new DataBaseAccess.SQLPara("@intReportId", this.strRptId));
                }
                //帳票名称
                if (this.strRptTitle != "")
                {
                    if (wheresql != "") { wheresql += " AND "; }
                    wheresql += " IFNULL(T_RptBasic.txtReportTitle,'') LIKE @txtReportTitle ";
                    // Filters on the joined title. Jobs with no matching layout row have a title
                    // of '', so they drop out whenever a title is entered.
                    executionSQL1.Parameters.Add(new DataBaseAccess.SQLPara("@txtReportTitle", "%" + this.strRptTitle + "%"));
                }
                //備考
                if (this.strRemarks != "")
                {
                    if (wheresql != "") { wheresql += " AND "; }
                    wheresql += " IFNULL(T_JobBasic.txtRemarks,'') LIKE @txtRemarks ";
                    executionSQL1.Parameters.Add(new DataBaseAccess.SQLPara("@txtRemarks", "%" + this.strRemarks + "%"));
                }

                // With no filters set, the WHERE clause is omitted and all jobs are returned.
                // There is no ORDER BY, so row order is whatever the database returns.
                if (wheresql != "")
                {
                    sql += " WHERE " + wheresql;
                }

                executionSQL1.ExecuteSQL = sql;
                executionSQL1.TableName = "DtJob";

                arrExecutionSQL.Add(executionSQL1);

                DataSet ds = dbAccess.GetDatas(arrExecutionSQL);

                // The copy is assigned through the DtJob property so the change notification fires
                // and the grid shows the new result.
                DtJob = ds.Tables[executionSQL1.TableName].Copy();
            }
        }
    }
}
