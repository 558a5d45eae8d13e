/*
 * Runs one batch of OCR preparation for every job whose basic row has the "none" status: it reads
 * the database path and executable paths from Config.xml, loads pending jobs and the option table,
 * and processes each job's pending file rows against its report layout. Each source image is
 * converted to grayscale, cut into one PNG per layout item, recorded as a row in T_OCRAction, and
 * handed to a separately started OCR process identified by job, file and item ids. Job and file
 * rows move from "doing" to "complete" or "error" as work proceeds. A named mutex keeps a second
 * copy of this program from running at the same time. The shared process list caps how many OCR
 * processes run at once.
 */
using OpenCvSharp;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using Common;
namespace OCRManager
{
    /// <summary>
    /// Static entry class; the only state shared between methods is the option-driven process cap,
    /// the list of started OCR processes and the mutex held for the whole run.
    /// </summary>
    class Program
    {
        #region 定数

        // OCRジョブ基本テーブル
        private const string TBL_BASIC = "Basic";

        // OCRジョブ詳細テーブル
        private const string TBL_DETAIL = "Detail";

        // 帳票レイアウト詳細テーブル
        private const string TBL_RPTDETAIL = "ReportDetail";

        // OCRオプションテーブル
        private const string TBL_OPTION = "Option";

        #endregion 定数

        #region 変数
        /// <summary>
        /// 最大実行OCR実行数
        /// </summary>
        private static int MaxExecuteOcrExeCount = 10;

        // プロセスリスト
        private static List<System.Diagnostics.Process> lstProcess = new List<System.Diagnostics.Process>();

        // 起動数制御のMutex（処理の終了まで所有する）
        private static Mutex _mutex;

        #endregion 変数
        #region メイン

