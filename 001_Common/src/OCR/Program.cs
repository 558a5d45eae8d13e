/*
 * Takes job, file and item ids from the command line and copies the database and OCR paths from
 * Config.xml into SolutionCommon. It loads the matching T_OCRAction row into an OcrConfig. DoOCR
 * marks that row as running, then reads the image as a barcode with ZXing or as text with
 * Tesseract. Finally UpdateOCRAction writes the result, confidence, status and times back to the
 * same row. The paths must be set before GetOCRAction, because every database call builds
 * DataBaseAccess from SolutionCommon.DbFilePath.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.CompilerServices;
using Common;
using Tesseract;
using ZXing;
using ZXing.Common;

namespace OCR
{
    /// <summary>
    /// Worker that processes one T_OCRAction row, picked by the three ids taken from the command
    /// line. It marks the row running, reads text or a barcode, then writes the result and status 9
    /// (8 on an error) back to the same row.
    /// </summary>
    class Program
    {
        // 変換対象
        static string jobId;
        static string fileId;
        static string itemId;
        /// <summary>
        /// The same string names the result table in GetOCRAction and is used to look it up in
        /// Main, so the two uses must stay identical.
        /// </summary>
        const string TBL_ACTION = "Action";

        /// <summary>
        /// メインプログラム（引数：jobId fileId itemId）
        /// </summary>
        /// <param name="args"></param>
        static void Main(string[] args)
        {
            // With no arguments the three ids stay null. The query then matches no row, and the
            // first Rows[0] read in Main throws.
            if (args.Length != 0)
            {
                jobId = args[0];
                fileId = args[1];
                itemId = args[2];

            }

            WriteLog("jobId:" + jobId + " fileId:" + fileId + " itemId:" + itemId + "の処理を開始します。");

            // XmlよりDB設定取得
            System.Data.DataSet XmlData = new System.Data.DataSet();
            XmlData.ReadXml("Config.xml");
            // Reads the first row of the first table Config.xml produces. A missing column name
            // throws here, before any database access.
            SolutionCommon.DbFilePath = (string)XmlData.Tables[0].Rows[0]["DataBaseFilePath"];
            SolutionCommon.OCRManagerPath = (string)XmlData.Tables[0].Rows[0]["OCRManagerPath"];
            SolutionCommon.OCRPath= (string)XmlData.Tables[0].Rows[0]["OCRPath"];

            // パラメータ設定
            OcrConfig config = new OcrConfig();
            // OCR実行指示テーブルから設定パラメータ読込
            DataSet dsAction = GetOCRAction();
            // Only the first matching row is used. Text columns come back from GetDatas with NULL
            // turned into "", which the empty-string checks in DoOCR rely on. intReturnEnable can
            // be unboxed as int because GetDatas narrows Int64 columns to Int32.
            config.strFilePath = (string)dsAction.Tables[TBL_ACTION].Rows[0]["txtFilePath"];
            config.strType = (string)dsAction.Tables[TBL_ACTION].Rows[0]["txtReadType"];
            config.strWhiteList = (string)dsAction.Tables[TBL_ACTION].Rows[0]["txtReadWhiteList"];
            config.strBlackList = (string)dsAction.Tables[TBL_ACTION].Rows[0]["txtReadBlackList"];
            config.intReturnEnable = (int)dsAction.Tables[TBL_ACTION].Rows[0]["intReturnEnable"];

            // OCR変換開始
            DoOCR(config);
        }

        // OCR実行指示テーブル情報を取得
        static DataSet GetOCRAction()
        {
            // DBアクセスクラスインスタンス化
            DataBaseAccess dataBaseAccess = new DataBaseAccess(SolutionCommon.DbFilePath);

            // SQL文生成
            DataBaseAccess.ExecutionSQL BeanSql = new DataBaseAccess.ExecutionSQL();
            BeanSql.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
            BeanSql.ExecuteSQL = "SELECT * FROM T_OCRAction WHERE intJobId = @intJobId  AND intFileId = @intFileId AND intItemId = @intItemId ";
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@intJobId"), jobId));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@intFileId"), fileId));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@intItemId"), itemId));
            BeanSql.TableName = TBL_ACTION;
            return dataBaseAccess.GetDatas(BeanSql);
        }

        /// <summary>
        /// OCR実行処理
        /// </summary>
        /// <param name="config"></param>
        static void DoOCR(OcrConfig config)
        {
            // 変換結果
            OcrResult result = new OcrResult();

            WriteLog("OCR実行指示テーブルの状態フラグを実行中に更新します。");
            // This update runs outside the try block. If it fails, the exception ends the program
            // without the row being set to status 8.
            UpdateStatusAction(SolutionCommon.Status_5_Doing); // 5:実行中            

            string fileOcr = config.strFilePath;

            WriteLog("変換対象のファイル：" + fileOcr);

            // 実行
            try
            {
                // Only read type "09" takes the barcode path, and its confidence is always the
                // fixed string "1". Every other value, the 01–04 codes included, goes to Tesseract
                // with the "jpn" language data. For those, only the allow and block lists vary.
                if (config.strType == SolutionCommon.ReadType_09_Barcode)
                {
                    result.strResult = ReadBarcode(fileOcr);
                    result.strConfidence = "1";
                }
                else
                {
                    // The tessdata folder is located beside the OCR executable. For example, an
                    // OCRPath of "C:\ocr\OCR.exe" gives "C:\ocr\tessdata".
                    string tessPath = System.IO.Path.GetDirectoryName(SolutionCommon.OCRPath);
                    tessPath = System.IO.Path.Combine(tessPath, "tessdata");
                    using (TesseractEngine engine = new TesseractEngine(tessPath, "jpn"))
                    {
                        using (var img = Pix.LoadFromFile(fileOcr))
                        {
                            // 特定文字列白色リスト
                            if (config.strWhiteList != "")
                            {
                                engine.SetVariable("tessedit_char_whitelist", config.strWhiteList);
                            }

                            // 特定文字列黒色リスト
                            if (config.strBlackList != "")
                            {
                                engine.SetVariable("tessedit_char_blacklist", config.strBlackList);
                            }

                            //エンジン設定
                            using (var page = engine.Process(img))
                            {
                                // All half-width spaces are removed, including those between
                                // words, and trailing CR/LF characters are trimmed. For example,
                                // "A B\n12\n\n" becomes "AB\n12", and with intReturnEnable 0 it
                                // becomes "AB12".
                                string tmpText = page.GetText().Replace(" ", "").TrimEnd('\r', '\n');

                                // When this is 0, every line break is removed, the bare \n that
                                // Tesseract emits included.
                                if (config.intReturnEnable == 0)
                                {
                                    tmpText = tmpText.Replace("\r", "").Replace("\n", "");
                                }

                                WriteLog(String.Format("Mean confidence: {0}", page.GetMeanConfidence()));
                                WriteLog(String.Format("Text (GetText): \r\n{0}", tmpText));

                                result.strResult = tmpText;
                                result.strConfidence = page.GetMeanConfidence().ToString();

                            }
                        }
                    }
                }              
            }
            catch (Exception e)
            {
                // The error is logged, and UpdateOCRAction stores the row with status 8 (error), a
                // null result and a null confidence.
                result.strStatus = SolutionCommon.Status_8_Error;
                Trace.TraceError(e.ToString());
                WriteLog("Unexpected Error: " + e.Message);
                WriteLog("Details: ");
                WriteLog(e.ToString());
            }

            // dtStart was captured when OcrResult was constructed, at the top of DoOCR, so the
            // span includes the status update and engine setup.
            result.dtEnd = DateTime.Now;

            WriteLog("Start： " + result.dtStart.ToString("yyyy/MM/dd HH:mm:ss"));
            WriteLog("End： " + result.dtEnd.ToString("yyyy/MM/dd HH:mm:ss"));

            // The write carries dtStart as txtStartDateTime, which replaces the start time set by
            // the earlier status-5 update.
            UpdateOCRAction(result);
        }       

        /// <summary>
        /// OCR実行指示テーブル（実行状態更新）
        /// </summary>
        /// <param name="strStatus"></param>
        static void UpdateStatusAction(string strStatus)
        {
            // DBアクセスクラスインスタンス化
            DataBaseAccess dataBaseAccess = new DataBaseAccess(SolutionCommon.DbFilePath);

            // SQL文生成
            var SqlStatement = "";
            DataBaseAccess.ExecutionSQL BeanSql = new DataBaseAccess.ExecutionSQL();
            BeanSql.Type = DataBaseAccess.ExecutionSQL.SqlType.UPDATE;
            SqlStatement = SqlStatement + " UPDATE T_OCRAction ";
            SqlStatement = SqlStatement + " SET txtStatus = @txtStatus  ";
            // Status 5 also records a start time and status 9 an end time. Any other status
            // changes only txtStatus.
            if (strStatus == SolutionCommon.Status_5_Doing)
            {
                SqlStatement = SqlStatement + " ,txtStartDateTime = @txtDateTime  ";
            }
            else if (strStatus == SolutionCommon.Status_9_Complete)
            {
                SqlStatement = SqlStatement + " ,txtEndDateTime = @txtDateTime ";
            }
            SqlStatement = SqlStatement + " WHERE intJobId = @intJobId ";
            SqlStatement = SqlStatement + " AND   intFileId = @intFileId ";
            SqlStatement = SqlStatement + " AND   intItemId = @intItemId ";
            BeanSql.ExecuteSQL = SqlStatement;
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@txtStatus"), strStatus));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@intJobId"), jobId));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@intFileId"), fileId));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@intItemId"), itemId));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@txtDateTime"), DateTime.Now));
            dataBaseAccess.ExecuteSQL_InsUpdDel(BeanSql);
            
        }

        //状態フラグ値リスト
        //0：未　（新規登録時に登録）
        //5：実行中　（OCR実行指示テーブルより値取得時）
        //8：エラー　（実行中にエラー発生時）
        //9：完了　（実行成功時）

        /// <summary>
        /// OCR実行指示テーブル（結果更新）
        /// </summary>
        /// <param name="result"></param>
        static void UpdateOCRAction(OcrResult result)
        {
            // DBアクセスクラスインスタンス化
            DataBaseAccess dataBaseAccess = new DataBaseAccess(SolutionCommon.DbFilePath);

            // SQL文生成
            DataBaseAccess.ExecutionSQL BeanSql = new DataBaseAccess.ExecutionSQL();
            BeanSql.Type = DataBaseAccess.ExecutionSQL.SqlType.UPDATE;
            var SqlStatement = "";
            SqlStatement = SqlStatement + " UPDATE T_OCRAction ";
            SqlStatement = SqlStatement + "   SET  ";
            SqlStatement = SqlStatement + "     txtResult = @txtResult ";
            // txtFirstResult gets the same value as txtResult.
            SqlStatement = SqlStatement + "   , txtFirstResult = @txtResult ";
            SqlStatement = SqlStatement + "   , txtConfidence = @txtConfidence ";
            SqlStatement = SqlStatement + "   , txtStatus = @txtStatus ";
            SqlStatement = SqlStatement + "   , txtStartDateTime = @txtStartDateTime";
            SqlStatement = SqlStatement + "   , txtEndDateTime = @txtEndDateTime ";
            SqlStatement = SqlStatement + "   WHERE intJobId  = @intJobId ";
            SqlStatement = SqlStatement + "    AND  intFileId = @intFileId ";
            SqlStatement = SqlStatement + "    AND  intItemId = @intItemId ";
            BeanSql.ExecuteSQL = SqlStatement;
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@intJobId"), jobId));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@intFileId"), fileId));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@intItemId"), itemId));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@txtResult"), result.strResult));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@txtConfidence"), result.strConfidence));
            // 9 on success, 8 after the catch in DoOCR caught an error.
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@txtStatus"), result.strStatus));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@txtStartDateTime"), result.dtStart));
            BeanSql.Parameters.Add(new DataBaseAccess.SQLPara(("@txtEndDateTime"), result.dtEnd));
            dataBaseAccess.ExecuteSQL_InsUpdDel(BeanSql);
        }

        /// <summary>
        /// バーコード読込
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        static string ReadBarcode(string path)
        {
            //画像読み込み
            Bitmap bmp = new Bitmap(path);

            // TryHarder and TryInverted make ZXing spend more effort, including a try on the
            // inverted image.
            var reader = new BarcodeReader { 
                Options = new DecodingOptions
                {
                    TryInverted = true,
                    TryHarder = true
                }
            };

            //デコード
            ZXing.Result resultZX = reader.Decode(bmp);
            // The bitmap is released before the result is checked. The ZXing result already holds
            // the decoded text.
            bmp.Dispose();

            if (resultZX != null)
            {
                //結果表示
                WriteLog("バーコードの形式：" + resultZX.BarcodeFormat.ToString());
                WriteLog("内容：" + resultZX.Text);
                return resultZX.Text;
            }
            else
            {
                // No barcode found gives an empty result. The status stays 9, because no exception
                // was raised.
                return "";
            }
        }

        #region//コンソールログ
        /// <summary>
        /// CallerMemberName fills in the calling method's name. For example, a call from DoOCR
        /// prints "【OCR.exe】DoOCR " followed by the message.
        /// </summary>
        static void WriteLog(string msg, [CallerMemberName] string memberName = "")
        {          
            Console.WriteLine("　　" + "【OCR.exe】" + memberName + " " + msg);     
        }
        #endregion

        /// <summary>
        /// OCR設定パラメータ
        /// </summary>
        private class OcrConfig
        {
            public string strFilePath { get; set; }
            public string strType { get; set; }
            public string strWhiteList { get; set; }
            public string strBlackList { get; set; }
            public int intReturnEnable { get; set; }
        }

        /// <summary>
        /// OCR変換結果
        /// </summary>
        private class OcrResult
        {
            public OcrConfig Config { get; set; }
            public DateTime dtStart { get; set; }
            public DateTime dtEnd { get; set; }
            public string strResult { get; set; }
            public string strConfidence { get; set; }
            /// <summary>
            /// Starts as complete (9). Only the catch block in DoOCR changes it, to error (8).
            /// </summary>
            public string strStatus { get; set; } = SolutionCommon.Status_9_Complete;

            public OcrResult()
            {
                // 開始日時
                dtStart = DateTime.Now;
            }
        }
    }
}
