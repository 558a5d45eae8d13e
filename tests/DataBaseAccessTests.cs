/*
 * Checks DataBaseAccess against a fresh database built by RunFolder. The tests cover id numbering
 * for jobs, reports, files and items, how GetDatas converts NULL columns, and how
 * ExecuteSQL_InsUpdDel refuses a wrong SqlType and undoes a list that fails partway. Every test
 * gets its own folder and database, so numbering always starts from empty tables.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Common;
using Xunit;

namespace TesseractOCR.Tests
{
    /// <summary>
    /// GUI（003）の Common/DataBaseAccess：採番、取得、更新
    /// </summary>
    public class DataBaseAccessTests
    {
        /// <summary>
        /// Sets TableName to "T" so each result can be read back as Tables["T"], the same name
        /// RunFolder.Row uses.
        /// </summary>
        private static DataBaseAccess.ExecutionSQL Sql(DataBaseAccess.ExecutionSQL.SqlType type, string strSql)
        {
            return new DataBaseAccess.ExecutionSQL(type) { ExecuteSQL = strSql, TableName = "T" };
        }

        [Fact]
        public void JobAndReportIdsStartAt1FromAnEmptyTable()
        {
            using (var folder = new RunFolder())
            {
                // Each call hands out the next id, so two calls on an empty table give 1 and then
                // 2.
                Assert.Equal(new[] { 1, 2 }, new[] { folder.Db.GetNewJobId(), folder.Db.GetNewJobId() });
                Assert.Equal(new[] { 1, 2 }, new[] { folder.Db.GetNewReportId(), folder.Db.GetNewReportId() });
            }
        }

        [Fact]
        public void FileAndItemIdsAreConsecutiveAndCountedApartPerOwner()
        {
            using (var folder = new RunFolder())
            {
                // The second argument asks for that many consecutive ids. Asking for 3 gives 1, 2,
                // 3 for owner 1, and asking for 2 more continues at 4, 5; owner 2 and item owner 8
                // start again at 1, and a call without a count gives a single id.
                Assert.Equal(new List<int> { 1, 2, 3 }, folder.Db.GetNewFileId(1, 3));
                Assert.Equal(new List<int> { 4, 5 }, folder.Db.GetNewFileId(1, 2));
                Assert.Equal(new List<int> { 1 }, folder.Db.GetNewFileId(2));
                Assert.Equal(new List<int> { 1, 2 }, folder.Db.GetNewItemId(7, 2));
                Assert.Equal(new List<int> { 3 }, folder.Db.GetNewItemId(7));
                Assert.Equal(new List<int> { 1 }, folder.Db.GetNewItemId(8));
            }
        }

        [Fact]
        public void GetDatasGivesIntNullIntAndEmptyTextAndRefusesNonSelect()
        {
            using (var folder = new RunFolder())
            {
                folder.Execute("INSERT INTO T_ReportLayoutBasic (intReportId, txtReportTitle) VALUES (5, NULL); "
                    + "INSERT INTO T_OCRJobBasic (intJobId, intReportId) VALUES (1, NULL), (2, 5)");

                DataRow row = folder.Db.GetDatas(Sql(DataBaseAccess.ExecutionSQL.SqlType.SELECT, "SELECT * FROM T_ReportLayoutBasic")).Tables["T"].Rows[0];
                Assert.Equal(5, row["intReportId"]);
                // A NULL text column is expected to come back as "", while the NULL integer column
                // checked below stays DBNull.
                Assert.Equal("", row["txtReportTitle"]);
                // NULL の整数列は DBNull のまま、他の行の値も取得できる
                DataTable jobs = folder.Db.GetDatas(Sql(DataBaseAccess.ExecutionSQL.SqlType.SELECT, "SELECT intReportId FROM T_OCRJobBasic ORDER BY intJobId")).Tables["T"];
                Assert.Equal(new object[] { DBNull.Value, 5 }, new[] { jobs.Rows[0]["intReportId"], jobs.Rows[1]["intReportId"] });
                // The refusal goes by the declared SqlType and not by the SQL text: a real SELECT
                // marked UPDATE throws a plain Exception.
                Assert.Throws<Exception>(() => folder.Db.GetDatas(Sql(DataBaseAccess.ExecutionSQL.SqlType.UPDATE, "SELECT * FROM T_ReportLayoutBasic")));
            }
        }

        [Fact]
        public void ExecuteRefusesSelectAndRollsTheWholeListBack()
        {
            using (var folder = new RunFolder())
            {
                Assert.Throws<Exception>(() => folder.Db.ExecuteSQL_InsUpdDel(Sql(DataBaseAccess.ExecutionSQL.SqlType.SELECT, "DELETE FROM M_OCROption")));
                // ThrowsAny accepts any subclass of Exception for the error from the missing
                // table, unlike the exact Exception that Throws expects from the type check above.
                Assert.ThrowsAny<Exception>(() => folder.Db.ExecuteSQL_InsUpdDel(new List<DataBaseAccess.ExecutionSQL>
                {
                    Sql(DataBaseAccess.ExecutionSQL.SqlType.INSERT, "INSERT INTO T_ReportLayoutBasic (intReportId) VALUES (1)"),
                    Sql(DataBaseAccess.ExecutionSQL.SqlType.INSERT, "INSERT INTO T_NoSuchTable VALUES (1)"),
                }));

                // No report row remains, so the first INSERT was undone when the second failed.
                // M_OCROption still has its seeded row, which shows the refused DELETE never ran.
                Assert.Null(folder.Row("SELECT * FROM T_ReportLayoutBasic"));
                Assert.NotNull(folder.Row("SELECT * FROM M_OCROption"));
            }
        }
    }
}
