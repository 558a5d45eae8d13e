/*
 * A page for checking and correcting the OCR results of one file within a job, with buttons to
 * step through a list of file IDs. The ViewModel loads the current job's and file's items into
 * DtItems, which the grid reaches through DataContext. Each load also copies txtResult into
 * txtResult_Hid, so Update can find edited cells and write only those back. Moving between files
 * changes strFileId and reloads. The host window's F1, F2, F9 and F12 buttons are wired when the
 * page raises Loaded.
 */
#region using命令の宣言
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Common;
using TesseractOCR.controls;
#endregion
   
namespace TesseractOCR
{

    /// <summary>
    /// pg03_0210_Job の相互作用ロジック
    /// </summary>
    public partial class pg03_0210_Job : CsPage
    {

        #region ViewModel

        public class ViewModel : modelbase.ViewModelBase
        {

            #region 変数宣言

            /// <summary>
            /// Both constructors that take IDs set this to Update.
            /// </summary>
            public SolutionCommon.WindowMode Mode;          // ウィンドウモード(INS/UPD)

            private string _strFileId = "";          // ファイルID
            private string _strJobId = "";          // 処理ID

            private DataTable _dtItems;            // アイテム一覧

            #endregion 


            #region プロパティの宣言
            /// <summary>
            /// ファイルID
            /// </summary>
            public string strFileId
            {
                get
                {
                    return _strFileId;
                }
                // Unlike strJobId, this setter raises no change notification. Callers follow a
                // change with RefreshDtItems, whose DtItems assignment does notify the view.
                set
                {
                    _strFileId = value;
                }
            }

            /// <summary>
            /// 処理ID
            /// </summary>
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
          
            /// <summary>
            /// アイテム一覧
            /// </summary>
            public DataTable DtItems
            {
                get
                {
                    return _dtItems;
                }
                set
                {
                    _dtItems = value;
                    NotifyPropertyChanged("DtItems");
                }
            }

            #endregion 


            #region それ以外のメソッド

            /// <summary>
            /// 読取一覧再表示
            /// </summary>
            public void RefreshDtItems()
            {

                //処理定義
                DataBaseAccess clsAccess = new DataBaseAccess(Common.SolutionCommon.DbFilePath);
                #region SQL文


                var List = new List<DataBaseAccess.ExecutionSQL>();
                DataBaseAccess.ExecutionSQL ExecutionSQL = new DataBaseAccess.ExecutionSQL();

                ExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
                var SQL = "";

                //SQL文(SELECT)
                SQL += " SELECT  ";
                SQL += "        T_RptDetail.txtItemName ";
                SQL += "       ,T_Action.intItemId ";
                // CR and LF characters are removed from the first OCR result, so multi-line text
                // shows on one line.
                SQL += " 	   ,REPLACE(REPLACE(T_Action.txtFirstResult,CHAR(13),''),CHAR(10),'') AS txtFirstResult ";
                SQL += " 	   ,T_Action.txtResult AS txtResult ";
                // The same result is selected a second time as an untouched copy; Update compares
                // the two columns to find rows the user edited.
                SQL += " 	   ,T_Action.txtResult AS txtResult_Hid ";
                SQL += " 	   ,T_Action.txtConfidence ";
                SQL += " 	   ,T_Action.txtFilePath";
                SQL += " FROM T_OCRAction AS T_Action ";
                SQL += " LEFT JOIN T_OCRJobBasic AS T_JobBasic ";
                SQL += " ON T_Action.intJobId = T_JobBasic.intJobId ";
                // Item names come from the report layout the job uses. If either join finds no
                // match, txtItemName is DBNull but the action row is still returned.
                SQL += " LEFT JOIN T_ReportLayoutDetail AS T_RptDetail ";
                SQL += " ON T_JobBasic.intReportId = T_RptDetail.intReportId ";
                SQL += " AND T_Action.intItemId = T_RptDetail.intItemId ";
                SQL += " WHERE T_Action.intJobId = @intJobId ";
                SQL += " AND T_Action.intFileId = @intFileId ";

                // The IDs are bound as the strings the view model holds.
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intJobId", strJobId));
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intFileId", strFileId));

                ExecutionSQL.ExecuteSQL = SQL;
                ExecutionSQL.TableName = "DtItems";
                List.Add(ExecutionSQL);


                #endregion

                DataSet ds = clsAccess.GetDatas(List);
                // Copy detaches the table from the DataSet. Assigning it replaces the grid's
                // source, so unsaved edits in the previous table are dropped.
                DtItems = ds.Tables["DtItems"].Copy();
            }