        /// <summary>
        /// The order is fixed: the mutex check must come first, then Config.xml must set
        /// SolutionCommon paths before any database call, since every DataBaseAccess here is built
        /// from SolutionCommon.DbFilePath. If another instance already holds the mutex, Main
        /// returns before touching the database. OCR processes still running when the job loop ends
        /// are not waited on here.
        /// </summary>
        static void Main(string[] args)
        {

            #region 起動制御
            // exe起動数制御
            if (!CanExecute())
            {
                // 起動不可で終了
                return;
            }
            #endregion 起動制御

            #region パラメータ取得

            // Config.xml must yield at least one table whose first row has DataBaseFilePath,
            // OCRManagerPath and OCRPath columns; a missing column or row throws before any work
            // starts.
            DataSet dsSetting = new DataSet();
            dsSetting.ReadXml("Config.xml");
            SolutionCommon.DbFilePath = (string)dsSetting.Tables[0].Rows[0]["DataBaseFilePath"];
            SolutionCommon.OCRManagerPath = (string)dsSetting.Tables[0].Rows[0]["OCRManagerPath"];
            SolutionCommon.OCRPath = (string)dsSetting.Tables[0].Rows[0]["OCRPath"];

            #endregion パラメータ取得

            WriteLog("処理を開始します。");

            #region Basicデータ取得

            WriteLog("OCRジョブ基本テーブルを取得します。。");

            DataSet dsBasic = GetBasicData();

            #endregion Basicデータ取得

            #region ジョブ単位での処理

            // Each job is handled to completion before the next; jobs share lstProcess, so
            // processes started for one job can still be running while the next job begins.
            foreach (DataRow drBasic in dsBasic.Tables[TBL_BASIC].Rows)
            {

                // Both ids come from the job row; reportId selects which layout rows (items to
                // cut) are loaded for this job's files.
                int jobId = (int)drBasic["intJobId"];
                int reportId = (int)drBasic["intReportId"];

                #region 変数宣言

                // エラーのフラグ
                bool errorFlg = false;

                #endregion 変数宣言
                #region オプション値

                // オプション情報をセットする
                SetOptionValues(dsBasic.Tables[TBL_OPTION]);

                #endregion オプション値

                WriteLog("intJobId：" + jobId.ToString() + " intReportId:" + reportId.ToString() + "の処理を開始します。");

                #region Basicの状態を更新

                // The job is set to "doing" before its files are read, so a job with no pending
                // files still passes through "doing" and gets a start time before being completed.
                WriteLog("OCRジョブ基本テーブルの状態フラグを実行中に更新します。");

                // OCRジョブBasicテーブルを【実行中】に更新する
                UpdateStatusBasic(jobId, SolutionCommon.Status_5_Doing);

                #endregion Basicの状態を更新

                #region Detailデータ取得

                // Only file rows still in the "none" status are returned, so files already
                // completed or failed in an earlier run are skipped.
                WriteLog("OCRジョブ詳細テーブルの情報を取得します。");

                // OCRジョブDatailテーブルに情報を取得しに行く
                DataSet dsDetailSource = GetDetailData(jobId, reportId);

                #region チェック

                // データが存在しない場合はIDの更新で次へ
                if (dsDetailSource.Tables[TBL_DETAIL].Rows.Count == 0)
                {
                    // An empty file set is not an error: the job goes straight to "complete" and
                    // the loop moves to the next job.
                    WriteLog("OCRジョブ詳細テーブルに変換が必要な画像の登録がないのでOCRジョブ基本テーブルの状態を完了状態に更新します。");

                    UpdateStatusBasic(jobId, SolutionCommon.Status_9_Complete);
                    // 次のジョブへ
                    continue;
                }

                #endregion チェック

                #endregion Detailデータ取得

                WriteLog("変換が必要な画像が" + dsDetailSource.Tables[TBL_DETAIL].Rows.Count.ToString() + "件あるので処理を実行します。");

                // Each file row is checked, prepared and cut in turn; every layout item of the
                // report is applied to every file.
                foreach (DataRow drDetail in dsDetailSource.Tables[TBL_DETAIL].Rows)
                {

                    int fileId = (int)drDetail["intFileId"];
                    string filePath = (string)drDetail["txtFilePath"];

                    WriteLog("intJobId：" + jobId.ToString() + " intReportId:" + reportId.ToString() + " intFileId;" + fileId.ToString() + "の処理を開始します。");
                    WriteLog("　ファイルパス：" + filePath);

                    #region チェック

                    // A missing source file marks that file row "error", sets the job error flag
                    // and leaves the file loop, so the remaining file rows of this job keep their
                    // "none" status and no cutting happens for them.
                    if (!File.Exists(filePath))
                    {
                        WriteLog("ファイルが存在しません。");
                        errorFlg = true;
                        // エラーのため、動作中のファイルをエラーに更新する
                        UpdateStatusDetail(jobId, fileId, SolutionCommon.Status_8_Error);
                        // Leaving the loop here still runs the job-level status update below,
                        // which then writes "error" for the job.
                        break;
                    }
                    #endregion チェック

                    // 変動ファイルのはずなので、ID決定後の状態を更新する
                    WriteLog("OCRジョブ詳細テーブルの状態フラグを実行中に更新します。");
                    // Detailの状態を更新
                    UpdateStatusDetail(jobId, fileId, SolutionCommon.Status_5_Doing);



                    #region 作業フォルダの作成

                    // Work files go under the current working directory, not the executable
                    // folder; for job 3 and file 7 the path becomes <current>\<TempFolder>\3\7.
                    string tempPath = Path.Combine(Directory.GetCurrentDirectory(), SolutionCommon.TempFolder);

                    if (!Directory.Exists(tempPath))
                    {
                        // フォルダがなければ作成する
                        Directory.CreateDirectory(tempPath);
                    }

                    // 作業フォルダ作成（実行ID)
                    tempPath = Path.Combine(tempPath, jobId.ToString());

                    // Each level is created separately; Directory.CreateDirectory would also
                    // create parents, so these checks only make the nesting explicit.
                    if (!Directory.Exists(tempPath))
                    {
                        // フォルダがなければ作成する
                        Directory.CreateDirectory(tempPath);
                    }

                    // 作業フォルダ作成（ファイルID）
                    tempPath = Path.Combine(tempPath, fileId.ToString());

                    if (!Directory.Exists(tempPath))
                    {
                        // フォルダがなければ作成する
                        Directory.CreateDirectory(tempPath);
                    }
                    #endregion 作業フォルダの作成

                    #region 全体のグレースケール、罫線除去

                    // For a source "scan.jpg" the prepared image is saved as conv_scan.png in the
                    // file's work folder; later cuts are read from this file, not from the
                    // original.
                    string strWorkingPath = Path.Combine(tempPath, "conv_" + Path.GetFileNameWithoutExtension(filePath) + ".png");

                    WriteLog("グレースケールに変換し、罫線を除去します。");
                    WriteLog("　変換後：" + strWorkingPath);

                    // Must finish before the item loop, because CutImage reads strWorkingPath.
                    ConvertImageGrayScaleAndRemoveLines(filePath, strWorkingPath, tempPath);

                    #endregion 全体のグレースケール、罫線除去

                    #region 変換対象項目の分割

                    WriteLog("帳票定義に従って画像の分割処理を開始します。");

                    // Layout rows belong to the report, not the file, so the same rectangles are
                    // cut from every file of this job.
                    foreach (DataRow drRptDetail in dsDetailSource.Tables[TBL_RPTDETAIL].Rows)
                    {

                        int itemId = (int)drRptDetail["intItemId"];

                        WriteLog("intJobId：" + jobId.ToString() + " intReportId:" + reportId.ToString() + " intFileId;" + fileId.ToString() +　" intItemId" + itemId.ToString() + "の処理を開始します。");

                        // 保存ファイル名（作業ファイル名）
                        string splitFileName = Path.Combine(tempPath, itemId.ToString() + ".png");

                        // Coordinates are in pixels of the prepared image and must lie inside it,
                        // or the region clone in CutImage fails.
                        int intX = (int)drRptDetail["intX"];
                        int intY = (int)drRptDetail["intY"];
                        int intWidth = (int)drRptDetail["intWidth"];
                        int intHeight = (int)drRptDetail["intHeight"];
                        string strItemName = (string)drRptDetail["txtItemName"];
                        string readType = (string)drRptDetail["txtReadType"];
                        string readWhite = (string)drRptDetail["txtReadWhiteList"];
                        string readBlack = (string)drRptDetail["txtReadBlackList"];
                        int intReturnEnable = (int)drRptDetail["intReturnEnable"];

                        WriteLog("画像を分割します。");
                        WriteLog("　変換後：" + splitFileName);

                        // Item 12 of job 3, file 7 becomes ...\3\7\12.png; re-running the same ids
                        // overwrites that file.
                        CutImage(strWorkingPath, splitFileName, intX, intY, intWidth, intHeight);

                        #region OCR実行指示テーブル

                        WriteLog("OCR実行指示テーブルにデータを登録します。");

                        // The action row is written before the OCR process is started with the
                        // same three ids, so the row already exists when the process begins.
                        InsertOCRAction(jobId, fileId,　itemId, splitFileName, strItemName, readType, readWhite, readBlack, intReturnEnable);

                        #endregion OCR実行指示テーブル

                        // OCRを実行する
                        DoOcr(jobId, fileId, itemId);

                        
                        // Checked after each start: with the default cap of 10, the tenth started
                        // process triggers a wait until at least one process has exited, so no
                        // more than the cap run when the next item starts.
                        if (lstProcess.Count >= MaxExecuteOcrExeCount)
                        {
                            // 現在のプロセスの動作が規定値を超えていたら、それぞれのプロセス終了を監視して終了しているものを排除するまで待機
                            // すべてを監視したいので、終了数を確認する。
                            WriteLog("起動されているプロセスが規定値を超えたため動作を待機します。");
                            // Blocks this thread by polling the process list; it returns once one
                            // or more processes have exited and been removed.
                            WaitForProcess();
                            WriteLog("起動されているプロセスが規定値以下になったため動作を開始します。");
                        }
                        

                    }
                    #endregion 変換対象項目の分割

                    // ファイル明細の処理完了を更新する
                    UpdateStatusDetail(jobId, fileId, SolutionCommon.Status_9_Complete);
                    



                }

                // errorFlg is set only by the missing-file branch, so any other failure surfaces
                // as an exception rather than an "error" status.
                if (errorFlg)
                {
                    WriteLog("変換中にエラーが発生しているため、OCRジョブ基本テーブルの状態フラグをエラーに更新します。");
                    // エラーで終了した場合は、基本のステータスを【エラー】
                    UpdateStatusBasic(jobId, SolutionCommon.Status_8_Error);
                }
                else
                {
                    WriteLog("OCRジョブ基本テーブルの状態フラグを完了に更新します。");
                    // 基本のテータスを "完了"
                    UpdateStatusBasic(jobId, SolutionCommon.Status_9_Complete);
                }

            }

            #endregion ジョブ単位での処理

            // 所有権を解放
            _mutex.ReleaseMutex();
            // Releasing and closing happen only at the normal end of Main; the mutex was acquired
            // in CanExecute and kept for the whole run.
            _mutex.Close();

        }

