/*
 * Backs a WPF page that shows one OCR job, its image files and the per-item OCR results of the
 * selected file, and lets the user create, rename, delete, rerun or download that job. The nested
 * ViewModel holds the bound state and builds all the SQL, while the page's function-key handlers
 * validate input, call into it and then reload. RefreshData loads the header and file list for
 * strJobId. Picking a file in the grid sets intCurrentFileId, whose setter calls RefreshDtItems to
 * load that file's results. The job reads and writes all filter by strJobId, so it must be set
 * first; in New mode Update assigns it from a fresh id before the inserts are built. Writes are
 * gathered as a list of ExecutionSQL objects and handed to one ExecuteSQL_InsUpdDel call per
 * action.
 */
namespace TesseractOCR
{
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using TesseractOCR.controls;
    using TesseractOCR.modelbase;

    public partial class pg03_0200_Job : CsPage
    {
        /** ---Define region Start--- **/
        #region "ViewModel"

        public class ViewModel : ViewModelBase
        {
            /** ---Define region Start--- **/
            #region "property"

            private string _strJobId = "";
            private string _strJobName = "";
            private string _strStatus = "";
            private string _strRptId = "";
            private string _strRptTitle = "";
            private string _strStartDateTime = "";
            private string _strEndDateTime = "";
            private string _strDownloadDateTime = "";
            private string _strRemarks = "";
            /// <summary>
            /// Decides whether Update inserts a new job or only renames one, and which function
            /// keys refuse to act. In this file only the jobid constructor assigns it, to Update.
            /// </summary>
            public Common.SolutionCommon.WindowMode Mode;
            private int _intCurrentFileId = 0;
            /// <summary>
            /// Null until RefreshData runs. AddFile and the F2, F6 and F9 paths read it, so both
            /// constructors call RefreshData before anything else can touch it.
            /// </summary>
            private DataTable _dtFiles;

            public int intCurrentFileId
            {
                get
                {
                    return this._intCurrentFileId;
                }
                set
                {
                    // Requery only when the id really changes, so moving between cells of the same
                    // row costs no database round trip. F5 and F10 call RefreshDtItems directly to
                    // reload the same file anyway.
                    if (this._intCurrentFileId != value)
                    {
                        this._intCurrentFileId = value;
                        this.RefreshDtItems();
                    }
                }
            }
            public DataTable DtFiles
            {
                get { return this._dtFiles; }
                // Replacing the table raises change notification so the grid rebinds. Rows that
                // AddFile adds later reach the grid through the table's own row events, not
                // through this setter.
                set
                {
                    this._dtFiles = value;
                    this.NotifyPropertyChanged("DtFiles");
                }
            }
            public string strJobId
            {
                get
                {
                    return this._strJobId;
                }
                set
                {
                    this._strJobId = value;
                    this.NotifyPropertyChanged("strJobId");
                }
            }
            public string strJobName
            {
                get
                {
                    return this._strJobName;
                }
                set
                {
                    this._strJobName = value;
                    this.NotifyPropertyChanged("strJobName");
                }
            }
            public string strStatus
            {
                get
                {
                    return this._strStatus;
                }
                set
                {
                    this._strStatus = value;
                    this.NotifyPropertyChanged("strStatus");
                }
            }

            public string strRptId
            {
                get
                {
                    return this._strRptId;
                }
                set
                {
                    // The title is looked up only when the id actually changes, and before the new
                    // id is stored. Afterwards strRptTitle holds the matching title, or "" when no
                    // report has that id. F9 relies on that "" to reject unknown report ids.
                    if(this._strRptId != value)
                    {
                        this._SetRptTitle(value);
                    }
                    this._strRptId = value;
                    this.NotifyPropertyChanged("strRptId");
                }
            }
            private DataTable _dtItems;
            private bool _blnReadOnlyRptId;

            /// <summary>
            /// Set to true once a job has been loaded by RefreshData or a report id has been preset
            /// through SetRptId.
            /// </summary>
            public bool blnReadOnlyRptId
            {
                get
                {
                    return this._blnReadOnlyRptId;
                }
                set
                {
                    this._blnReadOnlyRptId = value;
                    this.NotifyPropertyChanged("blnReadOnlyRptId");
                }
            }

            public string strRptTitle
            {
                get
                {
                    return this._strRptTitle;
                }
                set
                {
                    this._strRptTitle = value;
                    this.NotifyPropertyChanged("strRptTitle");
                }
            }
            public string strStartDateTime
            {
                get
                {
                    return this._strStartDateTime;
                }
                set
                {
                    this._strStartDateTime = value;
                    this.NotifyPropertyChanged("strStartDateTime");
                }
            }
            public string strEndDateTime
            {
                get
                {
                    return this._strEndDateTime;
                }
                set
                {
                    this._strEndDateTime = value;
                    this.NotifyPropertyChanged("strEndDateTime");
                }
            }