            /// <summary>
            /// 更新処理
            /// </summary>
            /// <returns></returns>
            public bool Update()
            {
                DataBaseAccess clsAccess = new DataBaseAccess(Common.SolutionCommon.DbFilePath);
                List<DataBaseAccess.ExecutionSQL> ListEx = new List<DataBaseAccess.ExecutionSQL>();

                // object.Equals treats two DBNull values as equal, so untouched empty cells are
                // skipped. For example, changing a cell from ABC to ABD yields one UPDATE, for
                // that item only.
                foreach (DataRow item in DtItems.AsEnumerable().Where(c => !object.Equals(c["txtResult"], c["txtResult_Hid"])))
                {
                    // intItemId comes from the action row itself, so it is never null. A row whose
                    // txtResult is still DBNull but was edited would have to hold a string by now,
                    // otherwise the cast throws.
                    ListEx.Add(_GetUpdateExeSql((int)item["intItemId"], (string)item["txtResult"]));
                }

                // With no edits the database is not touched, and the false result keeps F9 from
                // showing the saved message.
                if (ListEx.Count == 0)
                {
                    return false;
                }

                clsAccess.ExecuteSQL_InsUpdDel(ListEx);

                // 比較用の値を保存後の内容で取り直す
                RefreshDtItems();

                return true;
            }

            #region SQL作成関数


            /// <summary>
            /// 更新用SQL作成関数
            /// </summary>
            /// <param name="itemid"></param>
            /// <param name="newResult"></param>
            /// <returns></returns>
            private DataBaseAccess.ExecutionSQL _GetUpdateExeSql(int itemid, string newResult)
            {
                DataBaseAccess.ExecutionSQL ExecutionSQL = new DataBaseAccess.ExecutionSQL();
                ExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.UPDATE;

                var SQL = "";

                SQL += " UPDATE  T_OCRAction   ";
                SQL += " SET  ";
                SQL += "     txtResult = @txtResult ";
                SQL += " WHERE intJobId = @intJobId ";
                SQL += " AND   intFileId = @intFileId ";
                SQL += " AND   intItemId = @intItemId ";
                
                ExecutionSQL.ExecuteSQL = SQL;
                // The key is the view model's current job and file plus the item. The statements
                // must therefore be built before strFileId changes, as Update does within one
                // call.
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intJobId", strJobId));
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intFileId", strFileId));
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intItemId", itemid));
                ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@txtResult", newResult));

                return ExecutionSQL;
            }




            #endregion

            #endregion
        }
        #endregion ViewModel

        /// <summary>
        /// The single view model of this page; each constructor assigns it as DataContext after
        /// loading.
        /// </summary>
        public ViewModel ThisViewModel = new ViewModel();

        #region 初期処理

        /// <summary>
        /// With the two-ID constructor the list stays empty and the index stays 0. F1 then reports
        /// the first file, and F2 reports the last file because 0 &gt;= -1.
        /// </summary>
        public int fintCurrentIndex;    //現在表示中のファイルのインデックス
        public List<string> flstFileIds = new List<string>();   //処理ファイルIDリスト

        /// <summary>
        /// コンストラクタ
        /// </Summary>
        public pg03_0210_Job()
        {
            InitializeComponent();

            // This constructor sets no IDs, so the query runs with the empty default job and file
            // IDs.
            ThisViewModel.RefreshDtItems();

            this.DataContext = ThisViewModel;
            SetEvents();

        }

        /// <summary>
        /// コンストラクタ overload
        /// </Summary>
        public pg03_0210_Job(string jobId, string fileId)
        {
            InitializeComponent();

            ThisViewModel.Mode = Common.SolutionCommon.WindowMode.Update;

            //現在のファイルID
            ThisViewModel.strJobId = jobId;
            ThisViewModel.strFileId = fileId;

            // Items are loaded before DataContext is set, so the first binding already sees them.
            ThisViewModel.RefreshDtItems();

            this.DataContext = ThisViewModel;
            SetEvents();

        }
        /// <summary>
        /// コンストラクタ overload
        /// </Summary>
        public pg03_0210_Job(string jobId, List<string> lstFileIds, int currentIndex)
        {
            InitializeComponent();

            ThisViewModel.Mode = Common.SolutionCommon.WindowMode.Update;

            //現在のファイルIDリスト/インデックス
            flstFileIds = lstFileIds;
            // currentIndex must lie inside lstFileIds or the lookup below throws. The list is kept
            // by reference, not copied.
            fintCurrentIndex = currentIndex;

            ThisViewModel.strJobId = jobId;
            ThisViewModel.strFileId = flstFileIds[fintCurrentIndex];

            ThisViewModel.RefreshDtItems();

            this.DataContext = ThisViewModel;
            SetEvents();

        }



