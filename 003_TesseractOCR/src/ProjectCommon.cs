/*
 * Shared static helpers used by the pages: a name/value item that raises change notifications, a
 * message box captioned with the host window's title, a launcher for the external program at the
 * configured path, and a CSV export. The export runs in DonloadFile. A save dialog comes first;
 * then _GetDownloadData fetches every action row of the job; the rows are grouped per file into
 * one CSV line each; and, when asked, _UpdateDownloadDateTime stamps the job. Every database call
 * here builds its own DataBaseAccess from SolutionCommon.DbFilePath, which is set at startup.
 */
#region using命令の宣言
using Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows;
using System.IO;
#endregion
namespace TesseractOCR
{
    /// <summary>
    /// ProjectCommon 概要説明
    /// </summary>
    public static class ProjectCommon
    {
     
        #region コンボボックス作成処理(汎用)

        /// <summary>
        /// ComboBoxItem格納用のクラス
        /// </summary>
        public class ComboboxItem : modelbase.ViewModelBase
        {
            ///<summary> 表示名保存用変数</summary>
            private string _name;
            ///<summary> 内部値保存用変数</summary>
            private string _value;

            ///<summary>表示名 プロパティ</summary>
            public string Name
            {
                get
                {
                    return _name;
                }
                // Notification is raised on every set, even when the new value equals the old one,
                // because nothing compares them first.
                set
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }

            }

            ///<summary>内部値 プロパティ</summary>
            public string Value
            {
                get
                {
                    return _value;
                }
                set
                {
                    _value = value;
                    NotifyPropertyChanged("Value");
                }
            }
        }



        #endregion

        /// <summary>
        /// 共通メッセージ表示
        /// </summary>
        /// <param name="baseWindow">メッセージを表示した定義元のフォーム</param>
        /// <param name="msg">表示メッセージ</param>
        /// <param name="messageBox">メッセージボックスのボタンの種類</param>
        /// <returns></returns>
        public static MessageBoxResult ShowMessage(controls.BaseWindow baseWindow, string msg, MessageBoxButton messageBox = MessageBoxButton.OK)
        {
            // The caption is read from the window passed in, so it must not be null. The returned
            // button only matters when a button set other than the default OK is requested.
            return MessageBox.Show(msg, baseWindow.Title, messageBox);
        }



        /// <summary>
        /// OCR管理システム起動
        /// </summary>
        public static void StartOcrManager()
        {
            // Starts the program whose path came from Config.xml, with no visible window, and does
            // not wait for it to finish.
            Process process = new Process();
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = Common.SolutionCommon.OCRManagerPath;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;
            process.StartInfo = startInfo;
            process.Start();
            // Dispose releases only this Process object; the started program keeps running.
            process.Dispose();

        }

        /// <summary>
        /// 訂正したデータをダウンロードする
        /// </summary>
        /// <param name="jobId">処理ID</param>
        /// <param name="isUpdDateTime">終了日時更新有無</param>        
        public static void DonloadFile(int jobId, bool isUpdDateTime)
        {
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
           
            // FilterIndex is 1-based, so the CSV filter is the one preselected.
            sfd.FilterIndex = 1;
            sfd.Filter = "CSVファイル(.csv)|*.csv|全てのファイル(*.*)|*.*";

            //nullの場合はキャンセル
            bool? blResult = sfd.ShowDialog();

            // ShowDialog gives false or null when the user does not confirm, so only an explicit
            // true goes on to write the file.
            if (blResult == true)
            {
                //指定したファイル名の保存
                using (Stream stream = sfd.OpenFile())
                {

                    // StreamWriter writes UTF-8 without a byte order mark by default. Disposing it
                    // also closes the stream from OpenFile.
                    using (StreamWriter sw = new StreamWriter(stream))
                    {
                        //指定した処理IDのデータをOCR読取結果から全て取得する
                        DataTable dtOcrResult = _GetDownloadData(jobId);
                        
                        StringBuilder sb = new StringBuilder();
                        // The header line is produced once, from the first file group only.
                        bool isFirstTime = true;

                        //レコード毎の処理
                        foreach (var g in dtOcrResult.AsEnumerable().GroupBy(rows => new { fileid = (int)rows["intFileId"] }).Select(grp => new { g = grp, key = grp.Key.fileid }))
                        {
                            // Rows arrive sorted by intFileId then intItemId, and GroupBy keeps
                            // keys in first-seen order. Each group is therefore one file with its
                            // items in item order. For example, rows for files 1,1,2,2 give two
                            // groups and two data lines.
                            var dataStr = "";

                            //１レコード目の場合はヘッダ行を追加
                            if (isFirstTime)
                            {
                                dataStr = "";
                                // Column names are the txtItemName values of the first file's
                                // items. Later files are written by position, so they line up only
                                // if each file has the same items in the same order.
                                foreach (DataRow detailRow in g.g)
                                {
                                    if (dataStr != "")
                                    {
                                        dataStr += ",";
                                    }
                                    // Values are wrapped in quotes, and embedded quotes are doubled.
                                    dataStr += "\"" + detailRow["txtItemName"].ToString().Replace("\"", "\"\"") + "\"";
                                }
                                
                                //ファイルパスの追加
                                dataStr += ",\"ファイルパス\"";

                                isFirstTime = false;
                                sb.AppendLine(dataStr);
                            }


                            //訂正結果データの追加
                            dataStr = "";
                            var fileName = "";
                            foreach (DataRow row in g.g)
                            {
                                if (dataStr != "")
                                {
                                    dataStr += ",";
                                }
                                // For example, a result of 12"3 is written as "12""3", so the
                                // comma-separated line still splits correctly.
                                dataStr += "\"" + row["txtResult"].ToString().Replace("\"", "\"\"") + "\"";

                                // The name is overwritten for each item, so the value from the
                                // group's last row goes into the final column.
                                fileName = (string)row["txtFileName"];

                            }
                            //ファイルパスの追加
                            dataStr += ",\"" + fileName.Replace("\"", "\"\"") + "\"";
                            sb.AppendLine(dataStr);
                        }


                        // With no rows for the job there are no groups, so the file receives just
                        // a line break; the date stamp below still runs when requested.
                        sw.WriteLine(sb.ToString());

                        //訂正済データダウンロードを押した場合のみ終了日時を更新
                        if (isUpdDateTime)
                        {
                            // This runs only after the CSV text has been written, so an exception
                            // while reading or writing skips the date update.
                            _UpdateDownloadDateTime(jobId);
                        }

                    }

                }
            }
        }

