/*
 * Builds a throwaway folder in the temp directory for each test, holding a new database made from
 * schema.sql and a Config.xml that points at it and at the exes in bin. It runs those exes under
 * mono with that folder as the working directory, and it deletes everything on Dispose. Tests wrap
 * it in using so the cleanup runs even when an assert fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using Common;

namespace TesseractOCR.Tests
{
    /// <summary>
    /// 一時的な実行フォルダ：schema.sql から作った新しいDBと、それを指す Config.xml を置き、
    /// ビルド済みの bin/ の exe をこのフォルダをカレントにして起動する。
    /// </summary>
    public sealed class RunFolder : IDisposable
    {
        /// <summary>
        /// The directory two levels above the test assembly's base directory is taken as the
        /// repository root, which holds bin, tests/data and schema.sql.
        /// </summary>
        public static readonly string strRepoPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        public static readonly string strBinPath = Path.Combine(strRepoPath, "bin");
        public static readonly string strDataPath = Path.Combine(strRepoPath, "tests", "data");

        /// <summary>
        /// A new GUID for each instance keeps repeated or parallel runs from sharing a database.
        /// </summary>
        public string strPath { get; } = Path.Combine(Path.GetTempPath(), "ocrtest_" + Guid.NewGuid().ToString("N"));
        public DataBaseAccess Db { get; }

        public RunFolder()
        {
            Directory.CreateDirectory(strPath);
            string strDbPath = Path.Combine(strPath, "test.db");
            File.WriteAllText(Path.Combine(strPath, "Config.xml"),
                "<Config><Setting><DataBaseFilePath>" + strDbPath + "</DataBaseFilePath>"
                + "<OCRManagerPath>" + Path.Combine(strBinPath, "OCRManager.exe") + "</OCRManagerPath>"
                + "<OCRPath>" + Path.Combine(strBinPath, "OCR.exe") + "</OCRPath></Setting></Config>");
            Db = new DataBaseAccess(strDbPath);
            // The schema is applied through Execute as one batch before any test code touches the
            // database.
            Execute(File.ReadAllText(Path.Combine(strRepoPath, "schema.sql")));
        }

        /// <summary>準備用SQLの実行</summary>
        public void Execute(string strSql)
        {
            // SqlType NONE is used because ExecuteSQL_InsUpdDel refuses SELECT, and one batch may
            // hold several statements separated by semicolons.
            Db.ExecuteSQL_InsUpdDel(new DataBaseAccess.ExecutionSQL(DataBaseAccess.ExecutionSQL.SqlType.NONE) { ExecuteSQL = strSql });
        }

        /// <summary>1行目を取得（行がなければ null）</summary>
        public System.Data.DataRow Row(string strSql)
        {
            var dt = Db.GetDatas(new DataBaseAccess.ExecutionSQL(DataBaseAccess.ExecutionSQL.SqlType.SELECT) { ExecuteSQL = strSql, TableName = "T" }).Tables["T"];
            return dt.Rows.Count == 0 ? null : dt.Rows[0];
        }

        /// <summary>bin/ の exe を mono で起動し、終了を待つ</summary>
        public void Run(string strExe, string strArgs = "")
        {
            // The exe path is quoted so a space in the repository path does not split it, and the
            // arguments follow as given.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(strBinPath, strExe) + "\" " + strArgs)
            {
                WorkingDirectory = strPath,
                UseShellExecute = false,
            };
            using (var p = Process.Start(info))
            {
                // Waits up to 120000 ms (two minutes). On timeout the process is killed and a
                // TimeoutException naming the exe and arguments is thrown; the exit code is never
                // checked, so failures show up only in the database.
                if (!p.WaitForExit(120000))
                {
                    p.Kill();
                    throw new TimeoutException(strExe + " " + strArgs);
                }
            }
        }

        public void Dispose()
        {
            // An IOException during the delete is swallowed so Dispose does not fail the test,
            // though the folder may then be left behind.
            try { Directory.Delete(strPath, true); } catch (IOException) { }
        }
    }
}
