/*
 * Holds three DataTables for the top menu: jobs not yet downloaded, report definitions with job
 * counts, and the jobs of the current report. Each table is reloaded by its own method, which
 * sends one SELECT through a new DataBaseAccess on SolutionCommon.DbFilePath and assigns a copy of
 * the resulting table. The table setters raise property-change notifications, so bound grids
 * redraw whenever a table is replaced. Changing intCurrentReportId calls RefreshDtJob itself, so
 * the job list follows the report selection without the page asking for it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Common;
using TesseractOCR.modelbase;

namespace TesseractOCR
{
    /// <summary>
    /// pg01_0100_Main のデータバインドを行うViewModel
    /// </summary>
    public partial class pg01_0100_Main
    {

        /// <summary>
        /// NotifyPropertyChanged, used by every table setter, comes from ViewModelBase.
        /// </summary>
        public class ViewModel : ViewModelBase
        {
            #region 一覧用プロパティ

            /// <summary>
            /// Holds jobs whose download time is empty, with their report title and progress.
            /// </summary>
            private DataTable _dtYetDownload;
            public DataTable DtYetDownload
            {
                get { return _dtYetDownload; }
                set
                {
                    _dtYetDownload = value;
                    // The whole table is replaced and announced, so the binding picks up the new
                    // rows even though the property name stays the same.
                    NotifyPropertyChanged("DtYetDownload");
                }
            }

            private DataTable _dtReport;
            public DataTable DtReport
            {
                get { return _dtReport; }
                set
                {
                    _dtReport = value;
                    NotifyPropertyChanged("DtReport");
                }
            }

            /// <summary>
            /// Starts at 0. Because the setter only reacts to a change, making a report with id 0
            /// current does not load the job list at first.
            /// </summary>
            private int _intCurrentReportId;

            public int intCurrentReportId
            {
                get { return _intCurrentReportId; }
                set
                {
                    // This guard stops a reload when the current cell moves within the same report
                    // row. For example, moving from column 1 to column 2 of report 3 sets 3 again
                    // and does nothing. Reloading the same report is left to the F9 path.
                    if (_intCurrentReportId != value)
                    {
                        _intCurrentReportId = value;
                        // No notification is raised for intCurrentReportId itself. Only the
                        // replaced DtJob is announced.
                        RefreshDtJob();
                    }
                }
            }

            private DataTable _dtJob;
            public DataTable DtJob
            {
                get { return _dtJob; }
                set
                {
                    _dtJob = value;
                    NotifyPropertyChanged("DtJob");
                }
            }


            #endregion
            #region ビルドアウトメソッド

            /// <summary>
            /// ダウンロード未実施のデータを取得する。
            /// </summary>
            public void RefreshDtYetDownload()
            {
                // A new DataBaseAccess is created on each call, so each refresh reads the database
                // file at SolutionCommon.DbFilePath as it is at that moment.
                DataBaseAccess dbControl = new DataBaseAccess(SolutionCommon.DbFilePath);

                //SQLのセット

                //Ocrジョブ表示用DataTable取得用
                List<DataBaseAccess.ExecutionSQL> sqllist = new List<DataBaseAccess.ExecutionSQL>();
                // The list holds a single query. GetDatas returns a DataSet, and the result is
                // found in it by TableName.
                DataBaseAccess.ExecutionSQL sqlAQN001 = new DataBaseAccess.ExecutionSQL();
                sqlAQN001.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;

                string strSqlAQN001 = "";
                // Status codes '0', '5', '8' and '9' map to display labels. Any other code, or
                // NULL, gives an empty string.
                strSqlAQN001 += @"    SELECT CASE ";
                strSqlAQN001 += @"                WHEN T_JobBasic.txtStatus = '0' THEN '未処理'    ";
                strSqlAQN001 += @"                WHEN T_JobBasic.txtStatus = '5' THEN '実行中'    ";
                strSqlAQN001 += @"                WHEN T_JobBasic.txtStatus = '8' THEN 'エラー'    ";
                strSqlAQN001 += @"                WHEN T_JobBasic.txtStatus = '9' THEN '完了'      ";
                strSqlAQN001 += @"    			ELSE ''                                          ";
                strSqlAQN001 += @"    		END AS txtStatus                                     ";
                strSqlAQN001 += @"    	 ,IFNULL(T_RptBasic.txtReportTitle,'') AS txtReportTitle ";
                strSqlAQN001 += @"         ,IFNULL(T_JobBasic.txtJobName,'') AS txtJobName ";
                strSqlAQN001 += @"         ,IFNULL(T_JobBasic.intJobId,0) AS intJobId ";
                strSqlAQN001 += @"    	 ,IFNULL(T_JobBasic.txtStartDateTime,'') AS txtStartDateTime ";
                strSqlAQN001 += @"    	 ,IFNULL(T_JobBasic.txtEndDateTime,'') AS txtEndDateTime ";
                strSqlAQN001 += @"    	 ,IFNULL(T_JobDetail.intTotalCount,0) AS intTotalCount ";
                strSqlAQN001 += @"    	 ,IFNULL(T_JobDetail.intCompleteCount,0) AS intCompleteCount ";
                // || joins the counts into text. For a job with 5 detail files, 3 of them with
                // status '9', the result is "3/5". A job with no detail rows gets NULLs from the
                // LEFT JOIN, which IFNULL turns into "0/0".
                strSqlAQN001 += @"    	 ,IFNULL(T_JobDetail.intCompleteCount,0)  || '/' || IFNULL(T_JobDetail.intTotalCount,0)  AS txtProgress ";
                strSqlAQN001 += @"    FROM T_OCRJobBasic AS T_JobBasic ";
                // The LEFT JOIN keeps jobs whose report definition is missing and gives them an
                // empty title.
                strSqlAQN001 += @"    LEFT JOIN T_ReportLayoutBasic AS T_RptBasic ";
                strSqlAQN001 += @"    ON T_JobBasic.intReportId = T_RptBasic.intReportId ";
                // The subquery groups T_OCRJobDetail per job. It counts the file ids and counts
                // the rows whose status is '9'.
                strSqlAQN001 += @"    LEFT JOIN  ";
                strSqlAQN001 += @"              ( ";
                strSqlAQN001 += @"    		   SELECT intJobId ";
                strSqlAQN001 += @"    		         ,COUNT(intFileId) AS intTotalCount  ";
                strSqlAQN001 += @"    		         ,SUM(CASE WHEN txtStatus = '9' THEN 1 ELSE 0 END) AS intCompleteCount ";
                strSqlAQN001 += @"    		   FROM T_OCRJobDetail ";
                strSqlAQN001 += @"    		   GROUP BY intJobId ";
                strSqlAQN001 += @"    		  ) AS T_JobDetail ";
                strSqlAQN001 += @"    ON T_JobBasic.intJobId = T_JobDetail.intJobId ";
                // A job is listed only while txtDownloadDateTime is NULL or empty. Once it holds
                // any non-empty text, the job drops out of this list.
                strSqlAQN001 += @"    WHERE IFNULL(T_JobBasic.txtDownloadDateTime,'') = '' ";

                sqlAQN001.ExecuteSQL = strSqlAQN001;
                // The table name is the key used to read the result back out of the DataSet below.
                sqlAQN001.TableName = "DtYetDownload";
                sqllist.Add(sqlAQN001);

                //データ取得
                DataSet ds = dbControl.GetDatas(sqllist);

                //Ocrジョブ表示用DataTableを取得
                this.DtYetDownload = ds.Tables[sqlAQN001.TableName].Copy();

            }

            /// <summary>
            /// 帳票定義一覧を取得する。
            /// </summary>
            public void RefreshDtReport()
            {

                // Uses the same single-query pattern as RefreshDtYetDownload.
                DataBaseAccess dbControl = new DataBaseAccess(SolutionCommon.DbFilePath);

                //SQLのセット

                //帳票定義表示用DataTable取得用
                List<DataBaseAccess.ExecutionSQL> sqllist = new List<DataBaseAccess.ExecutionSQL>();
                DataBaseAccess.ExecutionSQL sqlAQN001 = new DataBaseAccess.ExecutionSQL();
                sqlAQN001.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;

                string strSqlAQN001 = "";
                // The query starts from the report table with a LEFT JOIN, so every report
                // definition is listed. Reports with no jobs show "0/0" and a not-yet-downloaded
                // count of 0.
                strSqlAQN001 += @" SELECT IFNULL(T_RptBasic.intReportId,0) AS intReportId ";
                strSqlAQN001 += @"       ,IFNULL(T_RptBasic.txtReportTitle,'') AS txtReportTitle ";
                strSqlAQN001 += @"       ,IFNULL(T_RptBasic.txtRemarks,'') AS txtRemarks ";
                strSqlAQN001 += @"       ,IFNULL(T_JobBasic.intCompleteCount,0) || '/' || IFNULL(T_JobBasic.intTotalCount,0) AS txtProgress ";
                strSqlAQN001 += @"       ,IFNULL(T_JobBasic.intYetDownloadCount,0) AS intYetDownloadCount ";
                strSqlAQN001 += @" FROM T_ReportLayoutBasic AS T_RptBasic ";
                strSqlAQN001 += @" LEFT JOIN  ";
                strSqlAQN001 += @"           (  ";
                // Aggregates jobs per report. For a report with 4 jobs, 1 with status '9' and 2
                // with no download time, the result is txtProgress "1/4" and intYetDownloadCount
                // 2.
                strSqlAQN001 += @"           SELECT intReportId ";
                strSqlAQN001 += @"                 ,SUM(CASE  ";
                strSqlAQN001 += @"                           WHEN IFNULL(txtDownloadDateTime,'') = '' THEN 1  ";
                strSqlAQN001 += @"                           ELSE 0  ";
                strSqlAQN001 += @"                       END) AS intYetDownloadCount ";
                strSqlAQN001 += @"                 ,SUM(CASE  ";
                strSqlAQN001 += @"                           WHEN IFNULL(txtStatus,'') = '9' THEN 1  ";
                strSqlAQN001 += @"                           ELSE 0  ";
                strSqlAQN001 += @"                       END) AS intCompleteCount ";
                strSqlAQN001 += @"                 ,COUNT(intJobId) AS intTotalCount ";
                strSqlAQN001 += @"           FROM T_OCRJobBasic ";
                strSqlAQN001 += @"           GROUP BY intReportId ";
                strSqlAQN001 += @"           ) AS T_JobBasic ";
                strSqlAQN001 += @" ON T_RptBasic.intReportId = T_JobBasic.intReportId ; ";

                sqlAQN001.ExecuteSQL = strSqlAQN001;
                sqlAQN001.TableName = "DtReport";
                sqllist.Add(sqlAQN001);

                //データ取得
                DataSet ds = dbControl.GetDatas(sqllist);

                //帳票定義表示用DataTableを取得
                this.DtReport = ds.Tables[sqlAQN001.TableName].Copy();

            }

            /// <summary>
            /// ジョブ一覧のみをリフレッシュする
            /// </summary>
            public void RefreshDtJob()
            {
                // Uses the same pattern, but this query takes a parameter.
                DataBaseAccess dbControl = new DataBaseAccess(SolutionCommon.DbFilePath);

                //SQLのセット

                //Ocrジョブ表示用DataTable取得用
                List<DataBaseAccess.ExecutionSQL> sqllist = new List<DataBaseAccess.ExecutionSQL>();
                DataBaseAccess.ExecutionSQL sqlAQN001 = new DataBaseAccess.ExecutionSQL();
                sqlAQN001.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;

                string strSqlAQN001 = "";
                // The columns match the not-yet-downloaded list except for the report title. This
                // query filters by report, not by download state.
                strSqlAQN001 += @"    SELECT CASE ";
                strSqlAQN001 += @"                WHEN T_JobBasic.txtStatus = '0' THEN '未処理'    ";
                strSqlAQN001 += @"                WHEN T_JobBasic.txtStatus = '5' THEN '実行中'    ";
                strSqlAQN001 += @"                WHEN T_JobBasic.txtStatus = '8' THEN 'エラー'    ";
                strSqlAQN001 += @"                WHEN T_JobBasic.txtStatus = '9' THEN '完了'      ";
                strSqlAQN001 += @"    			ELSE ''                                          ";
                strSqlAQN001 += @"    		END AS txtStatus                                     ";
                strSqlAQN001 += @"         ,IFNULL(T_JobBasic.txtJobName,'') AS txtJobName ";
                strSqlAQN001 += @"         ,IFNULL(T_JobBasic.intJobId,0) AS intJobId ";
                strSqlAQN001 += @"    	 ,IFNULL(T_JobBasic.txtStartDateTime,'') AS txtStartDateTime ";
                strSqlAQN001 += @"    	 ,IFNULL(T_JobBasic.txtEndDateTime,'') AS txtEndDateTime ";
                strSqlAQN001 += @"    	 ,IFNULL(T_JobDetail.intTotalCount,0) AS intTotalCount ";
                strSqlAQN001 += @"    	 ,IFNULL(T_JobDetail.intCompleteCount,0) AS intCompleteCount ";
                strSqlAQN001 += @"    	 ,IFNULL(T_JobDetail.intCompleteCount,0)  || '/' || IFNULL(T_JobDetail.intTotalCount,0)  AS txtProgress ";
                strSqlAQN001 += @"    FROM T_OCRJobBasic AS T_JobBasic ";
                strSqlAQN001 += @"    LEFT JOIN  ";
                strSqlAQN001 += @"              ( ";
                strSqlAQN001 += @"    		   SELECT intJobId ";
                strSqlAQN001 += @"    		         ,COUNT(intFileId) AS intTotalCount  ";
                strSqlAQN001 += @"    		         ,SUM(CASE WHEN txtStatus = '9' THEN 1 ELSE 0 END) AS intCompleteCount ";
                strSqlAQN001 += @"    		   FROM T_OCRJobDetail ";
                strSqlAQN001 += @"    		   GROUP BY intJobId ";
                strSqlAQN001 += @"    		  ) AS T_JobDetail ";
                strSqlAQN001 += @"    ON T_JobBasic.intJobId = T_JobDetail.intJobId ";
                // IFNULL maps a NULL intReportId to 0, so jobs without a report match when the
                // current id is 0.
                strSqlAQN001 += @"    WHERE IFNULL(T_JobBasic.intReportId,0 ) = @intReportId ";

                sqlAQN001.ExecuteSQL = strSqlAQN001;
                // The current report id is passed as a bound parameter rather than written into
                // the SQL text.
                sqlAQN001.Parameters.Add(new DataBaseAccess.SQLPara("@intReportId", intCurrentReportId));
                sqlAQN001.TableName = "DtJob";
                sqllist.Add(sqlAQN001);

                //データ取得
                DataSet ds = dbControl.GetDatas(sqllist);

                //Ocrジョブ表示用DataTableを取得
                this.DtJob = ds.Tables[sqlAQN001.TableName].Copy();

            }
            #endregion
        }
    }

}
