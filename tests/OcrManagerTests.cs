/*
 * Runs the built OCRManager.exe against a seeded database and checks how it treats jobs by status.
 * A pending job is cut into one PNG per layout item and gets one T_OCRAction row per item carrying
 * that item's settings; its OCR.exe workers are then started and their results are awaited. A
 * second test covers a missing file, a job with no file rows and a job in another status. The
 * Manager trait lets runs on platforms without the OpenCvSharp native library leave these tests
 * out.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using Xunit;

namespace TesseractOCR.Tests
{
    /// <summary>
    /// OCRManager.exe：状態0のジョブを帳票定義に従って分割し、OCR.exe を起動する
    /// （OpenCvSharp のネイティブは x86_64 のみ提供のため Category=Manager で区別する）
    /// </summary>
    [Trait("Category", "Manager")]
    public class OcrManagerTests
    {
        /// <summary>PNG ヘッダ（IHDR）から幅と高さを読む</summary>
        private static int[] PngSize(string strPath)
        {
            // A PNG starts with an 8-byte signature, then the IHDR chunk's 4-byte length and
            // 4-byte type. That puts the width at byte 16 and the height at byte 20, both
            // big-endian.
            byte[] bytes = File.ReadAllBytes(strPath);
            Func<int, int> BigEndian = i => (bytes[i] << 24) | (bytes[i + 1] << 16) | (bytes[i + 2] << 8) | bytes[i + 3];
            return new[] { BigEndian(16), BigEndian(20) };
        }

        [Fact]
        public void PendingJobIsCutIntoFieldsAndReadByWorkers()
        {
            using (var folder = new RunFolder())
            {
                // Report 1 has two items whose sizes are the 420, 60 and 136, 136 values in their
                // layout rows. Job 1 is in status 0 with one pending file, tests/data/form.png.
                folder.Execute(
                    "INSERT INTO T_ReportLayoutBasic VALUES (1, 'form', ''); "
                    + "INSERT INTO T_ReportLayoutDetail VALUES (1, 1, 'Name', '01', 'EHLO0126', 'X', 1, 20, 20, 420, 60, ''); "
                    + "INSERT INTO T_ReportLayoutDetail VALUES (1, 2, 'Code', '09', '', '', 0, 470, 10, 136, 136, ''); "
                    + "INSERT INTO T_OCRJobBasic (intJobId, intReportId, txtJobName, txtStatus) VALUES (1, 1, 'job', '0'); "
                    + "INSERT INTO T_OCRJobDetail (intJobId, intFileId, txtFileName, txtFilePath, txtStatus) VALUES (1, 1, 'form.png', '"
                    + Path.Combine(RunFolder.strDataPath, "form.png") + "', '0');");

                folder.Run("OCRManager.exe");

                // The job and its file are already 9 when OCRManager exits, even though the
                // workers it started may still be running.
                Assert.Equal("9", folder.Row("SELECT txtStatus FROM T_OCRJobBasic")["txtStatus"]);
                Assert.Equal("9", folder.Row("SELECT txtStatus FROM T_OCRJobDetail")["txtStatus"]);
                DataRow text = folder.Row("SELECT * FROM T_OCRAction WHERE intItemId = 1");
                Assert.Equal(new object[] { "Name", "01", "EHLO0126", "X", 1 },
                    new[] { text["txtItemName"], text["txtReadType"], text["txtReadWhiteList"], text["txtReadBlackList"], text["intReturnEnable"] });
                DataRow code = folder.Row("SELECT * FROM T_OCRAction WHERE intItemId = 2");
                Assert.Equal(new object[] { "Code", "09", 0 }, new[] { code["txtItemName"], code["txtReadType"], code["intReturnEnable"] });
                // Crops are written under the run folder's temp directory by job, file and item
                // id, and each PNG's size matches its layout row exactly.
                Assert.Equal(new[] { 420, 60 }, PngSize(Path.Combine(folder.strPath, "temp", "1", "1", "1.png")));
                Assert.Equal(new[] { 136, 136 }, PngSize(Path.Combine(folder.strPath, "temp", "1", "1", "2.png")));

                // 起動されたOCR.exeの終了を待つ
                for (int i = 0; i < 120 && folder.Row("SELECT * FROM T_OCRAction WHERE txtStatus <> '9'") != null; i++)
                {
                    // Polls every 500 ms, at most 120 times (60 seconds), while any T_OCRAction
                    // row is not yet 9. If the workers take longer, the loop simply ends and the
                    // asserts below fail.
                    Thread.Sleep(500);
                }
                // These are the same results OcrWorkerTests expects when text.png and qr.png are
                // read on their own.
                Assert.Equal("HELLO2026", folder.Row("SELECT txtResult FROM T_OCRAction WHERE intItemId = 1")["txtResult"]);
                Assert.Equal("QR-2026-OK", folder.Row("SELECT txtResult FROM T_OCRAction WHERE intItemId = 2")["txtResult"]);
            }
        }

        [Fact]
        public void MissingFileEmptyJobAndRunningJob()
        {
            using (var folder = new RunFolder())
            {
                // Job 1's file points to none.png in the run folder, which is never created. Job 2
                // has no file rows, and job 3 is in status 5 with a readable file still marked 0.
                folder.Execute(
                    "INSERT INTO T_ReportLayoutDetail VALUES (1, 1, 'Name', '01', '', '', 0, 0, 0, 10, 10, ''); "
                    + "INSERT INTO T_OCRJobBasic (intJobId, intReportId, txtStatus) VALUES (1, 1, '0'), (2, 1, '0'), (3, 1, '5'); "
                    + "INSERT INTO T_OCRJobDetail (intJobId, intFileId, txtFilePath, txtStatus) VALUES (1, 1, '"
                    + Path.Combine(folder.strPath, "none.png") + "', '0'), (3, 1, '"
                    + Path.Combine(RunFolder.strDataPath, "form.png") + "', '0');");

                folder.Run("OCRManager.exe");

                // ファイルなし：ファイル8、ジョブ8、指示行なし
                Assert.Equal("8", folder.Row("SELECT txtStatus FROM T_OCRJobDetail WHERE intJobId = 1")["txtStatus"]);
                Assert.Equal("8", folder.Row("SELECT txtStatus FROM T_OCRJobBasic WHERE intJobId = 1")["txtStatus"]);
                Assert.Null(folder.Row("SELECT * FROM T_OCRAction"));
                // 未処理ファイルなし：即完了
                Assert.Equal("9", folder.Row("SELECT txtStatus FROM T_OCRJobBasic WHERE intJobId = 2")["txtStatus"]);
                // 状態0以外：そのまま
                Assert.Equal("5", folder.Row("SELECT txtStatus FROM T_OCRJobBasic WHERE intJobId = 3")["txtStatus"]);
                // The file of job 3 also stays 0, so a job in status 5 is not picked up even when
                // it has a pending, readable file.
                Assert.Equal("0", folder.Row("SELECT txtStatus FROM T_OCRJobDetail WHERE intJobId = 3")["txtStatus"]);
            }
        }
    }
}