        #endregion メイン

        #region OCR実行関数
        /// <summary>
        /// Starts the OCR executable without waiting for it; the process is tracked in lstProcess
        /// so WaitForProcess can count and dispose it later.
        /// </summary>
        private static void DoOcr(int jobId, int fileId, int itemId)
        {

            System.Diagnostics.Process p = new System.Diagnostics.Process();
            // Added before Start so the list counts every process object created, which the cap
            // check in Main relies on.
            lstProcess.Add(p);
            p.StartInfo.FileName = SolutionCommon.OCRPath ;
            
            // Arguments are the three ids separated by spaces, for example "3 7 12" for job 3,
            // file 7, item 12.
            p.StartInfo.Arguments = jobId + " " + fileId + " " + itemId;

            // OCRPath comes from Config.xml; Start throws if the file cannot be launched.
            p.Start();

        }
        #endregion OCR実行関数
        #region 関数

        #region オプションセット
        /// <summary>
        /// OCR動作オプションのセット
        /// </summary>
        private static void SetOptionValues(DataTable dtOption)
        {
            // Called once per job with the same option table, so the cap ends up the same for
            // every job; rows with other ids are ignored.
            foreach(DataRow dr in dtOption.Rows)
            {
                // txtValue is stored as text and parsed with Int32.Parse, so a non-numeric value
                // throws and stops the run.
                if((int)dr["intId"] == SolutionCommon.OptionId_MaxExecuteOcr)
                {
                    // 最大起動exe数
                    MaxExecuteOcrExeCount = Int32.Parse((string)dr["txtValue"]);
                }

            }
        }
        #endregion オプションセット