        /// <summary>
        /// DB情報取得
        /// </summary>
        /// <param name="jobId">処理ID</param>
        private static DataTable _GetDownloadData(int jobId)
        {
            #region SQL文
            
            DataBaseAccess clsAccess = new DataBaseAccess(Common.SolutionCommon.DbFilePath);
            var List = new List<DataBaseAccess.ExecutionSQL>();
            DataBaseAccess.ExecutionSQL ExecutionSQL = new DataBaseAccess.ExecutionSQL();

            ExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;
            var SQL = "";

            //SQL文(SELECT)
            SQL += " SELECT T_Action.*   ";
            // The LEFT JOIN keeps every action row even when no detail row matches; txtFileName is
            // then DBNull.
            SQL += "       ,T_JobDetail.txtFileName ";
            SQL += " FROM T_OCRAction AS T_Action";
            SQL += " LEFT JOIN T_OCRJobDetail AS T_JobDetail ";
            SQL += " ON  T_Action.intJobId = T_JobDetail.intJobId ";
            SQL += " AND T_Action.intFileId = T_JobDetail.intFileId ";
            SQL += " WHERE T_Action.intJobId = @intJobId ";
            // DonloadFile depends on this ordering for both grouping and column order.
            SQL += " ORDER BY T_Action.intFileId ";
            SQL += " 	     ,T_Action.intItemId ";

            ExecutionSQL.ExecuteSQL = SQL;
            ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intJobId", jobId));
            // The table name is the key used to pull the result back out of the returned DataSet.
            ExecutionSQL.TableName = "DtDown";
            List.Add(ExecutionSQL);


            #endregion

            DataSet ds = clsAccess.GetDatas(List);

            return ds.Tables["DtDown"];
        }

        /// <summary>
        /// 終了日時の更新
        /// </summary>
        /// <param name="jobid">処理ID</param>
        private static void _UpdateDownloadDateTime(int jobid)
        {
            #region SQL文

            DataBaseAccess clsAccess = new DataBaseAccess(Common.SolutionCommon.DbFilePath);
            DataBaseAccess.ExecutionSQL ExecutionSQL = new DataBaseAccess.ExecutionSQL();

            ExecutionSQL.Type = DataBaseAccess.ExecutionSQL.SqlType.UPDATE;
            ExecutionSQL.ExecuteSQL = " UPDATE T_OCRJobBasic SET txtDownloadDateTime = @txtDownloadDateTime WHERE intJobId = @intJobId ";
            ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@intJobId", jobid));
            // The timestamp is taken when this statement is built, after the file content has been
            // written.
            ExecutionSQL.Parameters.Add(new DataBaseAccess.SQLPara("@txtDownloadDateTime", DateTime.Now));

            clsAccess.ExecuteSQL_InsUpdDel(ExecutionSQL);

            #endregion
        }



    }
}
