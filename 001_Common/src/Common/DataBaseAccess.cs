/*
 * Keeps the path of one SQLite database file and, for each call, opens a fresh connection from it
 * and closes it before returning, so an instance holds no other state. The four counter methods
 * share one pattern: inside a transaction they read the stored value, add one for each number
 * requested, then update the row, or insert it when there was none, and commit. GetDatas runs
 * SELECT statements and turns each result into a DataTable of one DataSet. ExecuteSQL_InsUpdDel
 * runs a list of non-SELECT statements in a single transaction. ExecutionSQL and SQLPara carry the
 * SQL text, its parameters, its type and the target table name into those two methods.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace Common
{
    /// <summary>
    /// データベースアクセスクラス
    /// </summary>
    public class DataBaseAccess
    {
        #region//イニシャライズ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">データベースファイルのパス</param>
        public DataBaseAccess(string path)
        {
            //フィールドに格納
            DataBasePath = path;
        }

        /// <summary>
        /// DBへのパス
        /// </summary>
        private string DataBasePath;
        /// <summary>
        /// コネクションストリング
        /// </summary>
        private string ConnectionString
        {
            // Built again on each read from DataBasePath. Version=3 is the System.Data.SQLite
            // setting for the SQLite 3 file format.
            get
            {
                return string.Format("Data Source={0};Version=3;", DataBasePath);
            }
        }
        #endregion

        #region//初期化

        /// <summary>
        /// Returns the next report number from a counter table. With an empty table it inserts 1
        /// and returns 1. With a stored 41 it writes 42 and returns 42.
        /// </summary>
        public int GetNewReportId()
        {
            int NewReportId = 0;
            try
            {
                //DBコネクション
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    // DBオープン
                    cn.Open();

                    using (var cmd = new SQLiteCommand() { Connection = cn })                     
                    using (var tran = cn.BeginTransaction())                    
                    {                        
                        // Only the first row returned is used, so the table acts as a single-value
                        // counter.
                        cmd.CommandText = " SELECT * FROM M_DistributionReportId ";

                        bool IsExist = false;
                        using (var rd = cmd.ExecuteReader())
                        {
                            IsExist = rd.Read();
                            if (IsExist)
                            {
                                // The column value is unboxed as Int64 before it is narrowed, so a
                                // NULL or non-integer value makes this cast throw. The transaction
                                // is then disposed without a commit and the counter stays
                                // unchanged.
                                NewReportId = (int)(Int64)rd["intReportId"];
                            }
                            rd.Close();
                        }

                        NewReportId = NewReportId + 1;

                        if (IsExist)
                        {
                            // This UPDATE has no WHERE clause, so it sets every row of the table
                            // to the new value.
                            cmd.CommandText = " UPDATE M_DistributionReportId SET intReportId = " + NewReportId.ToString() ;
                        }
                        else
                        {
                            cmd.CommandText = " INSERT INTO M_DistributionReportId(intReportId) Values(" + NewReportId.ToString() + ") ";

                        }
                        cmd.ExecuteNonQuery();
                           
                        // The commit comes only after the write. If an exception occurs earlier,
                        // disposing the uncommitted transaction leaves the stored value as it was.
                        tran.Commit();
                    }
                }

                return NewReportId;

            }
            catch (Exception)
            {
                // Rethrows the original exception with its stack trace, so callers see the SQLite
                // error itself.
                throw;
            }
        }
        /// <summary>
        /// Hands out intItemCount consecutive item numbers for one report, using a separate counter
        /// row per intReportId. With a stored 5 and a count of 3, it returns [6, 7, 8] and stores
        /// 8. With no row and a count of 2, it returns [1, 2] and inserts 2.
        /// </summary>
        public List<int> GetNewItemId(int intReportId,int intItemCount = 1)
        {
            List<int> retList = new List<int>();
            int NewItemId = 0;
            try
            {
                //DBコネクション
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    // DBオープン
                    cn.Open();

                    using (var cmd = new SQLiteCommand() { Connection = cn })
                    using (var tran = cn.BeginTransaction())
                    {
                        cmd.CommandText = " SELECT * FROM M_DistributionItemId WHERE intReportId = " + intReportId.ToString() ;

                        bool IsExist = false;
                        using (var rd = cmd.ExecuteReader())
                        {
                            IsExist = rd.Read();
                            if (IsExist)
                            {
                                NewItemId = (int)(Int64)rd["intItemId"];
                            }
                            rd.Close();
                        }

                        // A count of zero or less skips the loop and returns an empty list. The
                        // write still runs, so a report with no row gets a row holding 0.
                        for (int i = 0; i < intItemCount; i++)
                        {
                            NewItemId = NewItemId + 1;
                            retList.Add(NewItemId);
                        }

                        if (IsExist)
                        {
                            // The value stored is the last number handed out, so the next call
                            // continues after it.
                            cmd.CommandText = " UPDATE M_DistributionItemId SET intItemId = " + NewItemId.ToString() + " WHERE intReportId = " + intReportId.ToString();
                        }
                        else
                        {
                            cmd.CommandText = " INSERT INTO M_DistributionItemId(intReportId,intItemId) Values(" + intReportId.ToString() + "," + NewItemId.ToString() + ") ";

                        }
                        cmd.ExecuteNonQuery();

                        tran.Commit();
                    }
                }

                return retList;

            }
            catch (Exception)
            {
                throw;
            }
        }


        //Job情報
        public int GetNewJobId()
        {
            // Works the same way as GetNewReportId, with a single-value counter in
            // M_DistributionJobId. The UPDATE again has no WHERE clause.
            int NewJobId = 0;
            try
            {
                //DBコネクション
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    // DBオープン
                    cn.Open();

                    using (var cmd = new SQLiteCommand() { Connection = cn })
                    using (var tran = cn.BeginTransaction())
                    {
                        cmd.CommandText = " SELECT * FROM M_DistributionJobId ";

                        bool IsExist = false;
                        using (var rd = cmd.ExecuteReader())
                        {
                            IsExist = rd.Read();
                            if (IsExist)
                            {
                                NewJobId = (int)(Int64)rd["intJobId"];
                            }
                            rd.Close();
                        }

                        NewJobId = NewJobId + 1;

                        if (IsExist)
                        {
                            cmd.CommandText = " UPDATE M_DistributionJobId SET intJobId = " + NewJobId.ToString() ;
                        }
                        else
                        {
                            cmd.CommandText = " INSERT INTO M_DistributionJobId(intJobId) Values(" + NewJobId.ToString() + ") ";

                        }
                        cmd.ExecuteNonQuery();

                        tran.Commit();
                    }
                }

                return NewJobId;

            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Works the same way as GetNewItemId, but keys the counter rows by intJobId. For example,
        /// a stored 10 with intFileCount 2 returns [11, 12] and stores 12.
        /// </summary>
        public List<int> GetNewFileId(int intJobId,int intFileCount = 1)
        {
            List<int> retList = new List<int>();
            int NewFileId = 0;
            try
            {
                //DBコネクション
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    // DBオープン
                    cn.Open();

                    using (var cmd = new SQLiteCommand() { Connection = cn })
                    using (var tran = cn.BeginTransaction())
                    {
                        cmd.CommandText = " SELECT * FROM M_DistributionFileId WHERE intJobId = " + intJobId.ToString() ;

                        bool IsExist = false;
                        using (var rd = cmd.ExecuteReader())
                        {
                            IsExist = rd.Read();
                            if (IsExist)
                            {
                                NewFileId = (int)(Int64)rd["intFileId"];
                            }
                            rd.Close();
                        }

                        for (int i = 0; i < intFileCount; i++)
                        {
                            NewFileId = NewFileId + 1;
                            retList.Add(NewFileId);
                        }

                        if (IsExist)
                        {
                            cmd.CommandText = " UPDATE M_DistributionFileId SET intFileId = " + NewFileId.ToString()  + " WHERE intJobId = " + intJobId.ToString();
                        }
                        else
                        {
                            cmd.CommandText = " INSERT INTO M_DistributionFileId(intJobId,intFileId) Values(" + intJobId.ToString() +  "," + NewFileId.ToString() + ") ";

                        }
                        cmd.ExecuteNonQuery();

                        tran.Commit();
                    }
                }

                return retList;

            }
            catch (Exception)
            {
                throw;
            }
        }
        #endregion

        
        /// <summary>
        /// データセット取得
        /// SELECT文専用
        /// </summary>
        /// <param name="ExecutionSQL">SELECT構文</param>
        /// <returns>データセット</returns>
        public System.Data.DataSet GetDatas(ExecutionSQL ExecutionSQL)
        {
            // Wraps the single statement in a list, so the result is a DataSet with exactly one
            // table.
            var ExecutionSQLList = new System.Collections.Generic.List<ExecutionSQL>();
            ExecutionSQLList.Add(ExecutionSQL);
            return GetDatas(ExecutionSQLList);
        }


        /// <summary>
        /// データセット取得
        /// SELECT構文専用
        /// </summary>
        /// <param name="ExecutionSQLs">SELECT構文のリスト。複数の場合は2番名以降がテーブル2、3番目以降がテーブル3と</param>
        /// <returns>１つのデータベースのリスト</returns>
        public System.Data.DataSet GetDatas(System.Collections.Generic.List<ExecutionSQL> ExecutionSQLs)
        {
            // Runs every statement on one connection, in list order. Each result becomes a
            // DataTable named by that statement's TableName. Two statements with the same
            // TableName make the second table's addition to the DataSet throw.
            System.Data.DataSet ds = new System.Data.DataSet();

            try
            {

                //DBコネクション
                using (var cn = new SQLiteConnection(ConnectionString))
                {                
                
                    // DBオープン
                    cn.Open();

                    using (var cmd = new SQLiteCommand() { Connection = cn })
                    {                    
                        // The type is checked as each statement is reached. A non-SELECT later in
                        // the list throws after earlier tables were built, and no DataSet is
                        // returned.
                        foreach (var ExecutionSQL in ExecutionSQLs)
                        {
                            if (ExecutionSQL.Type != ExecutionSQL.SqlType.SELECT)
                            {
                                throw new Exception("GetDatasメソッドはSELECT構文のみが実行可能です。SqlTypeを確認してください。");
                            }

                            //SQL設定
                            cmd.CommandText = ExecutionSQL.ExecuteSQL;

                            //パラメータ初期化
                            cmd.Parameters.Clear();

                            //パラメータ設定
                            foreach (var item in ExecutionSQL.Parameters)
                            {
                                // The command object is reused for every statement, so its
                                // parameters are cleared just before this loop. Without that, each
                                // statement would carry the previous statement's parameters.
                                cmd.Parameters.Add(new SQLiteParameter(item.Name,item.Value));
                            }

                            //コマンド実行
                            using (var rd = cmd.ExecuteReader())
                            {
                                //テーブル生成と設定
                                var dataTable = new System.Data.DataTable(ExecutionSQL.TableName);

                                //カラムの宣言
                                for (int i = 0; i < rd.FieldCount; i++)
                                {  
                                    //型名を大文字で取得し，マッチした型になるようにキャスト                         
                                    switch (rd.GetFieldType(i).Name.ToUpper())
                                    {
                                        // Matching uses the .NET type name the reader reports,
                                        // upper-cased, so "Int64" matches "INT64". The value
                                        // switch in the row loop below uses the same cases, and
                                        // the two switches must stay in step.
                                        case "STRING":
                                            //SQLite 3.5.7.0 sql型 VARCHAR CHAR TEXT
                                            dataTable.Columns.Add(new System.Data.DataColumn(rd.GetName(i), typeof(string)));
                                            break;

                                        case "INT32":
                                            dataTable.Columns.Add(new System.Data.DataColumn(rd.GetName(i), typeof(Int32)));
                                            //Int32
                                            break;

                                        // The column is declared Int32, so callers can unbox its
                                        // values with (int), as the OCR program does with
                                        // intReturnEnable.
                                        case "INT64":
                                            //Int32で値を持つように設定
                                            dataTable.Columns.Add(new System.Data.DataColumn(rd.GetName(i), typeof(Int32)));
                                            break;

                                        // A column the reader reports as Double is declared as
                                        // decimal in the DataTable.
                                        case "DOUBLE":
                                            //Double型はdecimalで値を持つように設定
                                            dataTable.Columns.Add(new System.Data.DataColumn(rd.GetName(i), typeof(decimal)));
                                            break;

                                        default:
                                            //その他の型の場合は，元の型でそのまま登録
                                            dataTable.Columns.Add(new System.Data.DataColumn(rd.GetName(i), rd.GetFieldType(i)));
                                            break;

                                    }
                                }

                                //行のデータを格納
                                while (rd.Read())
                                {
                                    // Fields of a new row start as DBNull. A case that assigns
                                    // nothing, such as a NULL Int64 value, therefore leaves the
                                    // field null.
                                    System.Data.DataRow dataRow = dataTable.NewRow();
                                    for (int i = 0; i < rd.FieldCount; i++)
                                    {
                                        switch (rd.GetFieldType(i).Name.ToUpper())
                                        {
                                            //StringがDBNullで返ってきた場合は""に変換する
                                            case "STRING":
                                                // StringのままだとDBNullの場合Cell<dr["TEST"]>で落ちる為Nullの場合は""を返す
                                                dataRow[i] = NullSpace(rd[i]);
                                                break;

                                            case "INT32":
                                                //Int32
                                                dataRow[i] = rd[i];
                                                break;

                                            //Long（Int64）は読み込み＆DataTableに格納できなかったので，Intにキャスト
                                            case "INT64":
                                                //Int32（NULLの場合はDBNullのまま）
                                                // This narrows without overflow checks. For example,
                                                // 2147483648 becomes -2147483648.
                                                if (rd[i] is long tmp)
                                                {
                                                    dataRow[i] = (int)tmp;
                                                }
                                                break;

                                            case "DOUBLE":
                                                //Double型
                                                dataRow[i] = rd[i];
                                                break;

                                            default:
                                                //その他の場合は，値をそのままキャストなしで格納
                                                dataRow[i] = rd[i];
                                                break;
                                        }
                                    }
                                    dataTable.Rows.Add(dataRow);
                                }

                                //データセットに結果テーブルを追加
                                ds.Tables.Add(dataTable);

                                //リーダーを閉じる
                                rd.Close();


                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The message is written to the console first. The exception is then rethrown
                // unchanged, so callers still handle it.
                Console.WriteLine("[DBエラー]" + e.Message);
                //エラーの場合は上位に通知
                throw;
            }

            //データセット保存したものを返す。
            return ds;
        }
        /// <summary>
        /// Null → "" 変換
        /// </summary>
        /// <param name="value">変換対象値（String型しか対応していない）</param>
        /// <returns>""に変換されたString型（Nullだったとき）</returns>
        public static String NullSpace(object value)
        {
            // Turns null and DBNull into "". Any other value is cast to string, so a non-string
            // argument throws InvalidCastException.
            if ((value) == null)
            {
                return "";
            }
            else if ((value) == System.DBNull.Value)
            {
                return "";
            }
            else
            {
                return (string)value;
            }

        }
        /// <summary>
        /// Wraps the single statement in a list, so it runs in its own transaction.
        /// </summary>
        public void ExecuteSQL_InsUpdDel(ExecutionSQL ExecutionSQL)
        {
            var ExecutionSQLList = new System.Collections.Generic.List<ExecutionSQL>();
            ExecutionSQLList.Add(ExecutionSQL);
            ExecuteSQL_InsUpdDel(ExecutionSQLList);
        }


        /// <summary>
        /// レコード挿入
        /// </summary>
        /// <param name="ExecutionSQL">SQLiteデータベースに格納するレコード（List）</param>
        /// <returns>なし</returns>
        public void ExecuteSQL_InsUpdDel(System.Collections.Generic.List<ExecutionSQL> ExecutionSQLs)
        {
            // All statements share one connection and one transaction. The commit follows the last
            // statement, so if any statement throws, none of the list's changes are kept.
            try
            {

                //DBコネクション
                using (var cn = new SQLiteConnection(ConnectionString))
                {
                    // DBオープン
                    cn.Open();

                    using (var cmd = new SQLiteCommand() { Connection = cn })
                    using (var tran = cn.BeginTransaction())
                    {
                        foreach (var ExecutionSQL in ExecutionSQLs)
                        {
                            // Only SELECT is rejected. NONE, the type a parameterless ExecutionSQL
                            // gets, passes this check, as do the other types.
                            if (ExecutionSQL.Type == ExecutionSQL.SqlType.SELECT)
                            {
                                throw new Exception("ExecuteSQL_InsUpdDelメソッドはSELECT構文以外のみが実行可能です。SqlTypeを確認してください。");
                            }

                            //SQL文設定
                            cmd.CommandText = ExecutionSQL.ExecuteSQL;

                            //パラメータ初期化
                            cmd.Parameters.Clear();

                            //パラメータ設定
                            foreach (var item in ExecutionSQL.Parameters)
                            {
                                cmd.Parameters.Add(new SQLiteParameter(item.Name, item.Value));
                            }

                            //コマンド実行
                            cmd.ExecuteNonQuery();

                        };

                        //コミット
                        tran.Commit();
                    }
                }

            }
            catch (Exception e)
            {
                Console.WriteLine("[DBエラー]" + e.Message);
                //エラーの場合は上位に通知
                throw;
            }


        }

        public class SQLPara
        {
            /// <summary>
            /// パラメータの名前
            /// </summary>
            public string Name;
            /// <summary>
            /// パラメータの値
            /// </summary>
            public object Value;
            /// <summary>
            /// コンストラクタ
            /// </summary>
            public SQLPara(string name, object value)
            {
                Name = name;
                Value = value;
            }
        }

        /// <summary>
        /// Describes one statement for GetDatas or ExecuteSQL_InsUpdDel. TableName is used only by
        /// GetDatas, as the name of the result table.
        /// </summary>
        public class ExecutionSQL
        {
            /// <summary>
            /// 取得したデータセットを格納するテーブル変数
            /// </summary>
            public string TableName;

            /// <summary>
            /// 実施したいSQL構文
            /// </summary>
            public string ExecuteSQL;

            /// <summary>
            /// SQL文内で使用されるパラメータのコレクション
            /// </summary>
            public System.Collections.Generic.List<SQLPara> Parameters;


            /// <summary>
            /// SQL構文タイプ
            /// </summary>
            public SqlType Type;
            /// <summary>
            /// Parameters starts as an empty list, so callers can add to it straight away.
            /// </summary>
            public ExecutionSQL(SqlType sqlType)
            {
                //パラメータクラスを生成
                Parameters = new List<SQLPara>();
                Type = sqlType;
            }

            /// <summary>
            /// Type starts as NONE, so GetDatas rejects this statement unless Type is set to SELECT
            /// afterwards.
            /// </summary>
            public ExecutionSQL()
            {
                //パラメータクラスを生成
                Parameters = new List<SQLPara>();
                Type = SqlType.NONE;
            }


            /// <summary>
            /// In the shown methods only the SELECT-versus-other distinction decides anything. The
            /// other values are not told apart.
            /// </summary>
            public enum SqlType
            {
                NONE = 0,
                INSERT = 1,
                UPDATE = 2,
                DELETE = 3,
                REPLACE = 4,
                SELECT = 5
            }

        }

    }
}