        /// <summary>
        /// 規定値を超えていた場合、動作終了を確認する
        /// 1個でも動作が終了している場合は、動作終了を終了する
        /// </summary>
        private static void WaitForProcess()
        {
            // Counts processes removed in this call; the loop repeats until at least one has been
            // removed.
            int iExit = 0;

            if (lstProcess.Count == 0)
            {
                return;
            }

            // The loop polls HasExited with no pause between passes, so it keeps a CPU busy while
            // every tracked process is still running.
            do
            {

                if (lstProcess.Count == 0)
                {
                    return;
                }

                // 大きい数から数える
                for (int i = (lstProcess.Count - 1);  0 <= i ;i--)
                {
                    // Scanning from the end keeps indexes valid while RemoveAt shifts later items
                    // down; all exited processes found in one pass are removed, not only the
                    // first.
                    if (lstProcess[i].HasExited)
                    {
                        // 終了しているので、リストから取り除く
                        lstProcess[i].Dispose();
                        lstProcess.RemoveAt(i);
                        // One exit is enough to end the outer loop after this pass completes.
                        iExit++;
                        continue;
                    }
                }

            } while (iExit == 0);

            // On return lstProcess holds only processes that were still running at their last
            // check.
            return;
        }

        #region 動作ログ出力

        /// <summary>
        /// 動作ログ出力
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="memberName"></param>
        private static void WriteLog(string msg, [CallerMemberName] string memberName = "")
        {
            // 動作ログ
            Console.WriteLine("【OCRManager.exe】" + memberName + " " + msg );
        }

        #endregion 動作ログ出力

        #region データベース関連


        /// <summary>
        /// OCRジョブBasicテーブルとOCRオプションテーブルの情報を取得
        /// </summary>
        /// <returns></returns>
        private static DataSet GetBasicData()
        {

            // データベース接続情報、Solutionの共通情報から取得して接続を作る
            DataBaseAccess dba = new DataBaseAccess(SolutionCommon.DbFilePath);

            // 変数定義
            List<DataBaseAccess.ExecutionSQL> executionSqlList = new List<DataBaseAccess.ExecutionSQL>();

            // SQL作成
            DataBaseAccess.ExecutionSQL esql = new DataBaseAccess.ExecutionSQL();
            // Selects only jobs still in the "none" status; rows set to "doing", "complete" or
            // "error" are not picked up again.
            esql.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
            // The result tables are named by TableName, which is how Main later reads
            // Tables[TBL_BASIC] and Tables[TBL_OPTION].
            esql.ExecuteSQL = "SELECT * FROM T_OCRJobBasic WHERE txtStatus = @txtStatus ";
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtStatus", SolutionCommon.Status_0_None));
            esql.TableName = TBL_BASIC;
            executionSqlList.Add(esql);

            // The option table is read unfiltered in the same call so SetOptionValues can scan all
            // rows.
            DataBaseAccess.ExecutionSQL esqlOption = new DataBaseAccess.ExecutionSQL();
            esqlOption.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
            esqlOption.ExecuteSQL = "SELECT * FROM M_OCROption ";
            esqlOption.TableName = TBL_OPTION;
            executionSqlList.Add(esqlOption);

            // データ取得
            return dba.GetDatas(executionSqlList);

        }
        