            public string strDownloadDateTime
            {
                get
                {
                    return this._strDownloadDateTime;
                }
                set
                {
                    this._strDownloadDateTime = value;
                    this.NotifyPropertyChanged("strDownloadDateTime");
                }
            }
            public string strRemarks
            {
                get
                {
                    return this._strRemarks;
                }
                set
                {
                    this._strRemarks = value;
                    this.NotifyPropertyChanged("strRemarks");
                }
            }

            public DataTable DtItems
            {
                get { return this._dtItems; }
                set
                {
                    this._dtItems = value;
                    this.NotifyPropertyChanged("DtItems");
                }
            }

            #endregion

            /** ---Define region Start--- **/
            #region "処理"

            public void RefreshData()
            {
                // Both SELECTs go into one GetDatas call and come back in one DataSet, each table
                // named by its ExecutionSQL.TableName.
                Common.DataBaseAccess dataBaseAccess = new Common.DataBaseAccess(Common.SolutionCommon.DbFilePath);

                List<Common.DataBaseAccess.ExecutionSQL> listExeSql = new List<Common.DataBaseAccess.ExecutionSQL>();

                Common.DataBaseAccess.ExecutionSQL jobbasicExecutionSQL = new Common.DataBaseAccess.ExecutionSQL();
                jobbasicExecutionSQL.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.SELECT;

                string strSQL = "";

                // IFNULL gives each header column a non-null default, so the (string) and (int)
                // casts below never meet DBNull. A job with no report reads as report id 0.
                strSQL += " SELECT IFNULL(T_JobBasic.intJobId,0) AS intJobId ";
                strSQL += "       ,IFNULL(T_JobBasic.txtJobName,'') AS txtJobName ";
                strSQL += " 	  ,IFNULL(T_JobBasic.intReportId,0) AS intReportId ";
                strSQL += " 	  ,IFNULL(T_RptBasic.txtReportTitle,'') AS txtReportTitle ";
                // Stored status codes 0, 5, 8 and 9 become the labels for unprocessed, running,
                // error and done. Any other code shows as empty text. The same mapping is repeated
                // in the file and item queries.
                strSQL += " 	  ,CASE  ";
                strSQL += "             WHEN T_JobBasic.txtStatus = '0' THEN '未処理' ";
                strSQL += "             WHEN T_JobBasic.txtStatus = '5' THEN '実行中' ";
                strSQL += "             WHEN T_JobBasic.txtStatus = '8' THEN 'エラー' ";
                strSQL += "             WHEN T_JobBasic.txtStatus = '9' THEN '完了' ";
                strSQL += "			ELSE '' ";
                strSQL += "		END AS txtStatus ";
                strSQL += " 	 ,IFNULL(T_JobBasic.txtRemarks,'') AS txtRemarks ";
                // datetime() parses the stored text and strftime rewrites it as yyyy/mm/dd
                // hh:mm:ss with slashes. An empty or unparseable value yields NULL, and IFNULL
                // turns that into ''.
                strSQL += " 	 ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(T_JobBasic.txtDownloadDateTime)),'') AS txtDownloadDateTime ";
                strSQL += " 	 ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(T_JobBasic.txtStartDateTime)),'') AS txtStartDateTime ";
                strSQL += " 	 ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(T_JobBasic.txtEndDateTime)),'') AS txtEndDateTime ";
                strSQL += " FROM T_OCRJobBasic AS T_JobBasic ";
                // A LEFT JOIN keeps the job row even when its report layout is gone;
                // txtReportTitle then comes back as ''.
                strSQL += " LEFT JOIN T_ReportLayoutBasic AS T_RptBasic ";
                strSQL += " ON T_JobBasic.intReportId = T_RptBasic.intReportId  ";

                strSQL += " WHERE intJobId = @intJobId ";

                // The id travels as a bound parameter rather than being pasted into the SQL text.
                jobbasicExecutionSQL.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));

                jobbasicExecutionSQL.ExecuteSQL = strSQL;
                jobbasicExecutionSQL.TableName = "DtJob";
                listExeSql.Add(jobbasicExecutionSQL);


                Common.DataBaseAccess.ExecutionSQL detailExecutionSQL = new Common.DataBaseAccess.ExecutionSQL();
                detailExecutionSQL.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.SELECT;

                strSQL = "";

                strSQL += " SELECT  intFileId ";
                strSQL += "        ,txtFileName ";
                strSQL += " 	    ,CASE  ";
                strSQL += "               WHEN txtStatus = '0' THEN '未処理' ";
                strSQL += "               WHEN txtStatus = '5' THEN '実行中' ";
                strSQL += "               WHEN txtStatus = '8' THEN 'エラー' ";
                strSQL += "               WHEN txtStatus = '9' THEN '完了' ";
                strSQL += "			   ELSE '' ";
                strSQL += "		     END AS txtStatus ";
                strSQL += " 	   ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(txtStartDateTime)),'') AS txtStartDateTime ";
                strSQL += " 	   ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(txtEndDateTime)),'') AS txtEndDateTime ";
                strSQL += " 	   ,txtFilePath ";
                strSQL += " FROM T_OCRJobDetail ";

