/*
 * Wraps one SQLite file, named by a path given at construction; each method opens its own
 * connection, does one job and disposes it, so only the path is kept between calls. Four counter
 * methods hand out sequential ids: report and job ids come from single-row tables, and item and
 * file ids are kept per report or per job. Each reads the last value, adds to it and writes it
 * back in a transaction. GetDatas runs SELECT statements described by ExecutionSQL objects and
 * copies each result into a named DataTable of one DataSet. ExecuteSQL_InsUpdDel runs non-SELECT
 * statements with their SQLPara parameters in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;

namespace Common
{
    /// <summary>
    /// SQLLiteアクセスクラス
    /// </summary>
    public class DataBaseAccess
    {
        /// <summary>
        /// 実行SQL格納用クラス
        /// </summary>
        public class ExecutionSQL
        {
            /// <summary>
            /// SQL種別
            /// </summary>
            public enum SqlType
            {
                /// <summary>
                /// The type is checked only against SELECT: GetDatas accepts SELECT alone, and
                /// ExecuteSQL_InsUpdDel accepts every other value, NONE included, so INSERT,
                /// UPDATE, DELETE and REPLACE are not told apart here.
                /// </summary>
                NONE,
                INSERT,
                UPDATE,
                DELETE,
                REPLACE,
                SELECT,
            }
            /// <summary>
            /// テーブル名
            /// </summary>
            public string TableName;
            /// <summary>
            /// SQL文
            /// </summary>
            public string ExecuteSQL;
            /// <summary>
            /// 実行パラメーター
            /// </summary>
            public List<SQLPara> Parameters;
            /// <summary>
            /// SQL種別格納プロパティ
            /// </summary>
            public SqlType Type;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="sqlType">SQL種別</param>
            public ExecutionSQL(SqlType sqlType)
            {
                // Parameters starts as an empty list, so both runners can loop over it with no
                // null check; a caller who sets it to null makes that loop throw
                // NullReferenceException.
                Parameters = new List<SQLPara>();
                Type = sqlType;
            }
            /// <summary>
            /// コンストラクタ
            /// </summary>
            public ExecutionSQL()
            {
                Parameters = new List<SQLPara>();
                // With no type given, the value is NONE, which GetDatas rejects but
                // ExecuteSQL_InsUpdDel runs, so a SELECT must be built with the other constructor
                // or have Type set.
                Type = SqlType.NONE;
            }
        }
        /// <summary>
        /// SQLパラメータ用クラス
        /// </summary>
        public class SQLPara
        {
            /// <summary>
            /// パラメータ名
            /// </summary>
            public string Name;
            /// <summary>
            /// パラメータ値
            /// </summary>
            public object Value;

            /// <summary>
            /// コンストラクタ
            /// </summary>
            /// <param name="name">パラメータ名</param>
            /// <param name="value">パラメータ値</param>
            public SQLPara(string name, object value)
            {
                // The name goes to SQLiteParameter as given, so it must match a placeholder
                // written in ExecuteSQL; an unmatched name is not checked here.
                this.Name = name;
                this.Value = value;
            }
        }

        /// <summary>
        /// データベースファイルパス
        /// </summary>
        private string DataBasePath;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">データベースファイルパス</param>
        public DataBaseAccess(string path)
        {
            // The path is stored without any check; nothing is opened until a method builds a
            // connection from it.
            DataBasePath = path;
        }

        /// <summary>
        /// 接続文字列プロパティ
        /// </summary>
        private string ConnectionString
        {
            get
            {
                // The string is rebuilt on every read, and each method opens a fresh connection
                // with it, so a changed path would take effect on the next call.
                return string.Format("Data Source={0};Version=3;", DataBasePath);
            }
        }

        /// <summary>
        /// 分配出力-報ID取得
        /// </summary>
        /// <returns></returns>
        public int GetNewReportId()
        {
            // Starting from 0 makes an empty table yield 1 as the first id.
            int intReportId = 0;
            try
            {
                //SQLite接続
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    //データベースを開く
                    cn.Open();
                    //SQL準備
                    using (var cm = new SQLiteCommand() { Connection = cn })
                    using (var trans = cn.BeginTransaction())
                    {
                        //テーブルを取得するSQL
                        cm.CommandText = " SELECT * FROM M_DistributionReportId ";
                        //テーブル取得実行
                        var dbExists = false;
                        // SELECT * reads only the first row; the stored value must unbox as long,
                        // which is how SQLite integers come back, before it is narrowed to int, so
                        // a NULL or non-integer value throws here.
                        using (var reader = cm.ExecuteReader())
                        {
                            // Whether a row was found decides below between UPDATE and INSERT.
                            dbExists = reader.Read();
                            if (dbExists)
                            {
                                //intReportId
                                intReportId = (int)(long)reader["intReportId"];
                            }
                            // The reader is closed before the same command object gets new text
                            // and is executed again for the write.
                            reader.Close();
                        }
                        //新IDを1足す
                        intReportId += 1;
                        //IDを更新
                        if (dbExists)
                        {
                            // Worked example: a stored 41 becomes 42, which is both written back
                            // and returned. The UPDATE has no WHERE, so it writes every row of the
                            // table.
                            cm.CommandText = " UPDATE M_DistributionReportId SET intReportId = " + intReportId.ToString();
                        }
                        else
                        {
                            // Only on an empty table: the first call inserts the row with 1.
                            cm.CommandText = " INSERT INTO M_DistributionReportId(intReportId) Values(" + intReportId.ToString() + ") ";
                        }

                        //更新実行
                        cm.ExecuteNonQuery();
                        //コミット
                        trans.Commit();
                    }
                }
                // Idを戻す
                return intReportId;
            }
            catch (Exception)
            {
                // The exception is rethrown unchanged; since Commit was not reached, disposing the
                // transaction rolls the counter back.
                throw;
            }
        }

        /// <summary>
        /// 分配出力-明細ID取得
        /// </summary>
        /// <returns></returns>
        public List<int> GetNewItemId(int intReportId, int intItemCount = 1)
        {
            // The returned list holds the ids handed out in this call, in ascending order.
            List<int> ItemIdList = new List<int>();

            // Items are counted per report, so each report's sequence starts from 0 and is
            // independent of the others.
            int intItemId = 0;
            try
            {
                //SQLite接続
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    //データベースを開く
                    cn.Open();
                    //SQL準備
                    using (var cm = new SQLiteCommand() { Connection = cn })
                    using (var trans = cn.BeginTransaction())
                    {
                        //テーブルを取得するSQL
                        cm.CommandText = " SELECT * FROM M_DistributionItemId WHERE intReportId = " + intReportId.ToString();
                        //テーブル取得実行
                        var dbExists = false;
                        // Only the first row for this report is read; its intItemId must unbox as
                        // long.
                        using (var reader = cm.ExecuteReader())
                        {
                            dbExists = reader.Read();
                            if (dbExists)
                            {
                                //intItemId
                                intItemId = (int)(long)reader["intItemId"];
                            }
                            reader.Close();
                        }
                        // 明細ID配列にIDを格納
                        for (int i = 0; i < intItemCount; i++)
                        {
                            //新IDを1足す
                            intItemId += 1;

                            // Worked example: with a stored 5 and a count of 3, the list is 6, 7,
                            // 8 and 8 is written back. A count of 0 or below returns an empty list
                            // and rewrites the old value, or inserts 0 for a new report.
                            ItemIdList.Add(intItemId);
                        }

                        //IDを更新
                        if (dbExists)
                        {
                            // The stored value is the last id handed out, so the next call
                            // continues after it.
                            cm.CommandText = " UPDATE M_DistributionItemId SET intItemId = " + intItemId.ToString() + " WHERE intReportId = " + intReportId.ToString();
                        }
                        else
                        {
                            // A report with no row yet gets one holding the last id of this batch.
                            cm.CommandText = " INSERT INTO M_DistributionItemId(intReportId,intItemId) Values(" + intReportId.ToString() + "," + intItemId.ToString() + ") ";
                        }

                        //更新実行
                        cm.ExecuteNonQuery();
                        //コミット
                        trans.Commit();
                    }
                }
                // Idを戻す
                return ItemIdList;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 分配出力-Job取得
        /// </summary>
        /// <returns></returns>
        public int GetNewJobId()
        {
            // Works like GetNewReportId but on the job counter table.
            int intJobId = 0;
            try
            {
                //SQLite接続
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    //データベースを開く
                    cn.Open();
                    //SQL準備
                    using (var cm = new SQLiteCommand() { Connection = cn })
                    using (var trans = cn.BeginTransaction())
                    {
                        //テーブルを取得するSQL
                        cm.CommandText = " SELECT * FROM M_DistributionJobId ";
                        //テーブル取得実行
                        var dbExists = false;
                        // Same single-row read as for reports: the first row's intJobId, unboxed
                        // as long.
                        using (var reader = cm.ExecuteReader())
                        {
                            dbExists = reader.Read();
                            if (dbExists)
                            {
                                //intJobId
                                intJobId = (int)(long)reader["intJobId"];
                            }
                            reader.Close();
                        }
                        //新IDを1足す
                        intJobId += 1;
                        //IDを更新
                        if (dbExists)
                        {
                            // No WHERE clause, so every row of the job table gets the new value.
                            cm.CommandText = " UPDATE M_DistributionJobId SET intJobId = " + intJobId.ToString();
                        }
                        else
                        {
                            // The first call on an empty table inserts 1.
                            cm.CommandText = " INSERT INTO M_DistributionJobId(intJobId) Values(" + intJobId.ToString() + ") ";
                        }

                        //更新実行
                        cm.ExecuteNonQuery();
                        //コミット
                        trans.Commit();
                    }
                }
                // Idを戻す
                return intJobId;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 分配出力-File取得
        /// </summary>
        /// <returns></returns>
        public List<int> GetNewFileId(int intJobId, int intFileCount = 1)
        {
            // Files are counted per job, mirroring the item counter per report.
            List<int> FileIdList = new List<int>();

            // Starting at 0 makes a job's first file id 1.
            int intFileId = 0;
            try
            {
                //SQLite接続
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    //データベースを開く
                    cn.Open();
                    //SQL準備
                    using (var cm = new SQLiteCommand() { Connection = cn })
                    using (var trans = cn.BeginTransaction())
                    {
                        //テーブルを取得するSQL
                        cm.CommandText = " SELECT * FROM M_DistributionFileId WHERE intJobId = " + intJobId.ToString();
                        //テーブル取得実行
                        var dbExists = false;
                        using (var reader = cm.ExecuteReader())
                        {
                            dbExists = reader.Read();
                            if (dbExists)
                            {
                                //intFileId
                                intFileId = (int)(long)reader["intFileId"];
                            }
                            reader.Close();
                        }
                        // File配列にIDを格納
                        for (int i = 0; i < intFileCount; i++)
                        {
                            //新IDを1足す
                            intFileId += 1;

                            // Worked example: with a stored 2 and a count of 2, the list is 3, 4
                            // and 4 is stored. A count of 0 or below returns an empty list.
                            FileIdList.Add(intFileId);
                        }

                        //IDを更新
                        if (dbExists)
                        {
                            // Only this job's row is updated, so other jobs keep their own
                            // counters.
                            cm.CommandText = " UPDATE M_DistributionFileId SET intFileId = " + intFileId.ToString() + " WHERE intJobId = " + intJobId.ToString();
                        }
                        else
                        {
                            // A job seen for the first time gets a row holding the last id of this
                            // batch.
                            cm.CommandText = " INSERT INTO M_DistributionFileId(intJobId,intFileId) Values(" + intJobId.ToString() + "," + intFileId.ToString() + ") ";
                        }

                        //更新実行
                        cm.ExecuteNonQuery();
                        //コミット
                        trans.Commit();
                    }
                }
                // Idを戻す
                return FileIdList;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #region SQL系処理
        /// <summary>
        /// SELECT文の結果をDataSetを戻す
        /// </summary>
        /// <param name="ExecutionSQL">実行SQL情報</param>
        /// <returns>結果Dataset</returns>
        public DataSet GetDatas(ExecutionSQL ExecutionSQL)
        {
            // The single statement follows the same rules as a list of one, including the SELECT
            // type check.
            List<ExecutionSQL> sqlList = new List<ExecutionSQL>();
            sqlList.Add(ExecutionSQL);
            return GetDatas(sqlList);
        }
        /// <summary>
        /// SELECT文の結果をDataSetを戻す
        /// </summary>
        /// <param name="ExecutionSQLs">実行SQLリスト</param>
        /// <returns>結果Dataset</returns>
        public DataSet GetDatas(List<ExecutionSQL> ExecutionSQLs)
        {
            //返却用DataSet
            DataSet dataSet = new DataSet();
            // No transaction is opened here; the statements run in turn on one reused command.
            try
            {
                //SQLite接続
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    //データベースを開く
                    cn.Open();
                    //SQL準備
                    using (var cm = new SQLiteCommand() { Connection = cn })
                    {
                        //SQLの数分繰り返し
                        foreach (var item in ExecutionSQLs)
                        {
                            // The check runs per item just before that item executes, so a
                            // non-SELECT later in the list throws after earlier queries ran, and
                            // their tables are lost with the exception.
                            if (item.Type != ExecutionSQL.SqlType.SELECT)
                            {
                                throw new Exception("GetDatasメソッドはSELECT構文のみが実行可能です。SqlTypeを確認してください。");
                            }
                            cm.CommandText = item.ExecuteSQL;//構文をセット
                            // The command is reused, so without this the previous statement's
                            // parameters would still be attached.
                            cm.Parameters.Clear();//パラメータを一度クリア
                            foreach (var para in item.Parameters)
                            {
                                //パラメーターの追加
                                cm.Parameters.Add(new SQLiteParameter(para.Name, para.Value));
                            }
                            //クエリ実行
                            using (var reader = cm.ExecuteReader())
                            {
                                //DataTable生成
                                DataTable dataTable = new DataTable(item.TableName);
                                //カラムを取得
                                for (var intD = 0; intD < reader.FieldCount; intD++)
                                {
                                    // フィールドの数を取得
                                    switch (reader.GetFieldType(intD).Name.ToUpper())
                                    {
                                        // Each column's .NET type name picks its DataTable type:
                                        // STRING becomes string, INT32 and INT64 become int, and
                                        // DOUBLE becomes decimal.
                                        case "STRING":
                                            dataTable.Columns.Add(new DataColumn(reader.GetName(intD), typeof(string)));
                                            break;
                                        case "INT32":
                                            dataTable.Columns.Add(new DataColumn(reader.GetName(intD), typeof(int)));
                                            break;
                                        case "INT64":
                                            //INT64はINT32のDataColumnにadd
                                            dataTable.Columns.Add(new DataColumn(reader.GetName(intD), typeof(int)));
                                            break;
                                        case "DOUBLE":
                                            dataTable.Columns.Add(new DataColumn(reader.GetName(intD), typeof(decimal)));
                                            break;

                                        // Any other reported type is kept as the reader gives it.
                                        default:
                                            // フィールドの数を取得
                                            dataTable.Columns.Add(new DataColumn(reader.GetName(intD), reader.GetFieldType(intD)));
                                            break;
                                    }

                                }
                                //格納DataRow
                                DataRow storageRow;
                                //値を取得
                                while (reader.Read())
                                {
                                    // レコードを生成
                                    storageRow = dataTable.NewRow();
                                    //カラム数分取得
                                    for (int intR = 0; intR < reader.FieldCount; intR++)
                                    {
                                        // The index intR matches the column index added above,
                                        // since both loops run over FieldCount in the same order.
                                        switch (reader.GetFieldType(intR).Name.ToUpper())
                                        {
                                            case "STRING":
                                                // NULLs in string columns become "", so these cells
                                                // never hold DBNull.
                                                storageRow[intR] = NullSpace(reader[intR]);
                                                break;
                                            case "INT32":
                                                // Values, DBNull included, are copied as read.
                                                storageRow[intR] = reader[intR];
                                                break;
                                            case "INT64":
                                                // A NULL keeps DBNull, as in the other column types.
                                                if (reader[intR] is long value)
                                                {
                                                    storageRow[intR] = (int)value;
                                                }
                                                break;
                                            case "DOUBLE":
                                                // The double read here goes into the column created
                                                // as decimal above.
                                                storageRow[intR] = reader[intR];
                                                break;

                                            default:
                                                // Copied unchanged into a column of the reader's own
                                                // type.
                                                storageRow[intR] = reader[intR];
                                                break;
                                        }

                                    }
                                    //DataTable⇒DataRowに格納
                                    dataTable.Rows.Add(storageRow);
                                }
                                //DataSetに格納
                                dataSet.Tables.Add(dataTable);
                                reader.Close();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is written to the console with a prefix, then the exception is
                // rethrown unchanged.
                System.Console.WriteLine("[DBエラー]" + ex.Message);
                throw;
            }
            // An empty list gives an empty DataSet.
            return dataSet;
        }

        /// <summary>
        /// NullをSpaceに変換
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string NullSpace(object value)
        {
            //nullチェック
            if (value == null)
            {
                // Both a null reference and a database NULL give "".
                return "";
            }
            //NullのDB値がくれば、""に
            if (value == DBNull.Value)
            {
                return "";
            }
            // Any other non-string value throws InvalidCastException at this cast.
            return (string)value;
        }

        /// <summary>
        /// INSERT、UPDATE、DELETE、REPLACE文の実行
        /// </summary>
        /// <param name="ExecutionSQL">実行SQL情報</param>
        /// <returns></returns>
        public void ExecuteSQL_InsUpdDel(ExecutionSQL ExecutionSQL)
        {
            // The single statement runs in its own one-statement transaction.
            List<ExecutionSQL> sqlList = new List<ExecutionSQL>();
            sqlList.Add(ExecutionSQL);
            ExecuteSQL_InsUpdDel(sqlList);
        }
        /// <summary>
        /// INSERT、UPDATE、DELETE、REPLACE文の実行
        /// </summary>
        /// <param name="ExecutionSQLs">実行SQLリスト</param>
        /// <returns></returns>
        public void ExecuteSQL_InsUpdDel(List<ExecutionSQL> ExecutionSQLs)
        {
            // All statements share one connection, command and transaction.
            try
            {
                //SQLite接続
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    //データベースを開く
                    cn.Open();
                    //SQL準備
                    using (var cm = new SQLiteCommand() { Connection = cn })
                    using (var trans = cn.BeginTransaction())
                    {
                        //SQLの数分繰り返し
                        foreach (var item in ExecutionSQLs)
                        {
                            // Only SELECT is rejected, so items left at NONE are executed.
                            if (item.Type == ExecutionSQL.SqlType.SELECT)
                            {
                                throw new Exception("ExecuteSQL_InsUpdDelメソッドはSELECT構文以外のみが実行可能です。SqlTypeを確認してください。");
                            }
                            cm.CommandText = item.ExecuteSQL;//構文をセット
                            // The command is reused, so stale parameters are removed before each
                            // statement.
                            cm.Parameters.Clear();//パラメータを一度クリア
                            foreach (var para in item.Parameters)
                            {
                                //パラメーターの追加
                                cm.Parameters.Add(new SQLiteParameter(para.Name, para.Value));
                            }
                            //クエリ実行
                            cm.ExecuteNonQuery();

                        }
                        // The single commit comes after the last statement, so any exception
                        // before it leaves the transaction uncommitted. Disposing it then rolls
                        // back every earlier statement in the list, which makes the batch
                        // all-or-nothing.
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // The message is logged to the console, then the exception is rethrown unchanged.
                System.Console.WriteLine("[DBエラー]" + ex.Message);
                throw;
            }
        }
        #endregion
    }
}
