/*
 * Holds three search-condition strings and the DtReport table for the report-definition list.
 * RefreshDtReport builds a SELECT on T_ReportLayoutBasic and adds a WHERE clause only for
 * conditions that are not empty, joined with AND and passed as parameters. It then replaces
 * DtReport with a copy of the result.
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
    /// pg02_0100_Rpt のデータバインドを行うViewModel
    /// </summary>
    public partial class pg02_0100_Rpt
    {
        public class ViewModel : ViewModelBase
        {
            #region 検索条件用プロパティ
            /// <summary>
            /// 検索条件：帳票Id
            /// </summary>
            private string _strRptId = "";
            public string strRptId
            {
                get { return _strRptId; }
                set
                {
                    _strRptId = value;
                    NotifyPropertyChanged("strRptId");
                }
            }

            /// <summary>
            /// 検索条件：帳票名
            /// </summary>
            private string _strRptTitle = "";
            public string strRptTitle
            {
                get { return _strRptTitle; }
                set
                {
                    _strRptTitle = value;
                    NotifyPropertyChanged("strRptTitle");
                }
            }

            /// <summary>
            /// 検索条件：備考
            /// </summary>
            private string _strRemarks = "";
            public string strRemarks
            {
                get { return _strRemarks; }
                set
                {
                    _strRemarks = value;
                    NotifyPropertyChanged("strRemarks");
                }
            }

            /// <summary>
            /// -1 is the WPF selector value for no selected row, so nothing is selected at first.
            /// </summary>
            private int _intSelectedIndex = -1;
            public int intSelectedIndex
            {
                get { return _intSelectedIndex; }
                set
                {
                    _intSelectedIndex = value;
                    NotifyPropertyChanged("intSelectedIndex");
                }
            }

            #endregion
            #region 一覧用プロパティ
            /// <summary>
            /// これがViewのDataGridにそのままバインドされます
            /// </summary>
            private DataTable _dtReport;
            /// <summary>
            /// The DataGrid binds to this table. Each refresh replaces it and announces the change.
            /// </summary>
            public DataTable DtReport
            {
                get { return _dtReport; }
                set
                {
                    _dtReport = value;
                    NotifyPropertyChanged("DtReport");
                }
            }
            #endregion

            #region ビルドアウトメソッド
            
            /// <summary>
            /// 検索条件で絞り込んだ帳票定義一覧を取得する。
            /// </summary>
            public void RefreshDtReport()
            {
               
                DataBaseAccess dbControl = new DataBaseAccess(SolutionCommon.DbFilePath);

                //SQLのセット

                //帳票定義表示用DataTable取得用
                List<DataBaseAccess.ExecutionSQL> sqllist = new List<DataBaseAccess.ExecutionSQL>();
                DataBaseAccess.ExecutionSQL sqlAQM001 = new DataBaseAccess.ExecutionSQL();
                sqlAQM001.Type = DataBaseAccess.ExecutionSQL.SqlType.SELECT;

                string strSqlAQM001 = "";
                // Unlike the top menu's queries, these columns are not wrapped in IFNULL, so NULL
                // titles or remarks come back as DBNull.
                strSqlAQM001 += @" SELECT intReportId ";
                strSqlAQM001 += @"       ,txtReportTitle ";
                strSqlAQM001 += @"       ,txtRemarks ";
                strSqlAQM001 += @" FROM T_ReportLayoutBasic AS T_RptBasic ";
                
                string strWhere = "";

                // An empty string means "no condition". The id condition is an exact match, and
                // its parameter value is the text as typed.
                if (strRptId != "")
                {
                    strWhere += @" T_RptBasic.intReportId = @intReportId ";
                    sqlAQM001.Parameters.Add(new DataBaseAccess.SQLPara("@intReportId", strRptId));
                }
                if (strRptTitle != "")
                {
                    // AND is added only when an earlier condition exists. With only title and
                    // remarks filled in, the clause is " T_RptBasic.txtReportTitle LIKE
                    // @txtReportTitle  AND  T_RptBasic.txtRemarks LIKE @txtRemarks ".
                    if (strWhere != "")
                    {
                        //既に条件がセットされている場合
                        strWhere += " AND ";
                    }
                    strWhere += @" T_RptBasic.txtReportTitle LIKE @txtReportTitle ";
                    // Wrapping the text in % gives a substring match: "abc" becomes "%abc%". A %
                    // or _ typed into the condition also acts as a wildcard.
                    sqlAQM001.Parameters.Add(new DataBaseAccess.SQLPara("@txtReportTitle",  "%" + strRptTitle + "%"));
                }
                if (strRemarks != "")
                {
                    if (strWhere != "")
                    {
                        //既に条件がセットされている場合
                        strWhere += " AND ";
                    }
                    strWhere += @" T_RptBasic.txtRemarks LIKE @txtRemarks ";
                    sqlAQM001.Parameters.Add(new DataBaseAccess.SQLPara("@txtRemarks", "%" + strRemarks + "%"));
                }

                // With all three conditions empty, no WHERE is added and every report definition
                // is returned.
                if (strWhere != "")
                {
                    strSqlAQM001 += " WHERE " + strWhere;
                }

                sqlAQM001.ExecuteSQL = strSqlAQM001;
                sqlAQM001.TableName = "DtReport";
                sqllist.Add(sqlAQM001);

                //データ取得
                DataSet ds = dbControl.GetDatas(sqllist);

                //帳票定義表示用DataTableを取得
                this.DtReport = ds.Tables[sqlAQM001.TableName].Copy();
            }
            #endregion
        }
    }

}