                strSQL += " WHERE intJobId = @intJobId ";

                // Files come back ordered by id. F2 hands that same order to the item editor, and
                // it matches the order in which Update assigned the ids.
                strSQL += " ORDER BY intFileId  ";

                detailExecutionSQL.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                detailExecutionSQL.ExecuteSQL = strSQL;
                detailExecutionSQL.TableName = "DtFiles";
                listExeSql.Add(detailExecutionSQL);

                DataSet ds = dataBaseAccess.GetDatas(listExeSql);

                // When no job matches, the header fields keep their current values and only the
                // file table below is replaced. This happens with the default constructor, where
                // strJobId is still "".
                if (ds.Tables[jobbasicExecutionSQL.TableName].Rows.Count != 0)
                {
                    this.strJobName = (string)ds.Tables[jobbasicExecutionSQL.TableName].Rows[0]["txtJobName"];
                    // Assigning through the setter may run _SetRptTitle's own query. The next
                    // lines then set the title again from the joined value, so both paths end with
                    // the same title.
                    this.strRptId = ((int)ds.Tables[jobbasicExecutionSQL.TableName].Rows[0]["intReportId"]).ToString();
                    this.blnReadOnlyRptId = true;
                    this.strRptTitle = (string)ds.Tables[jobbasicExecutionSQL.TableName].Rows[0]["txtReportTitle"];
                    this.strStatus = (string)ds.Tables[jobbasicExecutionSQL.TableName].Rows[0]["txtStatus"];
                    this.strDownloadDateTime = (string)ds.Tables[jobbasicExecutionSQL.TableName].Rows[0]["txtDownloadDateTime"];
                    this.strStartDateTime = (string)ds.Tables[jobbasicExecutionSQL.TableName].Rows[0]["txtStartDateTime"];
                    this.strEndDateTime = (string)ds.Tables[jobbasicExecutionSQL.TableName].Rows[0]["txtEndDateTime"];
                    this.strRemarks = (string)ds.Tables[jobbasicExecutionSQL.TableName].Rows[0]["txtRemarks"];
                }

                // Copy detaches the table from the DataSet. Even with zero rows it carries the
                // detail query's columns, which is what lets AddFile build new rows for a job not
                // yet saved.
                this.DtFiles = ds.Tables[detailExecutionSQL.TableName].Copy();

            }

            /// <summary>
            /// Loads the OCR action rows of the current job and file, labelled with the item names
            /// from the job's report layout. The result replaces DtItems as a whole.
            /// </summary>
            public void RefreshDtItems()
            {
                Common.DataBaseAccess dataBaseAccess = new Common.DataBaseAccess(Common.SolutionCommon.DbFilePath);

                List<Common.DataBaseAccess.ExecutionSQL> listExeSql = new List<Common.DataBaseAccess.ExecutionSQL>();

                Common.DataBaseAccess.ExecutionSQL itemsExecutionSQL = new Common.DataBaseAccess.ExecutionSQL();
                itemsExecutionSQL.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.SELECT;

                string strSQL = "";

                strSQL += " SELECT  ";
                strSQL += "        T_RptDetail.txtItemName ";
                strSQL += " 	  ,CASE  ";
                strSQL += "             WHEN T_Action.txtStatus = '0' THEN '未処理' ";
                strSQL += "             WHEN T_Action.txtStatus = '5' THEN '実行中' ";
                strSQL += "             WHEN T_Action.txtStatus = '8' THEN 'エラー' ";
                strSQL += "             WHEN T_Action.txtStatus = '9' THEN '完了' ";
                strSQL += "			ELSE '' ";
                strSQL += "		END AS txtStatus ";
                // CR and LF are stripped from both the first and the final result, so multi-line
                // OCR text shows on a single grid line.
                strSQL += " 	  ,REPLACE(REPLACE(T_Action.txtFirstResult,CHAR(13),''),CHAR(10),'') AS txtFirstResult ";
                strSQL += " 	  ,REPLACE(REPLACE(T_Action.txtResult,CHAR(13),''),CHAR(10),'') AS txtResult ";
                strSQL += " 	  ,T_Action.txtConfidence ";
                strSQL += " 	 ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(T_Action.txtStartDateTime)),'') AS txtStartDateTime ";
                strSQL += " 	 ,IFNULL(strftime('%Y/%m/%d %H:%M:%S', datetime(T_Action.txtEndDateTime)),'') AS txtEndDateTime ";
                strSQL += " 	  ,T_Action.txtReadType ";
                strSQL += " 	  ,T_Action.txtReadWhiteList ";
                strSQL += " 	  ,T_Action.txtReadBlackList ";
                // An intReturnEnable of 1 shows as the label meaning "possible"; anything else
                // shows as empty text.
                strSQL += " 	  ,CASE WHEN T_Action.intReturnEnable = '1' THEN '可' ELSE '' END AS txtReturnEnable ";
                strSQL += " 	    ";
                strSQL += " FROM T_OCRAction AS T_Action ";
                // The action row has the item id but not the report id, so the layout detail is
                // reached through the job header. Both joins are LEFT joins, so an item missing
                // from the layout still appears, with an empty name.
                strSQL += " LEFT JOIN T_OCRJobBasic AS T_JobBasic ";
                strSQL += " ON T_Action.intJobId = T_JobBasic.intJobId ";
                strSQL += " LEFT JOIN T_ReportLayoutDetail AS T_RptDetail ";
                strSQL += " ON T_JobBasic.intReportId = T_RptDetail.intReportId ";
                strSQL += " AND T_Action.intItemId = T_RptDetail.intItemId ";

                strSQL += " WHERE T_Action.intJobId = @intJobId ";
                strSQL += " AND T_Action.intFileId = @intFileId ";

                itemsExecutionSQL.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                itemsExecutionSQL.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intFileId", this.intCurrentFileId));

                itemsExecutionSQL.ExecuteSQL = strSQL;
                itemsExecutionSQL.TableName = "DtItems";
                listExeSql.Add(itemsExecutionSQL);

                DataSet ds = dataBaseAccess.GetDatas(listExeSql);

                this.DtItems = ds.Tables[itemsExecutionSQL.TableName].Copy();

            }