        /// <summary>
        /// イベント宣言の一括処理関数
        /// </summary>
        private void SetEvents()
        {
            // Button wiring waits for Loaded and reaches the host's buttons through BaseWindow.
            this.Loaded += pg03_0210_Job_Loaded_SetEventsToBaseWindow;
            
        }


        /// <summary>
        /// グリッド項目選択時に入力状態に変更（編集ボタンを押して編集状態にする手間が不要）
        /// </summary>
        private void dgItems_Selected(object sender, RoutedEventArgs e)
        {
            // DataGridCell の時のみ入力状態に変更
            if(e.OriginalSource.GetType() == typeof(DataGridCell))
            {
                ((DataGrid)sender).BeginEdit(e);
            }
        }

#endregion




        #region コントロールイベント


        private void pg03_0210_Job_Loaded_SetEventsToBaseWindow(object sender, RoutedEventArgs e)
        {
            // basewindowのボタンF1にイベントを設定
            BaseWindow.btnF1.Content = "前へ";
            // The captions and handlers set here decide what the host window's F1, F2, F9 and F12
            // buttons do while this page is shown.
            BaseWindow.btnF1.Click += F1Button_Click;

            // basewindowのボタンF2にイベントを設定
            BaseWindow.btnF2.Content = "次へ";
            BaseWindow.btnF2.Click += F2Button_Click;

            // basewindowのボタンF9にイベントを設定
            BaseWindow.btnF9.Content = "保存";
            BaseWindow.btnF9.Click += F9Button_Click;

            // basewindowのボタンF12にイベントを設定
            BaseWindow.btnF12.Content = "終了";
            BaseWindow.btnF12.Click += F12Button_Click;

        }
        

        /// <summary>
        /// F1ボタン押下時のイベント
        /// </summary>
        private void F1Button_Click(object sender, RoutedEventArgs e)
        {
            //最初のファイルの場合は「前へ」出来ない
            if (fintCurrentIndex == 0)
            {
                // The index stays unchanged when this message is shown.
                ProjectCommon.ShowMessage(BaseWindow, "最初のファイルです。");
                return;
            }

            //念のため入力確認はしない

            //前の画面のリストを開く
            fintCurrentIndex -= 1;
            // Moving only swaps strFileId and reloads, so edits on the current file that were not
            // saved with F9 are discarded with the old table.
            ThisViewModel.strFileId = flstFileIds[fintCurrentIndex];
            ThisViewModel.RefreshDtItems();

        }


        /// <summary>
        /// F2ボタン押下時のイベント
        /// </summary>
        private void F2Button_Click(object sender, RoutedEventArgs e)
        {
            //最終のファイルの場合は「次へ」出来ない
            if (fintCurrentIndex >= flstFileIds.Count - 1)
            {
                // For example, with three file IDs the last valid index is 2, so at index 2 the
                // check 2 >= 2 stops here.
                ProjectCommon.ShowMessage(BaseWindow, "最後のファイルです。");
                return;
            }

            //念のため入力確認はしない

            //次の画面のリストを開く
            fintCurrentIndex += 1;
            ThisViewModel.strFileId = flstFileIds[fintCurrentIndex];
            ThisViewModel.RefreshDtItems();

        }


        /// <summary>
        /// F9ボタン押下時のイベント
        /// </summary>
        private void F9Button_Click(object sender, RoutedEventArgs e)
        {
            // Update returns false when nothing changed, so no message appears in that case.
            if (ThisViewModel.Update())
            {
                ProjectCommon.ShowMessage(BaseWindow, "更新しました。");
            }
        }

        /// <summary>
        /// F12ボタン(FinishButton)押下時のイベント
        /// </summary>
        private void F12Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes the hosting window directly, with no check for unsaved edits.
            BaseWindow.Close();

        }
        
        #endregion
    }
}