        /// <summary>
        /// OCRジョブDetailテーブルと帳票詳細テーブルの情報を取得
        /// </summary>
        /// <param name="jobId">ジョブID</param>
        /// <param name="reportId">レポートID</param>
        /// <returns></returns>
        private static DataSet GetDetailData(int jobId, int reportId)
        {
            // データベース接続情報、Solutionの共通情報から取得して接続を作る
            DataBaseAccess dba = new DataBaseAccess(SolutionCommon.DbFilePath);

            // 変数定義
            List<DataBaseAccess.ExecutionSQL> esqlList = new List<DataBaseAccess.ExecutionSQL>();

            // SQL作成
            DataBaseAccess.ExecutionSQL esqlDetail = new DataBaseAccess.ExecutionSQL();
            // Both queries go through one GetDatas call, returning the pending file rows and the
            // report layout rows in one DataSet.
            esqlDetail.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
            esqlDetail.ExecuteSQL = "SELECT * FROM T_OCRJobDetail WHERE txtStatus = @txtStatus AND intJobId = @intJobId";
            esqlDetail.Parameters.Add(new DataBaseAccess.SQLPara("@txtStatus", SolutionCommon.Status_0_None));
            esqlDetail.Parameters.Add(new DataBaseAccess.SQLPara("@intJobId", jobId));
            esqlDetail.TableName = TBL_DETAIL;
            esqlList.Add(esqlDetail);

            // Layout rows are filtered only by report id, so every item of that report is cut from
            // each file.
            DataBaseAccess.ExecutionSQL esqlRptDetail = new DataBaseAccess.ExecutionSQL();
            esqlRptDetail.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
            esqlRptDetail.ExecuteSQL = "SELECT * FROM T_ReportLayoutDetail WHERE intReportId = @reportId ";
            esqlRptDetail.Parameters.Add(new DataBaseAccess.SQLPara("@reportId", reportId));
            esqlRptDetail.TableName = TBL_RPTDETAIL;
            esqlList.Add(esqlRptDetail);

            
            // データ取得
            return dba.GetDatas(esqlList);

        }

        /// <summary>
        /// OCRジョブ基本テーブルを指定の状態に更新する
        /// 状態が5（実行中）の時は処理開始時間、状態が9(完了）の時は、完了時間も更新する
        /// </summary>
        /// <param name="jobId">ジョブID</param>
        /// <param name="strStatus">状態</param>
        private static void UpdateStatusBasic(int jobId, String strStatus)
        {
            // データベース接続情報、Solutionの共通情報から取得して接続を作る
            DataBaseAccess dba = new DataBaseAccess(SolutionCommon.DbFilePath);

            // SQL作成
            string strSql = "";
            // The SET clause grows with the status: "doing" also writes the start time, "complete"
            // the end time, and any other status, such as "error", changes only txtStatus.
            DataBaseAccess.ExecutionSQL esql = new DataBaseAccess.ExecutionSQL();
            esql.Type = DataBaseAccess.ExecutionSQL.SqlType.UPDATE;
            strSql += " UPDATE T_OCRJobBasic ";
            strSql += " SET txtStatus = @txtStatus  ";
            // Statuses are compared as strings against SolutionCommon values, so the caller must
            // pass those exact constants for the time columns to be set.
            if (strStatus == SolutionCommon.Status_5_Doing)
            {
                // 指定値を処理開始時間に更新する
                strSql += " ,txtStartDateTime = @txtDateTime  ";
            }
            else if (strStatus == SolutionCommon.Status_9_Complete)
            {
                // 指定値を処理完了時間に更新する
                strSql += " ,txtEndDateTime = @txtDateTime ";
            }
            strSql += " WHERE intJobId = @intJobId ";

            esql.ExecuteSQL = strSql;
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtStatus", strStatus));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@intJobId", jobId));
            // @txtDateTime is always added even when the SQL has no placeholder for it, as for the
            // "error" status.
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtDateTime", System.DateTime.Now));
            esql.TableName = TBL_BASIC;