            /// <summary>
            /// Uses the GetDatas overload that takes a single ExecutionSQL. strRptTitle is set on
            /// both branches: the first matching title, or "" when nothing matches.
            /// </summary>
            private void _SetRptTitle(string strNewRptId)
            {
                Common.DataBaseAccess dataBaseAccess = new Common.DataBaseAccess(Common.SolutionCommon.DbFilePath);

                Common.DataBaseAccess.ExecutionSQL exeSQL = new Common.DataBaseAccess.ExecutionSQL();
                exeSQL.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.SELECT;
                exeSQL.ExecuteSQL = "SELECT * FROM T_ReportLayoutBasic WHERE intReportId = @intReportId ";
                exeSQL.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReportId", strNewRptId));
                exeSQL.TableName = "DtReportBasic";

                DataTable dt = dataBaseAccess.GetDatas(exeSQL).Tables[exeSQL.TableName];

                if (dt.Rows.Count != 0)
                {
                    this.strRptTitle = (string)dt.Rows[0]["txtReportTitle"];
                }
                else
                {
                    this.strRptTitle = "";
                }
            }
            /// <summary>
            /// The new row gets only a file name and a path. For example, a full path ending in
            /// a.png stores a.png as the name. intFileId stays DBNull until Update assigns ids, so
            /// the grid's selection handler skips these rows and loads no items for them.
            /// </summary>
            public void AddFile(string path)
            {
                DataRow row = this.DtFiles.NewRow();
                row["txtFileName"] = Path.GetFileName(path);
                row["txtFilePath"] = path;
                
                this.DtFiles.Rows.Add(row);
            }

            /// <summary>
            /// New mode inserts the header and files. Update mode writes only the job name, the one
            /// field that stays editable; the files are not saved again.
            /// </summary>
            public void Update()
            {
                Common.DataBaseAccess dataBaseAccess = new Common.DataBaseAccess(Common.SolutionCommon.DbFilePath);

                List<Common.DataBaseAccess.ExecutionSQL> listExeSql = new List<Common.DataBaseAccess.ExecutionSQL>();

                if (this.Mode == Common.SolutionCommon.WindowMode.New)
                {
                    // The job id is drawn first because GetNewFileId needs it. Storing it in
                    // strJobId lets the insert builders below read it.
                    this.strJobId = dataBaseAccess.GetNewJobId().ToString();

                    int intCnt = 0;

                    // Asks for one id per current row. For example, three added files get a list
                    // of three ids, handed out in row order through intCnt.
                    List<int> FileIds = dataBaseAccess.GetNewFileId(int.Parse(this.strJobId), this.DtFiles.Rows.Count);

                    Common.DataBaseAccess.ExecutionSQL ExecSqlJobBasic = this._GetInsertJobBasicExeSql();
                    listExeSql.Add(ExecSqlJobBasic);

                    foreach (DataRow dr in this.DtFiles.Rows)
                    {
                        // Writing the id back into the row lets _GetInsertJobDetailExeSql read it
                        // from dr["intFileId"].
                        dr["intFIleId"] = FileIds[intCnt];
                        intCnt++;

                        Common.DataBaseAccess.ExecutionSQL ExecSqlJobDetail = this._GetInsertJobDetailExeSql(dr);
                        listExeSql.Add(ExecSqlJobDetail);
                    }
                }
                else
                {
                    // 登録済みのジョブはジョブ名を更新
                    Common.DataBaseAccess.ExecutionSQL ExecSqlJobName = new Common.DataBaseAccess.ExecutionSQL();
                    ExecSqlJobName.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.UPDATE;
                    ExecSqlJobName.ExecuteSQL = " UPDATE T_OCRJobBasic SET txtJobName = @txtJobName WHERE intJobId = @intJobId ";
                    ExecSqlJobName.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtJobName", this.strJobName));
                    ExecSqlJobName.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                    listExeSql.Add(ExecSqlJobName);
                }

                // The header insert comes first, then one insert per file in row order; in Update
                // mode the list holds only the rename.
                dataBaseAccess.ExecuteSQL_InsUpdDel(listExeSql);
            }

