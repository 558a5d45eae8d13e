/*
 * Backs a WPF page for creating, editing and deleting one report layout, whose title and remarks
 * live in T_ReportLayoutBasic and whose read-area items live in T_ReportLayoutDetail in the SQLite
 * file at SolutionCommon.DbFilePath. The page hands a nested ViewModel to its bindings, and that
 * ViewModel runs all the SQL and tracks whether the record is still New or already saved. The two
 * constructors set which of those states the page starts in. Once the page loads, it gives the
 * host window's F1, F4, F9 and F12 buttons their captions and handlers, and each handler calls
 * into the ViewModel. strRptId is the shared key: an empty value means nothing has been saved yet.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Documents;
using System.Windows.Threading;
using System.Windows.Interop;
using TesseractOCR.controls;
using Common;
using System.Windows.Input;

namespace TesseractOCR
{
    //帳票定義
	public partial class pg02_0200_Rpt : CsPage
	{
        /// <summary>
        /// Holds the page's single ViewModel, created along with the page; the constructors set it
        /// as DataContext once its initial state is filled in.
        /// </summary>
        public ViewModel ThisViewModel = new ViewModel();  //VMクラス

        #region "Class"

        /// <summary>
        /// ViewModel
        /// </summary>
        public class ViewModel : TesseractOCR.modelbase.ViewModelBase
        {
            private string _strRptId = "";
            public string strRptId 
            {
                get { return _strRptId; }
                set{ _strRptId = value; NotifyPropertyChanged("strRptId");}
            }

            private string _strRptTitle = "";
            public string strRptTitle 
            { 
                get { return _strRptTitle; }
                set { _strRptTitle = value; NotifyPropertyChanged("strRptTitle"); }
            }

            private string _strRemarks = "";
            public string strRemarks 
            {
                get { return _strRemarks; }
                set { _strRemarks = value; NotifyPropertyChanged("strRemarks"); }
            }

            /// <summary>
            /// Decides whether Update inserts or updates; only the rptId constructor and a first
            /// successful save set it to Update.
            /// </summary>
            public Common.SolutionCommon.WindowMode Mode = SolutionCommon.WindowMode.New;

            private DataTable _dtReportItem;
            /// <summary>
            /// Holds the detail rows shown in the grid; the setter raises change notification so a
            /// freshly assigned table replaces the bound rows.
            /// </summary>
            public DataTable DtReportItem 
            { 
                get { return _dtReportItem; }
                set { _dtReportItem = value; NotifyPropertyChanged("DtReportItem"); }
            }

            /// <summary>
            /// データセット
            /// </summary>
            public void RefreshData()
            {
                // Reads the basic row and the detail rows for strRptId in one GetDatas call, each
                // result named by its TableName.
                DataBaseAccess ClsSQLite = new DataBaseAccess(SolutionCommon.DbFilePath);
                List<DataBaseAccess.ExecutionSQL> lstExecute = new List<DataBaseAccess.ExecutionSQL>();

                // 帳票基本情報
                DataBaseAccess.ExecutionSQL ReportExecutionSQL = new DataBaseAccess.ExecutionSQL();
                ReportExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
                string strSQL = "";
                strSQL += " SELECT intReportId ";
                strSQL += "       ,txtReportTitle ";
                strSQL += "       ,txtRemarks ";
                strSQL += " FROM T_ReportLayoutBasic AS T_RptBasic ";
                strSQL += " WHERE T_RptBasic.intReportId = @intReportId ";
                ReportExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intReportId", this.strRptId));
                ReportExecutionSQL.ExecuteSQL = strSQL;
                ReportExecutionSQL.TableName = "DtReport";
                lstExecute.Add(ReportExecutionSQL);

                // 帳票詳細情報
                DataBaseAccess.ExecutionSQL ReportDetailExecutionSQL = new DataBaseAccess.ExecutionSQL();
                ReportDetailExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
                strSQL = "";
                strSQL += " SELECT intItemId ";
                strSQL += "       ,txtItemName ";
                strSQL += "       ,CASE ";
                // Turns stored read-type codes into display labels; a code not listed here comes
                // back as NULL.
                strSQL += "             WHEN txtReadType = '01' THEN '印字文字' ";
                strSQL += "             WHEN txtReadType = '02' THEN '印字数字' ";
                strSQL += "             WHEN txtReadType = '03' THEN '印字カタカナ' ";
                strSQL += "             WHEN txtReadType = '04' THEN '印字ひらがな' ";
                strSQL += "             WHEN txtReadType = '09' THEN 'バーコード' ";
                strSQL += "        END AS txtReadType";
                strSQL += "       ,txtReadWhiteList ";
                strSQL += "       ,txtReadBlackList ";
                // Shows a mark only when intReturnEnable equals 1; any other value, NULL included,
                // becomes an empty string.
                strSQL += "       ,CASE WHEN intReturnEnable = 1 THEN '可' ELSE '' END AS intReturnEnable";
                strSQL += "       ,intX ";
                strSQL += "       ,intY ";
                strSQL += "       ,intWidth ";
                strSQL += "       ,intHeight ";
                strSQL += "       ,txtRemarks ";
                strSQL += " FROM T_ReportLayoutDetail AS T_RptDetail ";
                strSQL += " WHERE T_RptDetail.intReportId = @intReportId ";
                ReportDetailExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intReportId", this.strRptId));
                ReportDetailExecutionSQL.ExecuteSQL = strSQL;
                ReportDetailExecutionSQL.TableName = "DtReportDetail";
                lstExecute.Add(ReportDetailExecutionSQL);

                DataSet dsData = ClsSQLite.GetDatas(lstExecute);

                // If no basic row matches the key, title, remarks and DtReportItem all keep their
                // earlier values, and the grid is not cleared.
                if (dsData.Tables["DtReport"].Rows.Count > 0)
                {
                    this.strRptTitle = (string)dsData.Tables["DtReport"].Rows[0]["txtReportTitle"];
                    this.strRemarks = (string)dsData.Tables["DtReport"].Rows[0]["txtRemarks"];

                    // Copy gives a new DataTable instance with the same rows, so the setter fires
                    // even when the content is unchanged, such as after the F1 dialog closes.
                    this.DtReportItem = dsData.Tables[ReportDetailExecutionSQL.TableName].Copy();
                }
            }

            /// <summary>
            /// 保存ボタンクリック時
            /// </summary>
            public void Update()
            {
                // New inserts and Update updates. The parameterless constructor leaves Mode at New.
                if (Mode == SolutionCommon.WindowMode.New)
                {
                    DataBaseAccess ClsSQLite = new DataBaseAccess(SolutionCommon.DbFilePath);
                    // Takes a fresh key before inserting; keeping it in strRptId makes the F1
                    // dialog, later saves and deletes all use the same row.
                    this.strRptId = ClsSQLite.GetNewReportId().ToString();
                    InsertReport();
                    // 登録済みのため、以降の保存は更新
                    Mode = SolutionCommon.WindowMode.Update;
                }
                else if (Mode == SolutionCommon.WindowMode.Update)
                {
                    UpdateReport();
                }
            }


            /// <summary>
            /// 帳票基本情報新規登録
            /// </summary>
            private void InsertReport()
            {
                // Inserts only the basic row; this save adds no detail rows.
                DataBaseAccess ClsSQLite = new DataBaseAccess(SolutionCommon.DbFilePath);

                DataBaseAccess.ExecutionSQL ExecutionSQL = new DataBaseAccess.ExecutionSQL();
                ExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.INSERT;
                string sql = "";
                sql += " INSERT INTO T_ReportLayoutBasic   ";
                sql += "       (";
                sql += "         intReportId ";
                sql += "        ,txtReportTitle ";
                sql += "        ,txtRemarks";
                sql += "       )";
                sql += " VALUES ";
                sql += "       (";
                sql += "         @intReportId ";
                sql += "        ,@txtReportTitle ";
                sql += "        ,@txtRemarks";
                sql += "       )";

                ExecutionSQL.ExecuteSQL = sql;
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@txtReportTitle", this.strRptTitle));
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@txtRemarks", this.strRemarks));
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intReportId", this.strRptId));

                ClsSQLite.ExecuteSQL_InsUpdDel(ExecutionSQL);
            }

            /// <summary>
            /// 帳票基本情報更新
            /// </summary>
            private void UpdateReport()
            {
                // Writes title and remarks back to the row that strRptId identifies; the key
                // itself stays the same.
                DataBaseAccess ClsSQLite = new DataBaseAccess(SolutionCommon.DbFilePath);

                DataBaseAccess.ExecutionSQL ExecutionSQL = new DataBaseAccess.ExecutionSQL();
                ExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.UPDATE;
                string sql = "";
                sql += " UPDATE  T_ReportLayoutBasic   ";
                sql += " SET  ";
                sql += "     txtReportTitle = @txtReportTitle ";
                sql += "    ,txtRemarks = @txtRemarks ";
                sql += " WHERE intReportId = @intReportId ";

                ExecutionSQL.ExecuteSQL = sql;
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@txtReportTitle", this.strRptTitle));
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@txtRemarks", this.strRemarks));
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intReportId", this.strRptId));

                ClsSQLite.ExecuteSQL_InsUpdDel(ExecutionSQL);
            }

            /// <summary>
            /// データ削除
            /// </summary>
            public void DeleteData()
            {
                // 背景ファイル削除
                DeleteImageFile();
                
                // Removes the background file first, then sends both DELETE statements to the
                // database in a single list call.
                DataBaseAccess ClsSQLite = new DataBaseAccess(SolutionCommon.DbFilePath);
                List<DataBaseAccess.ExecutionSQL> lstExecute = new List<DataBaseAccess.ExecutionSQL>();

                //T_ReportLayoutBasicテーブル削除
                DataBaseAccess.ExecutionSQL deleteBasicExecutionSQL = new DataBaseAccess.ExecutionSQL();
                deleteBasicExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.DELETE;
                deleteBasicExecutionSQL.ExecuteSQL = "DELETE FROM T_ReportLayoutBasic WHERE intReportId = @intReportId";
                deleteBasicExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intReportId", this.strRptId));
                lstExecute.Add(deleteBasicExecutionSQL);

                //T_ReportLayoutDetailテーブル削除
                DataBaseAccess.ExecutionSQL deleteDetailExecutionSQL = new DataBaseAccess.ExecutionSQL();
                deleteDetailExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.DELETE;
                deleteDetailExecutionSQL.ExecuteSQL = "DELETE FROM T_ReportLayoutDetail WHERE intReportId = @intReportId";
                deleteDetailExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intReportId", this.strRptId));
                lstExecute.Add(deleteDetailExecutionSQL);

                ClsSQLite.ExecuteSQL_InsUpdDel(lstExecute);
            }

            /// <summary>
            /// 背景ファイルを削除
            /// </summary>
            private void DeleteImageFile()
            {
                // Builds the file path from the current working directory, so a changed working
                // directory points at a different file. For example, a key of 5 gives
                // CurrentDirectory, then BackGroundImageDirectoryForReportDetail, then a file
                // named 5 with no extension.
                string strDirPath = System.IO.Path.Combine(Environment.CurrentDirectory, SolutionCommon.BackGroundImageDirectoryForReportDetail);
                string strFilePath = System.IO.Path.Combine(strDirPath, strRptId);
                // A missing file is skipped, so deleting a report that never had a background
                // still goes on to the database deletes.
                if (System.IO.File.Exists(strFilePath))
                {
                    System.IO.File.Delete(strFilePath);
                }
            }
        }

        #endregion

        #region "コンストラクタ"

        /// <summary>
        /// Starts a blank report: Mode stays New and strRptId stays empty, so F1 and F4 refuse to
        /// act until the first save.
        /// </summary>
        public pg02_0200_Rpt()
		{
			this.InitializeComponent();

            // VMのデータをセット
            this.DataContext = this.ThisViewModel;

            this.SetEvents();
        }

        /// <summary>
        /// コンストラクタ②
        /// </summary>
        /// <param name="rptId">帳票コード</param>
        public pg02_0200_Rpt(string rptId)
        {
            this.InitializeComponent();
            // Mode and key have to be set before RefreshData, because the queries bind strRptId as
            // their parameter.
            this.ThisViewModel.Mode = Common.SolutionCommon.WindowMode.Update;
            this.ThisViewModel.strRptId = rptId;
            this.ThisViewModel.RefreshData();

            // VMのデータをセット
            this.DataContext = this.ThisViewModel;

            this.SetEvents();
            // Puts keyboard focus on the title box after loading, but only when an existing report
            // is opened.
            this.txtRptTitle.Focus();
        }

        #endregion

        #region "イベントセット"

        /// <summary>
        /// Shared by both constructors, so new and existing reports get the same button wiring.
        /// </summary>
        private void SetEvents()
        {
            this.Loaded += pg02_0200_Rpt_Loaded_SetEventsToBaseWindow;
            this.dg.MouseDoubleClick += dg_MouseDoubleClick;
        }

        private void dg_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Captions and click handlers go on the host window's function buttons once the page
        /// raises Loaded, not in the constructor.
        /// </summary>
        private void pg02_0200_Rpt_Loaded_SetEventsToBaseWindow(object sender, RoutedEventArgs e)
        {
            BaseWindow.btnF1.Content = "読取定義";
            BaseWindow.btnF1.Click += F1Button_Click;
            BaseWindow.btnF4.Content = "削除";
            BaseWindow.btnF4.Click += F4Button_Click;
            BaseWindow.btnF9.Content = "保存";
            BaseWindow.btnF9.Click += F9Button_Click;
            BaseWindow.btnF12.Content = "終了";
            BaseWindow.btnF12.Click += F12Button_Click;
        }

        #endregion

        #region "イベント"

        /// <summary>
        /// 読取定義ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F1Button_Click(object sender, RoutedEventArgs e)
        {
            // Blocks opening the read-area editor for an unsaved report, since the child page
            // needs a real key.
            if (this.ThisViewModel.strRptId == "")
            {
                ProjectCommon.ShowMessage(BaseWindow, "保存をしてから読取枠の定義を行ったください。", MessageBoxButton.OK);
                return;
            }
            // Opens the read-area editor as a modal dialog owned by the host window; this method
            // stays blocked until that dialog closes.
            BaseWindow ChildWindow = new BaseWindow(new pg02_0210_Rpt(this.ThisViewModel.strRptId));
            ChildWindow.Owner = BaseWindow;
            ChildWindow.ShowDialog();
            // Reloads after the dialog returns, so item changes made in the child page show up in
            // this grid.
            this.ThisViewModel.RefreshData();
        }

        /// <summary>
        /// 削除ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F4Button_Click(object sender, RoutedEventArgs e)
        {
            // An empty key means no row exists yet, so there is nothing to delete.
            if (this.ThisViewModel.strRptId == "")
            {
                ProjectCommon.ShowMessage(BaseWindow, "保存されていません。", MessageBoxButton.OK);
                return;
            }

            if (ProjectCommon.ShowMessage(BaseWindow, "データを削除します。よろしいですか？", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // After a confirmed delete, the code clicks F12 through the program, which runs
                // F12Button_Click and closes the host window, so no page is left showing a deleted
                // record.
                this.ThisViewModel.DeleteData();
                BaseWindow.btnF12.PerformClick();
            }
        }

        /// <summary>
        /// 保存ボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F9Button_Click(object sender, RoutedEventArgs e)
        {
            // On a New record the first click inserts and switches Mode; any later click on the
            // same page updates that row. The message appears only if Update returns without
            // throwing.
            this.ThisViewModel.Update();
            ProjectCommon.ShowMessage(BaseWindow, "更新しました。", MessageBoxButton.OK);
        }

        /// <summary>
        /// 閉じるボタンクリック
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void F12Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes the host window, whether the user pressed F12 or the F4 delete triggered it.
            BaseWindow.Close();
        }

        #endregion

    }
}