            dba.ExecuteSQL_InsUpdDel(esql);
        }

        /// <summary>
        /// OCRジョブ詳細テーブルを指定の状態に更新する
        /// 状態が5（実行中）の時は処理開始時間、状態が9(完了）の時は、完了時間も更新する
        /// </summary>
        /// <param name="jobId">ジョブID</param>
        /// <param name="fileId">ファイルID</param>
        /// <param name="strStatus">状態</param>
        private static void UpdateStatusDetail(int jobId, int fileId, String strStatus)
        {

            // データベース接続情報、Solutionの共通情報から取得して接続を作る
            DataBaseAccess dba = new DataBaseAccess(SolutionCommon.DbFilePath);

            // SQL作成
            string strSql = "";
            // Same status and time rules as UpdateStatusBasic, applied to one file row.
            DataBaseAccess.ExecutionSQL esql = new DataBaseAccess.ExecutionSQL();
            esql.Type = DataBaseAccess.ExecutionSQL.SqlType.UPDATE;
            strSql += " UPDATE T_OCRJobDetail ";
            strSql += " SET txtStatus = @txtStatus  ";
            if (strStatus == SolutionCommon.Status_5_Doing)
            {
                // 指定値を処理開始時間に更新する
                strSql += " ,txtStartDateTime = @txtDateTime  ";
            }
            else if (strStatus == SolutionCommon.Status_9_Complete)
            {
                // 指定値を処理完了時間に更新する
                strSql += " ,txtEndDateTime = @txtDateTime ";
            }
            // Both ids are needed because file ids are matched within a job.
            strSql += " WHERE intJobId = @intJobId ";
            strSql += " AND   intFileId = @intFileId ";

            esql.ExecuteSQL = strSql;
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtStatus", strStatus));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@intJobId", jobId));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@intFileId", fileId));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtDateTime", System.DateTime.Now));
            esql.TableName = TBL_DETAIL;

            dba.ExecuteSQL_InsUpdDel(esql);

        }

        /// <summary>
        /// OCR実行テーブルに情報を登録する
        /// </summary>
        /// <param name="jobId">ジョブID</param>
        /// <param name="itemId">OCR対象項目ID</param>
        /// <param name="filePath">変換ファイルパス</param>
        /// <param name="itemName">項目名</param>
        private static void InsertOCRAction(int jobId, int fileId, int ItemId, string filePath, string itemName, string readType, string whiteList, string blackList, int returnEnable)
        {

            // Inserts one pending OCR request per cut item; result fields start empty and the
            // status starts as "none".
            DataBaseAccess dba = new DataBaseAccess(SolutionCommon.DbFilePath);

            DataBaseAccess.ExecutionSQL esql = new DataBaseAccess.ExecutionSQL();
            esql.Type = DataBaseAccess.ExecutionSQL.SqlType.INSERT;
            string strSql = "";
            strSql += " INSERT  ";
            strSql += " INTO T_OCRAction(  ";
            strSql += "   intJobId         ";
            strSql += "   , intFileId      ";
            strSql += "   , intItemId      ";
            strSql += "   , txtItemName    ";
            strSql += "   , txtFilePath    ";
            strSql += "   , txtResult ";
            strSql += "   , txtFirstResult ";
            strSql += "   , txtReadType ";
            strSql += "   , txtReadWhiteList ";
            strSql += "   , txtReadBlackList ";
            strSql += "   , intReturnEnable ";
            strSql += "   , txtStatus ";
            strSql += "   , txtStartDateTime ";
            strSql += "   , txtEndDateTime ";
            strSql += "   , txtInsertDateTime ";
            strSql += " )  ";
            strSql += " VALUES (  ";
            strSql += "   @intJobId ";
            strSql += "   , @intFileId ";
            strSql += "   , @intItemId ";
            strSql += "   , @txtItemName ";
            strSql += "   , @txtFilePath ";
            strSql += "   , @txtResult ";
            strSql += "   , @txtFirstResult ";
            strSql += "   , @txtReadType ";
            strSql += "   , @txtReadWhiteList ";
            strSql += "   , @txtReadBlackList ";
            strSql += "   , @intReturnEnable ";
            strSql += "   , @txtStatus ";
            strSql += "   , @txtStartDateTime ";
            strSql += "   , @txtEndDateTime ";
            strSql += "   , @txtInsertDateTime ";
            strSql += " ) ";

            esql.ExecuteSQL = strSql;
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@intJobId",jobId));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@intFileId", fileId));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@intItemId", ItemId));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtItemName", itemName));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtFilePath", filePath));
            // Both result columns start as empty strings rather than null.
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtResult", ""));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtFirstResult", ""));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtReadType", readType));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtReadWhiteList", whiteList));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtReadBlackList", blackList));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@intReturnEnable", returnEnable));
            // The new action row starts in the "none" status, with empty start and end times.
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtStatus", SolutionCommon.Status_0_None));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtStartDateTime", ""));
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtEndDateTime", ""));
            // Unlike the status updates, the insert time is stored as formatted text, for example
            // "2024/01/05 09:30:00" style with a 24-hour clock.
            esql.Parameters.Add(new DataBaseAccess.SQLPara("@txtInsertDateTime", System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")));

            dba.ExecuteSQL_InsUpdDel(esql);

        }

        #endregion データベース関連

        #region OpenCV

        /// <summary>
        /// 画像の分割
        /// </summary>
        /// <param name="strTargetFilePath">分割元ファイル名</param>
        /// <param name="strSaveFileName">変換後ファイル名</param>
        /// <param name="intX">切り取り始点(X)</param>
        /// <param name="intY">切り取り始点(Y)</param>
        /// <param name="intWidth">切り取り幅</param>
        /// <param name="intHeight">切り取り高さ</param>
        private static void CutImage(string strTargetFilePath, string strSaveFileName, int intX, int intY, int intWidth, int intHeight)
        {

            // 変換対象のファイル名を取得して読み込む
            using (var src = new Mat(strTargetFilePath, ImreadModes.Color))
            {

                // 読み込んだ画像をクローンする
                Mat dstImage = src.Clone(new Rect(intX, intY, intWidth, intHeight));
                // 変換結果を保存する
                Cv2.ImWrite(strSaveFileName, dstImage);
                // Disposed explicitly because only src is in a using block; the clone is a
                // separate native buffer.
                dstImage.Dispose();

            }

        }
        
        /// <summary>
        /// 画像に対して、グレースケール文字強調、線の除去を行う
        /// </summary>
        /// <param name="strTargetFile">対象ファイル名</param>
        /// <param name="strSaveFileName">保存名</param>
        /// <param name="strFolder">作業用フォルダ</param>
        private static void ConvertImageGrayScaleAndRemoveLines(string strTargetFile, string strSaveFileName, string strFolder)
        {

            // Fixed false, so the step2 to step5 debug images are never written; only
            // step1_grayScale.png and the final file are saved.
            const bool bContinuty = false;

            // 変換対象のファイル名を取得して読み込む
            using (var src = new Mat(strTargetFile, ImreadModes.Color))
            {

                //-----------
                // グレースケール
                //-----------
                Mat dstGreyScale = new Mat();
                // src is loaded as three-channel colour, so the result is one-channel 8-bit
                // grayscale.
                Cv2.CvtColor(src, dstGreyScale, ColorConversionCodes.BGRA2GRAY);

                // Written unconditionally, so every file's work folder keeps this intermediate
                // image.
                Cv2.ImWrite(Path.Combine(strFolder, "step1_grayScale.png"), dstGreyScale);

                //--------------------
                // コントラストを強くする
                //--------------------

                // 強調前のバックアップを作成
                Mat tempContrustDown = dstGreyScale.Clone();

                // The copy taken just before holds the unenhanced grayscale; dstGreyScale is then
                // changed in place through the sigmoid lookup table.
                changeContrust(dstGreyScale, dstGreyScale, 50);

                // 連続動作の場合のみ残す
                if (bContinuty)
                {
                    Cv2.ImWrite(Path.Combine(strFolder, "step2_contrustUp.png"), dstGreyScale);
                }

                //-----------------
                // 二値化（黒、白に分ける）
                //-----------------
                Cv2.Threshold(dstGreyScale, dstGreyScale , 30, 255, ThresholdTypes.Binary);

                // 連続動作の場合のみ残す
                if (bContinuty)
                {
                    Cv2.ImWrite(Path.Combine(strFolder, "step3_binary.png"), dstGreyScale);
                }

                //-----------
                // cannyエッジ検出
                //-----------
                Cv2.Canny(dstGreyScale, dstGreyScale, 50, 200);   // 輪郭を抽出

                // 連続動作の場合のみ残す
                if (bContinuty)
                {
                    Cv2.ImWrite(Path.Combine(strFolder, "step4_canny.png"), dstGreyScale);
                }

                //-----------
                // 直線を除去
                //---
                double rho = 8.0;
                double theta = 10 * Math.PI / 180;
                double threshold = 80.0;
                double minLineLength = 5;

                // Two copies are made: the pre-contrast grayscale is what gets saved as the
                // result, while the colour copy only receives drawn line segments.
                Mat tmpHoughLinesPTarget2 = tempContrustDown.Clone();
                Mat tmpHoughLinesPTarget = src.Clone();

                // The library's order is (rho, theta, threshold, minLineLength, maxLineGap): the
                // vote threshold is 0, threshold is the shortest line and minLineLength the gap.
                LineSegmentPoint[] dstSegs = Cv2.HoughLinesP(dstGreyScale, rho, theta, 0, threshold, minLineLength);

                // Each detected segment is drawn in red (BGR 0,0,255), 2 pixels wide, on the
                // colour copy; that copy is written only in the debug branch.
                foreach (LineSegmentPoint seg in dstSegs)
                {
                    Cv2.Line(tmpHoughLinesPTarget, seg.P1, seg.P2, new Scalar(0, 0, 255), 2, LineTypes.AntiAlias, 0);
                }

                // 連続動作の場合のみ残す
                if (bContinuty)
                {
                    Cv2.ImWrite(Path.Combine(strFolder, "step5_houghlines.png"), tmpHoughLinesPTarget);
                }

                // 求められた変換結果を保存する
                Cv2.ImWrite(strSaveFileName, tmpHoughLinesPTarget2);

                dstGreyScale.Dispose();
                tempContrustDown.Dispose();
                tmpHoughLinesPTarget2.Dispose();
                tmpHoughLinesPTarget.Dispose();


            }

        }

        /// <summary>
        /// 文字を強調する
        /// </summary>
        /// <param name="src">強調前画像</param>
        /// <param name="dst">強調後画像</param>
        /// <param name="contrust">強調数</param>
        private static void changeContrust(Mat src, Mat dst, float contrust)
        {
            // One entry per 8-bit gray level, mapping input level i to output lut[i].
            byte[] lut = new byte[256];

            for (int i = 0; i < lut.Length; i++)
            {
                // A sigmoid centred at 128: with contrust 50, 128 maps to 127, 116 to 22, 140 to
                // 232, and the ends reach 0 and 254 after truncation to byte. With the later
                // threshold of 30, original gray levels of 118 and above end up white and 117 and
                // below black.
                lut[i] = (byte)(255.0 / (1 + Math.Exp(-contrust * (i - 128) / 255f)));
            }

            // Cv2.LUT applies the table per pixel; src and dst may be the same Mat, as the caller
            // uses.
            Cv2.LUT(src, lut, dst);
        }

        #endregion OpenCV

        #region その他
        
        /// <summary>
        /// exe起動数制限
        /// </summary>
        /// <returns></returns>
        private static bool CanExecute()
        {
        
            // 名前付きで生成
            const string mutexName = "TesseractOCR_OcrManager";
            // The name is system-wide, so any other process creating a mutex with this name shares
            // it; false means it is created without being owned yet.
            _mutex = new Mutex(false, mutexName);
        
            // falseで初期化されるのでデフォはfalse。
            bool isSuccess = false;
        
            // Returns true only when this process now owns the mutex; ownership is kept in _mutex
            // until Main releases it.
            try
            {
                // 処理を実行してよいかを確認
                try
                {
                    // Mutexの所有権を要求
                    isSuccess = _mutex.WaitOne(0, false);
        
                }
                catch (AbandonedMutexException)
                {
                    // プロセスが終了したのに
                    // Mutexが解放されないまま残っていたらここ。
                    // なので呼び出しスレッドは所有権を取得。
                    isSuccess = true;
                }
        
        
                // 所有権を要求出来たか確認
                if (!isSuccess)
                {
                    // できなかったらもう起動されてるということなので終了
                    return false;
                }
        
                // exe起動できる
                return true;
        
            }
            finally
            {
                // 所有権を要求できなかったなら閉じる（要求できたなら処理の終了時に解放する）
                if (!isSuccess)
                {
                    // Closed only on failure; on success the handle must stay open, since closing
                    // it here would let a second instance start.
                    _mutex.Close();
                }
            }

        }



        #endregion その他
        #endregion 関数

    }
}