            public void DeleteData()
            {
                // The folder is removed before any rows. If that delete throws, the method stops
                // and no database row is removed.
                this.DeleteJobFolder();

                Common.DataBaseAccess dataBaseAccess = new Common.DataBaseAccess(Common.SolutionCommon.DbFilePath);
                List<Common.DataBaseAccess.ExecutionSQL> listExeSql = new List<Common.DataBaseAccess.ExecutionSQL>();

                // Three DELETEs, all keyed only by job id, clear the header, the file rows and the
                // OCR action rows. They run together in the one call at the end.
                Common.DataBaseAccess.ExecutionSQL deletejobBasicExeSql = new Common.DataBaseAccess.ExecutionSQL();

                deletejobBasicExeSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.DELETE;
                deletejobBasicExeSql.ExecuteSQL = "DELETE FROM T_OCRJobBasic WHERE intJobId = @intJobId ";
                deletejobBasicExeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                listExeSql.Add(deletejobBasicExeSql);

                Common.DataBaseAccess.ExecutionSQL deletefileExeSql = new Common.DataBaseAccess.ExecutionSQL();

                deletefileExeSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.DELETE;
                deletefileExeSql.ExecuteSQL = "DELETE FROM T_OCRJobDetail WHERE intJobId = @intJobId ";
                deletefileExeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                listExeSql.Add(deletefileExeSql);

                Common.DataBaseAccess.ExecutionSQL deleteresultExeSql = new Common.DataBaseAccess.ExecutionSQL();

                deleteresultExeSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.DELETE;
                deleteresultExeSql.ExecuteSQL = "DELETE FROM T_OCRAction WHERE intJobId = @intJobId ";
                deleteresultExeSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                listExeSql.Add(deleteresultExeSql);

                dataBaseAccess.ExecuteSQL_InsUpdDel(listExeSql);
            }

            /// <summary>
            /// ジョブ配下のフォルダの削除
            /// </summary>
            private void DeleteJobFolder()
            {
                // The base path hangs off the process's current directory, so it depends on the
                // working directory at the moment of the call. The Exists check keeps a job with
                // no folder from throwing, and the recursive flag removes everything inside.
                string strBasePath = Path.Combine(System.Environment.CurrentDirectory, Common.SolutionCommon.TempFolder);
                string parentDir = Path.Combine(strBasePath, this.strJobId);

                if (Directory.Exists(parentDir))
                {
                    Directory.Delete(parentDir, true);
                }
            }

            /// <summary>
            /// Puts the job and all its files back to Status_0_None and deletes all their OCR
            /// results. Start and end times stay as stored.
            /// </summary>
            public void ResetJobData()
            {
                Common.DataBaseAccess dataBaseAccess = new Common.DataBaseAccess(Common.SolutionCommon.DbFilePath);

                List<Common.DataBaseAccess.ExecutionSQL> listExeSql = new List<Common.DataBaseAccess.ExecutionSQL>();

                listExeSql.Add(this._GetUpdateOcrBasic());
                listExeSql.Add(this._GetUpdateOcrDetail());
                listExeSql.Add(this._GetDeleteOcrResult());

                dataBaseAccess.ExecuteSQL_InsUpdDel(listExeSql);

            }

