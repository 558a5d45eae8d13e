/*
 * Issues sequential integer IDs from counter tables in a SQLite database and runs SQL statements
 * built by callers against it. Every public method opens its own connection from the path given to
 * the constructor, so instances keep no connection state and each call stands alone. The four ID
 * methods share one pattern inside a single transaction: read the current counter, increment it in
 * memory, then UPDATE the row, or INSERT one if none exists. GetDatas turns each SELECT in a list
 * into one DataTable of a DataSet. ExecuteSQL_InsUpdDel runs non-SELECT statements together under
 * one transaction, and each of the two has an overload that wraps a single statement in a list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Common
{
    /// <summary>
    /// データベースアクセスクラス
    /// </summary>
    public class DataBaseAccess
    {
        // DAT ファイルパス
        private string DataBasePath { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path"></param>
        public DataBaseAccess(string path)
        {
            // The path is stored unchecked and is only used later, when a method builds the
            // connection string.
            DataBasePath = path;
        }

        /// <summary>
        /// 接続文字列
        /// </summary>
        private string ConnectionString
        {
            get
            {
                // Built again on each access from DataBasePath; for example, a path of app.db
                // gives "Data Source=app.db;Version=3;".
                return string.Format("Data Source={0};Version=3;", DataBasePath);
            }
        }
        /// <summary>
        /// Returns the next report ID from the counter table M_DistributionReportId and writes it
        /// back before returning. Example: a stored 41 returns 42 and stores 42; an empty table
        /// returns 1 and gets a new row holding 1.
        /// </summary>
        public int GetNewReportId()
        {
            int reportId = 0;
            try
            {
                using (SQLiteConnection sqlConnection = new SQLiteConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (SQLiteCommand sqlCommand = new SQLiteCommand() { Connection = sqlConnection })
                    {
                        // The read and the write share this transaction, so the value read is the
                        // one replaced; if anything throws before Commit, disposing the
                        // transaction rolls it back and the counter stays as it was.
                        using (SQLiteTransaction transaction = sqlConnection.BeginTransaction())
                        {
                            // レポートId発行情報テーブルでデータ取得
                            sqlCommand.CommandText
                                = " SELECT * FROM M_DistributionReportId ";
                            bool existData = false;
                            using (SQLiteDataReader sqlDataReader = sqlCommand.ExecuteReader())
                            {
                                existData = sqlDataReader.Read();

                                if (existData)
                                {
                                    // Only the first row is read, and the unbox succeeds only when
                                    // the stored value is a 64-bit integer, which is then narrowed
                                    // to int.
                                    reportId = (int)(Int64)sqlDataReader["intReportId"];
                                }
                                // The reader is closed here so the same command can run the UPDATE
                                // or INSERT below.
                                sqlDataReader.Close();
                            }

                            // 値を発行
                            reportId++;

                            // 値を更新
                            if (existData)
                            {
                                // The UPDATE has no WHERE clause, so every row in the table takes
                                // the new value.
                                sqlCommand.CommandText
                                    = " UPDATE M_DistributionReportId SET intReportId = @intReportId";
                            }
                            else
                            {
                                sqlCommand.CommandText
                                    = " INSERT INTO M_DistributionReportId(intReportId) Values(@intReportId) ";
                            }
                            // The parameter is added only now because the SELECT takes none; the
                            // same name serves whichever of UPDATE or INSERT was chosen.
                            sqlCommand.Parameters.Add(new SQLiteParameter("@intReportId", reportId));
                            sqlCommand.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                }
                // Reached only after Commit has succeeded, so the returned ID is already stored.
                return reportId;
            }
            catch (Exception)
            {
                // Exceptions propagate unchanged; the using blocks have already disposed the
                // transaction and the connection.
                throw;
            }
        }


        /// <summary>
        /// Reserves intItemCount consecutive item IDs for one report, keeping one counter row per
        /// intReportId in M_DistributionItemId. Example: a stored 5 with count 3 returns [6, 7, 8]
        /// and stores 8; with no row for the report, count 2 returns [1, 2] and inserts 2. A count
        /// of zero or less returns an empty list but still writes the counter, inserting 0 when no
        /// row existed.
        /// </summary>
        public List<int> GetNewItemId(int intReportId, int intItemCount = 1)
        {
            List<int> result = new List<int>();
            int intItemId = 0;
            try
            {
                using (SQLiteConnection sqlConnection = new SQLiteConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (SQLiteCommand sqlCommand = new SQLiteCommand() { Connection = sqlConnection })
                    {
                        using (SQLiteTransaction transaction = sqlConnection.BeginTransaction())
                        {
                            // アイテムId発行情報テーブルでデータ取得
                            sqlCommand.CommandText
                                = " SELECT * FROM M_DistributionItemId WHERE intReportId = @intReportId";
                            // This parameter stays on the command after the SELECT and is reused
                            // by the WHERE of the UPDATE and the VALUES of the INSERT, so the
                            // parameters are not cleared in between.
                            sqlCommand.Parameters.Add(new SQLiteParameter("@intReportId", intReportId));
                            bool existData = false;
                            using (SQLiteDataReader sqlDataReader = sqlCommand.ExecuteReader())
                            {
                                existData = sqlDataReader.Read();

                                if (existData)
                                {
                                    // If several rows match the report, only the first is read.
                                    intItemId = (int)(Int64)sqlDataReader["intItemId"];
                                }
                                sqlDataReader.Close();
                            }

                            // 値を発行
                            for (int i = 0; i < intItemCount; i++)
                            {
                                intItemId++;
                                result.Add(intItemId);
                            }

                            // 値を更新
                            if (existData)
                            {
                                sqlCommand.CommandText
                                    = " UPDATE M_DistributionItemId SET intItemId = @intItemId WHERE intReportId = @intReportId";
                            }
                            else
                            {
                                sqlCommand.CommandText
                                    = " INSERT INTO M_DistributionItemId(intReportId,intItemId) Values(@intReportId,@intItemId) ";
                            }
                            // The stored value is the last ID issued, which becomes the starting
                            // point of the next call for this report.
                            sqlCommand.Parameters.Add(new SQLiteParameter("@intItemId", intItemId));
                            sqlCommand.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the same read, increment and write cycle as GetNewReportId on
        /// M_DistributionJobId: a stored 9 returns 10, and an empty table returns 1 and gets a new
        /// row.
        /// </summary>
        public int GetNewJobId()
        {
            int jobId = 0;
            try
            {
                using (SQLiteConnection sqlConnection = new SQLiteConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (SQLiteCommand sqlCommand = new SQLiteCommand() { Connection = sqlConnection })
                    {
                        using (SQLiteTransaction transaction = sqlConnection.BeginTransaction())
                        {
                            // 処理Id発行情報テーブルでデータ取得
                            sqlCommand.CommandText
                                = " SELECT * FROM M_DistributionJobId ";
                            bool existData = false;
                            using (SQLiteDataReader sqlDataReader = sqlCommand.ExecuteReader())
                            {
                                existData = sqlDataReader.Read();
                                if (existData)
                                {
                                    jobId = (int)(Int64)sqlDataReader["intJobId"];
                                }
                                sqlDataReader.Close();
                            }

                            // 値を発行
                            jobId++;

                            // 値を更新
                            if (existData)
                            {
                                // With no WHERE clause, every row in M_DistributionJobId is set to
                                // the new job ID.
                                sqlCommand.CommandText
                                    = " UPDATE M_DistributionJobId SET intJobId = @intJobId";
                            }
                            else
                            {
                                sqlCommand.CommandText
                                    = " INSERT INTO M_DistributionJobId(intJobId) Values(@intJobId) ";
                            }
                            sqlCommand.Parameters.Add(new SQLiteParameter("@intJobId", jobId));
                            sqlCommand.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                }
                return jobId;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// The per-job counterpart of GetNewItemId, with one counter row per intJobId in
        /// M_DistributionFileId. Example: a stored 12 for the job with count 2 returns [13, 14] and
        /// stores 14; a count of zero or less returns an empty list.
        /// </summary>
        public List<int> GetNewFileId(int intJobId, int intFileCount = 1)
        {
            List<int> result = new List<int>();
            int intFileId = 0;
            try
            {
                using (SQLiteConnection sqlConnection = new SQLiteConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (SQLiteCommand sqlCommand = new SQLiteCommand() { Connection = sqlConnection })
                    {
                        using (SQLiteTransaction transaction = sqlConnection.BeginTransaction())
                        {
                            // ファイルId発行情報テーブルでデータ取得
                            sqlCommand.CommandText
                                = " SELECT * FROM M_DistributionFileId WHERE intJobId = @intJobId";
                            // Kept on the command so that both the UPDATE and the INSERT below can
                            // use @intJobId.
                            sqlCommand.Parameters.Add(new SQLiteParameter("@intJobId", intJobId));
                            bool existData = false;
                            using (SQLiteDataReader sqlDataReader = sqlCommand.ExecuteReader())
                            {
                                existData = sqlDataReader.Read();

                                if (existData)
                                {
                                    intFileId = (int)(Int64)sqlDataReader["intFileId"];
                                }
                                sqlDataReader.Close();
                            }

                            // 値を発行
                            for (int i = 0; i < intFileCount; i++)
                            {
                                intFileId++;
                                result.Add(intFileId);
                            }

                            // If a row was read, it is updated through its intJobId; otherwise a
                            // new row is inserted for this job.
                            if (existData)
                            {
                                sqlCommand.CommandText
                                    = " UPDATE M_DistributionFileId SET intFileId = @intFileId WHERE intJobId = @intJobId";
                            }
                            else
                            {
                                sqlCommand.CommandText
                                    = " INSERT INTO M_DistributionFileId(intJobId,intFileId) Values(@intJobId,@intFileId) ";
                            }
                            sqlCommand.Parameters.Add(new SQLiteParameter("@intFileId", intFileId));
                            sqlCommand.ExecuteNonQuery();
                            transaction.Commit();
                        }
                    }
                }
                return result;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Wraps one statement in a list so both overloads share a single execution path; the
        /// result holds one table.
        /// </summary>
        public DataSet GetDatas(ExecutionSQL ExecutionSQL)
        {
            List<ExecutionSQL> ExecutionSQLs = new List<ExecutionSQL>();
            ExecutionSQLs.Add(ExecutionSQL);
            return GetDatas(ExecutionSQLs);
        }
        /// <summary>
        /// Runs each SELECT in list order on one connection, with no transaction, and returns one
        /// DataTable per statement, named from TableName. A non-SELECT Type throws when its item is
        /// reached, after earlier items have already run, and no DataSet is returned.
        /// </summary>
        public DataSet GetDatas(List<ExecutionSQL> ExecutionSQLs)
        {
            DataSet result = new DataSet();
            try
            {
                using (SQLiteConnection sqlConnection = new SQLiteConnection(ConnectionString))
                {
                    sqlConnection.Open();
                    using (SQLiteCommand sqlCommand = new SQLiteCommand() { Connection = sqlConnection })
                    {
                        foreach (var item in ExecutionSQLs)
                        {
                            // SELECT文以外を検出したら、エラー
                            if (item.Type != ExecutionSQL.SqlType.SELECT)
                            {
                                // Only the declared Type is checked, not the SQL text itself.
                                throw new Exception("GetDatasメソッドはSELECT構文のみが実行可能です。SqlTypeを確認してください。");
                            }

                            sqlCommand.CommandText = item.ExecuteSQL;
                            // Cleared for each item so parameters from the previous statement do
                            // not carry over; each SQLPara name must match a placeholder in the
                            // SQL.
                            sqlCommand.Parameters.Clear();
                            foreach (var sqlPara in item.Parameters)
                            {
                                sqlCommand.Parameters.Add(new SQLiteParameter(sqlPara.Name, sqlPara.Value));
                            }
                            using (SQLiteDataReader sqlDataReader = sqlCommand.ExecuteReader())
                            {
                                // テーブルを作成
                                DataTable table = new DataTable(item.TableName);
                                //テーブルに列を追加する
                                for (int i = 0; i < sqlDataReader.FieldCount; i++)
                                {
                                    // Column types follow the field type the reader reports:
                                    // 64-bit integers get int columns, doubles get decimal columns
                                    // and text gets string columns, while any other type keeps the
                                    // reader's own type.
                                    switch (sqlDataReader.GetFieldType(i).Name.ToUpper())
                                    {
                                        case "STRING":
                                            table.Columns.Add(new DataColumn(sqlDataReader.GetName(i), typeof(string)));
                                            break;
                                        case "INT32":
                                            table.Columns.Add(new DataColumn(sqlDataReader.GetName(i), typeof(int)));
                                            break;
                                        case "INT64":
                                            // Narrowed to int so it matches the INT32 mapping; the
                                            // row loop below casts the values to fit.
                                            table.Columns.Add(new DataColumn(sqlDataReader.GetName(i), typeof(int)));
                                            break;
                                        case "DOUBLE":
                                            table.Columns.Add(new DataColumn(sqlDataReader.GetName(i), typeof(decimal)));
                                            break;
                                        default:
                                            table.Columns.Add(new DataColumn(sqlDataReader.GetName(i), sqlDataReader.GetFieldType(i)));
                                            break;
                                    }
                                }

                                // Rows are copied one at a time, using the same switch on field
                                // type as the column setup, so each value goes into the column
                                // type chosen above.
                                while (sqlDataReader.Read())
                                {
                                    //行を追加
                                    DataRow row = table.NewRow();
                                    //行に値を入れる
                                    for (int i = 0; i < sqlDataReader.FieldCount; i++)
                                    {
                                        switch (sqlDataReader.GetFieldType(i).Name.ToUpper())
                                        {
                                            case "STRING":
                                                // Through NullSpace, a NULL text field becomes an
                                                // empty string rather than DBNull.
                                                row[i] = NullSpace(sqlDataReader[i]);
                                                break;
                                            case "INT32":
                                                row[i] = sqlDataReader[i];
                                                break;
                                            case "INT64":
                                                // A DBNull field stays DBNull, and the narrowing cast
                                                // loses values outside the int range.
                                                if (sqlDataReader[i] is Int64 value)
                                                {
                                                    row[i] = (Int32)value;
                                                }
                                                break;
                                            case "DOUBLE":
                                                row[i] = sqlDataReader[i];
                                                break;
                                            default:
                                                row[i] = sqlDataReader[i];
                                                break;
                                        }
                                    }
                                    //行をテーブルに追加
                                    table.Rows.Add(row);
                                }
                                //データセットにテーブルを追加
                                result.Tables.Add(table);

                                sqlDataReader.Close();
                            }
                        }
                    }
                }
                // Tables appear in the order of the input list; an empty list still opens a
                // connection and returns an empty DataSet.
                return result;
            }
            catch (Exception e1)
            {
                // The message goes to the console first; the rethrow then hands callers the
                // original exception.
                Console.WriteLine("[DBエラー]" + e1.Message);
                throw;
            }
        }
        /// <summary>
        /// Returns an empty string for null and for DBNull, and casts any other value to string, so
        /// a value that is not a string throws InvalidCastException.
        /// </summary>
        public static string NullSpace(object value)
        {
            if (value == null)
                return "";
            if (value == DBNull.Value)
                return "";

            return (string)value;
        }
        /// <summary>
        /// Holds one statement: its SQL text, its named parameters, the name for the resulting
        /// DataTable, and a Type that GetDatas and ExecuteSQL_InsUpdDel check before running it.
        /// </summary>
        public class ExecutionSQL
        {
            /// <summary>
            /// SQL文の     タイプ
            /// </summary>
            public enum SqlType
            {
                /// <summary>
                /// NONE is set by the parameterless constructor; GetDatas rejects it, while
                /// ExecuteSQL_InsUpdDel accepts it like any other non-SELECT type.
                /// </summary>
                NONE = 0,
                INSERT = 1,
                UPDATE = 2,
                DELETE = 3,
                REPLACE = 4,
                SELECT = 5
            }

            /// <summary>
            /// テーブル名
            /// </summary>
            public string TableName;

            /// <summary>
            /// 実行するSQL
            /// </summary>
            public string ExecuteSQL;

            /// <summary>
            /// パラメータ
            /// </summary>
            public List<SQLPara> Parameters;

            /// <summary>
            /// SQLの種類
            /// </summary>
            public SqlType Type;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="sqlType">指定したType</param>
            public ExecutionSQL(SqlType sqlType)
            {
                // Both constructors start with an empty list, so the parameter loops never meet
                // null unless a caller replaces the field.
                Parameters = new List<SQLPara>();
                Type = sqlType;
            }

            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ExecutionSQL()
            {
                Parameters = new List<SQLPara>();
                Type = SqlType.NONE;
            }
        }

        /// <summary>
        /// SQL文に挿入するパラメータ
        /// </summary>
        public class SQLPara
        {
            /// <summary>
            /// SQLに挿入する名前
            /// </summary>
            public string Name;

            /// <summary>
            /// SQLに挿入する値
            /// </summary>
            public object Value;

            public SQLPara(string name, object value)
            {
                Name = name;
                Value = value;
            }
        }

        /// <summary>
        /// Wraps one statement in a list so it runs inside the same transaction logic as a batch.
        /// </summary>
        public void ExecuteSQL_InsUpdDel(ExecutionSQL ExecutionSQL)
        {
            List<ExecutionSQL> ExecutionSQLs = new List<ExecutionSQL>();
            ExecutionSQLs.Add(ExecutionSQL);
            ExecuteSQL_InsUpdDel(ExecutionSQLs);
        }
        /// <summary>
        /// Runs every statement in list order on one command within one transaction. The SELECT
        /// check happens for each item inside that transaction, so a SELECT anywhere in the list
        /// also undoes the statements that already ran.
        /// </summary>
        public void ExecuteSQL_InsUpdDel(List<ExecutionSQL> ExecutionSQLs)
        {
            try
            {
                using (SQLiteConnection sqlConnection = new SQLiteConnection(ConnectionString))
                {
                    sqlConnection.Open();

                    // ここからトランザクション（全てOKだった場合のみCommitを実施）
                    // ※トランザクションでエラーがあった場合は、Commitされずにロールバックされる
                    using (SQLiteCommand sqlCommand = new SQLiteCommand() { Connection = sqlConnection })
                    {
                        using (SQLiteTransaction transaction = sqlConnection.BeginTransaction())
                        {
                            foreach (var item in ExecutionSQLs)
                            {
                                // SELECT文を検出したら、エラー
                                if (item.Type == ExecutionSQL.SqlType.SELECT)
                                {
                                    throw new Exception("ExecuteSQL_InsUpdDelメソッドはSELECT構文以外のみが実行可能です。SqlTypeを確認してください。");
                                }

                                sqlCommand.CommandText = item.ExecuteSQL;
                                // Parameters are rebuilt for every statement, so each one sees
                                // only its own SQLPara list.
                                sqlCommand.Parameters.Clear();
                                foreach (var sqlPara in item.Parameters)
                                {
                                    sqlCommand.Parameters.Add(new SQLiteParameter(sqlPara.Name, sqlPara.Value));
                                }
                                sqlCommand.ExecuteNonQuery();
                            }
                            transaction.Commit();
                        }
                    }
                }
            }
            catch (Exception e1)
            {
                // Logged the same way as in GetDatas before the original exception is rethrown.
                Console.WriteLine("[DBエラー]" + e1.Message);
                throw;
            }
        }
    }
}