            /// <summary>
            /// Reads strJobId, strRptId and strJobName, so Update must set strJobId before calling
            /// it. The new job starts at Status_0_None with blank dates and remarks and the current
            /// local time as insert time.
            /// </summary>
            private Common.DataBaseAccess.ExecutionSQL _GetInsertJobBasicExeSql()
            {
                Common.DataBaseAccess.ExecutionSQL execSql = new Common.DataBaseAccess.ExecutionSQL();
                execSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.INSERT;
                string strSQL = "";
                strSQL += " INSERT INTO T_OCRJobBasic ";
                strSQL += "       (";
                strSQL += "         intJobId ";
                strSQL += "        ,intReportId ";
                strSQL += "        ,txtJobName";
                strSQL += "        ,txtStatus";
                strSQL += "        ,txtDownloadDateTime";
                strSQL += "        ,txtStartDateTime";
                strSQL += "        ,txtEndDateTime";
                strSQL += "        ,txtRemarks";
                strSQL += "        ,txtInsertDateTime";
                strSQL += "       )";
                strSQL += " VALUES ";
                strSQL += "       (";
                strSQL += "         @intJobId ";
                strSQL += "        ,@intReportId ";
                strSQL += "        ,@txtJobName";
                strSQL += "        ,@txtStatus";
                strSQL += "        ,@txtDownloadDateTime";
                strSQL += "        ,@txtStartDateTime";
                strSQL += "        ,@txtEndDateTime";
                strSQL += "        ,@txtRemarks";
                strSQL += "        ,@txtInsertDateTime";
                strSQL += "       )";

                execSql.ExecuteSQL = strSQL;
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intReportId", this.strRptId));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtJobName", this.strJobName));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtStatus", Common.SolutionCommon.Status_0_None));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtDownloadDateTime", ""));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtStartDateTime", ""));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtEndDateTime", ""));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtRemarks", ""));
                // The yyyy-MM-dd HH:mm:ss text is a form SQLite's datetime() can parse.
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtInsertDateTime", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

                return execSql;
            }

            /// <summary>
            /// Builds one detail insert per file row. The row must already hold its intFileId, and
            /// name and path are passed as stored in DtFiles.
            /// </summary>
            private Common.DataBaseAccess.ExecutionSQL _GetInsertJobDetailExeSql(DataRow dr)
            {
                Common.DataBaseAccess.ExecutionSQL execSql = new Common.DataBaseAccess.ExecutionSQL();
                execSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.INSERT;
                string strSQL = "";
                strSQL += " INSERT INTO T_OCRJobDetail ";
                strSQL += "       (";
                strSQL += "         intJobId ";
                strSQL += "        ,intFileId ";
                strSQL += "        ,txtFileName";
                strSQL += "        ,txtFilePath";
                strSQL += "        ,txtStatus";
                strSQL += "        ,txtStartDateTime";
                strSQL += "        ,txtEndDateTime";
                strSQL += "        ,txtInsertDateTime";
                strSQL += "       )";
                strSQL += " VALUES ";
                strSQL += "       (";
                strSQL += "         @intJobId ";
                strSQL += "        ,@intFileId ";
                strSQL += "        ,@txtFileName";
                strSQL += "        ,@txtFilePath";
                strSQL += "        ,@txtStatus";
                strSQL += "        ,@txtStartDateTime";
                strSQL += "        ,@txtEndDateTime";
                strSQL += "        ,@txtInsertDateTime";
                strSQL += "       )";

                execSql.ExecuteSQL = strSQL;

                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));

                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intFileId", dr["intFileId"]));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtFileName", dr["txtFileName"]));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtFilePath", dr["txtFilePath"]));

                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtStatus", Common.SolutionCommon.Status_0_None));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtStartDateTime",""));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtEndDateTime",""));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtInsertDateTime", System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

                return execSql;
            }



            /// <summary>
            /// Changes only the status column of this job's single header row.
            /// </summary>
            private Common.DataBaseAccess.ExecutionSQL _GetUpdateOcrBasic()
            {
                Common.DataBaseAccess.ExecutionSQL execSql = new Common.DataBaseAccess.ExecutionSQL();
                execSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.UPDATE;

                string strSQL = "";
                strSQL += " UPDATE  T_OCRJobBasic   ";
                strSQL += " SET  ";
                strSQL += "     txtStatus = @txtStatus ";

                strSQL += " WHERE intJobId = @intJobId ";

                execSql.ExecuteSQL = strSQL;

                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtStatus", Common.SolutionCommon.Status_0_None));

                return execSql;
            }

            /// <summary>
            /// One statement resets the status of each file row of the job.
            /// </summary>
            private Common.DataBaseAccess.ExecutionSQL _GetUpdateOcrDetail()
            {
                Common.DataBaseAccess.ExecutionSQL execSql = new Common.DataBaseAccess.ExecutionSQL();
                execSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.UPDATE;

                string strSQL = "";
                strSQL += " UPDATE  T_OCRJobDetail   ";
                strSQL += " SET  ";
                strSQL += "     txtStatus = @txtStatus ";

                strSQL += " WHERE intJobId = @intJobId ";

                execSql.ExecuteSQL = strSQL;

                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));
                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@txtStatus", Common.SolutionCommon.Status_0_None));

                return execSql;
            }

            /// <summary>
            /// Removes the job's result rows for all its files at once.
            /// </summary>
            private Common.DataBaseAccess.ExecutionSQL _GetDeleteOcrResult()
            {
                Common.DataBaseAccess.ExecutionSQL execSql = new Common.DataBaseAccess.ExecutionSQL();
                execSql.Type = Common.DataBaseAccess.ExecutionSQL.SqlType.DELETE;

                string strSQL = "";
                strSQL += " DELETE FROM T_OCRAction  ";

                strSQL += " WHERE intJobId = @intJobId ";

                execSql.ExecuteSQL = strSQL;

                execSql.Parameters.Add(new Common.DataBaseAccess.SQLPara("@intJobId", this.strJobId));

                return execSql;
            }





            #endregion

        }

        #endregion

        /** ---Define region Start--- **/

        public ViewModel ThisViewModel = new ViewModel();
        /// <summary>
        /// Set to true only after a successful save in F9. Code that holds this page can read it to
        /// tell whether anything was written.
        /// </summary>
        public bool fblnIsUpdated;


        /** ---Method region Start--- **/

        public pg03_0200_Job()
        {
            // The default constructor sets neither Mode nor a job id. RefreshData therefore finds
            // no header and only supplies the empty file table with its columns.
            this.InitializeComponent();

            this.ThisViewModel.RefreshData();
            // DataContext is assigned after loading, so the bindings start out with the loaded
            // values.
            this.DataContext = this.ThisViewModel;

            this.SetEvents();

            this.txtJobName.Focus();
        }

        public pg03_0200_Job(string jobid)
        {
            this.InitializeComponent();

            // Mode and id are set before RefreshData because both of its queries filter by
            // strJobId.
            this.ThisViewModel.Mode = Common.SolutionCommon.WindowMode.Update;
            this.ThisViewModel.strJobId = jobid;

            this.ThisViewModel.RefreshData();
            this.DataContext = this.ThisViewModel;

            this.SetEvents();

            this.txtJobName.Focus();
        }

        /// <summary>
        /// Presets the report for a new job. The strRptId setter fills strRptTitle, and the id is
        /// then marked read-only.
        /// </summary>
        public void SetRptId(string rptId)
        {
            ThisViewModel.strRptId = rptId;
            ThisViewModel.blnReadOnlyRptId = true;
        }

        private void SetEvents()
        {
            // The function-key buttons belong to BaseWindow and are wired in the Loaded handler
            // rather than here.
            this.Loaded += pg03_0200_Job_Loaded_SetEventsToBaseWindow;
            this.dgFile.CurrentCellChanged += dgFile_CurrentCellChanged;
        }

        private void dgFile_CurrentCellChanged(object sender, System.EventArgs e)
        {
            // CurrentItem is the row of the current cell, or null when no cell is current.
            System.Data.DataRowView drView = (System.Data.DataRowView)dgFile.CurrentItem;
            if (drView != null)
            {
                if(drView["intFileId"] == null)
                {
                    return;
                }
                // Rows added by AddFile hold DBNull here until they are saved. They are ignored so
                // no item query runs without a real file id.
                if(drView["intFileId"] == System.DBNull.Value)
                {
                    return;
                }

                // The setter reloads DtItems only when this id differs from the current one.
                this.ThisViewModel.intCurrentFileId = (int)drView["intFileId"];
            }
        }

        /// <summary>
        /// 共通ボタンの設定
        /// </summary>
        private void pg03_0200_Job_Loaded_SetEventsToBaseWindow(object sender, System.Windows.RoutedEventArgs e)
        {
            //F1ﾌｧｲﾙ追加
            this.BaseWindow.btnF1.Content = "ﾌｧｲﾙ追加";
            this.BaseWindow.btnF1.Click += this.F1Button_Click;

            //F2項目修正
            this.BaseWindow.btnF2.Content = "項目修正";
            this.BaseWindow.btnF2.Click += this.F2Button_Click;

            //F4削除
            this.BaseWindow.btnF4.Content = "削除";
            this.BaseWindow.btnF4.Click += this.F4Button_Click;

            //F5一覧更新
            this.BaseWindow.btnF5.Content = "一覧更新";
            this.BaseWindow.btnF5.Click += this.F5Button_Click;

            //F6ﾀﾞｳﾝﾛｰﾄﾞ
            this.BaseWindow.btnF6.Content = "ﾀﾞｳﾝﾛｰﾄﾞ";
            this.BaseWindow.btnF6.Click += this.F6Button_Click;

            //F9保存
            this.BaseWindow.btnF9.Content = "保存";
            this.BaseWindow.btnF9.Click += this.F9Button_Click;

            //F10再実行
            this.BaseWindow.btnF10.Content = "再実行";
            this.BaseWindow.btnF10.Click += this.F10Button_Click;

            //F12終了
            this.BaseWindow.btnF12.Content = "終了";
            this.BaseWindow.btnF12.Click += this.F12Button_Click;
        }

        /// <summary>
        /// ファイル追加
        /// </summary>
        private void F1Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //新規起動時のみ利用可
            if(this.ThisViewModel.Mode != Common.SolutionCommon.WindowMode.New)
            {
                ProjectCommon.ShowMessage(BaseWindow, "ファイルの追加は新規登録時のみ利用可能です。", MessageBoxButton.OK);
                return;
            }

            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "画像ファイル (*.png;*.jpg;*jpeg;*.bmp)|*.png;*.jpg;*jpeg;*.bmp|全てのファイル (*.*)|*.*";
            dialog.Multiselect = true;

            if (dialog.ShowDialog() == true)
            {
                foreach (string path in dialog.FileNames)
                {
                    this.ThisViewModel.AddFile(path);
                }
            }
        }

        /// <summary>
        /// 機能：項目修正
        /// </summary>
        private void F2Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            // The item editor needs at least one file, so an empty list stops here with a message.
            if(this.ThisViewModel.DtFiles.Rows.Count == 0)
            {
                ProjectCommon.ShowMessage(BaseWindow, "データが存在しません。", MessageBoxButton.OK);
                return;
            }

            // Ids are collected as strings in DtFiles order. For example, files 3, 4 and 5 with
            // the row for 4 selected give currentIndex 1. With no selection the index stays 0, and
            // an id not in the list makes IndexOf return -1.
            List<string> fileIds = new List<string>();

            foreach (System.Data.DataRow dr in this.ThisViewModel.DtFiles.Rows)
            {
                fileIds.Add(dr["intFileId"].ToString());
            }

            System.Data.DataRowView drView = (System.Data.DataRowView)dgFile.SelectedItem;
            int currentIndex = 0;
            if (drView != null)
            {
                currentIndex = fileIds.IndexOf(drView["intFileId"].ToString());
            }

            // The editor opens as an owned, non-modal window. This page stays usable meanwhile and
            // does not reload when the editor closes; F5 does that.
            BaseWindow pageWindow = new BaseWindow(new pg03_0210_Job(this.ThisViewModel.strJobId, fileIds, currentIndex)) { Owner = this.BaseWindow };

            pageWindow.Show();
        }

        /// <summary>
        /// 削除
        /// </summary>
        private void F4Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Deletion needs a saved job, so New mode is refused.
            if (this.ThisViewModel.Mode == Common.SolutionCommon.WindowMode.New)
            {
                ProjectCommon.ShowMessage(BaseWindow, "ジョブが未登録です。", MessageBoxButton.OK);
                return;
            }

            if (ProjectCommon.ShowMessage(BaseWindow, "データを削除します。よろしいですか？", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                this.ThisViewModel.DeleteData();
                // After deleting, the F12 handler runs, which closes the window.
                this.BaseWindow.btnF12.PerformClick();
            }
        }

        private void F6Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // A job that has not been saved has no id and no results to download.
            if (this.ThisViewModel.DtFiles.Rows.Count == 0 || this.ThisViewModel.Mode == Common.SolutionCommon.WindowMode.New)
            {
                ProjectCommon.ShowMessage(BaseWindow, "データが存在しません。", MessageBoxButton.OK);
                return;
            }

            // The job id is parsed as an integer; a saved job has a numeric id. The refresh that
            // follows shows the updated download time.
            ProjectCommon.DonloadFile(int.Parse(this.ThisViewModel.strJobId), true);

            //画面再描画
            this.ThisViewModel.RefreshData();
        }

        /// <summary>
        /// 一覧更新
        /// </summary>
        private void F5Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            //画面再描画
            this.ThisViewModel.RefreshData();
            this.ThisViewModel.RefreshDtItems();
        }

        /// <summary>
        /// 確定
        /// </summary>
        private void F9Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            // The checks run in order: name, then report id, then that the id matched a report. A
            // non-empty title, filled by the strRptId setter, is the proof of that match.
            if (this.ThisViewModel.strJobName == "")
            {
                ProjectCommon.ShowMessage(BaseWindow, "ジョブ名は必須入力です。", MessageBoxButton.OK);
                return;
            }

            if (this.ThisViewModel.strRptId == "")
            {
                ProjectCommon.ShowMessage(BaseWindow, "帳票Idは必須入力です。", MessageBoxButton.OK);
                return;
            }

            if (this.ThisViewModel.strRptTitle == "") {
                ProjectCommon.ShowMessage(BaseWindow, "存在しない帳票idが入力されています。", MessageBoxButton.OK);
                return;
            }

            // データベースに更新
            this.ThisViewModel.Update();
            // Set only after Update returns; if it throws, the flag stays false.
            this.fblnIsUpdated = true;

            ProjectCommon.ShowMessage(BaseWindow, "更新しました。", MessageBoxButton.OK);

            // Mode stays New after the insert, but the page closes right away, so it cannot insert
            // the same job a second time. In Update mode the page stays open after the rename.
            if (this.ThisViewModel.Mode == Common.SolutionCommon.WindowMode.New)
            {
                //再起動
                ProjectCommon.StartOcrManager();

                this.BaseWindow.btnF12.PerformClick();
            }
            
        }

        private void F10Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            // Rerunning needs a saved job, so New mode is refused.
            if (this.ThisViewModel.Mode == Common.SolutionCommon.WindowMode.New)
            {
                ProjectCommon.ShowMessage(BaseWindow, "ジョブが未登録です。", MessageBoxButton.OK);
                return;
            }

            // Results are cleared and statuses reset before StartOcrManager, so processing begins
            // from the cleared state. Then both lists reload to show it.
            this.ThisViewModel.ResetJobData();

            //再起動
            ProjectCommon.StartOcrManager();

            //画面再描画
            this.ThisViewModel.RefreshData();
            this.ThisViewModel.RefreshDtItems();
        }

        private void F12Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Closing BaseWindow also closes this page; F4 and F9 reach this handler through
            // PerformClick.
            this.BaseWindow.Close();
        }
    }
}
