/*
 * Runs the built OCR.exe on a single T_OCRAction row and checks what it writes back. The checks
 * cover the text, the confidence, the start and end times and status 9, plus status 8 for a
 * missing image. They also cover how the white list, black list and return flag shape the result.
 * Each test uses a fresh RunFolder, so the table holds only the row that RunWorker inserts.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using Xunit;

namespace TesseractOCR.Tests
{
    /// <summary>
    /// OCR.exe：T_OCRAction の1行を読み取り、結果を書き戻す
    /// </summary>
    public class OcrWorkerTests
    {
        /// <summary>指示行を1件登録して OCR.exe 1 1 1 を実行し、その行を返す</summary>
        private static DataRow RunWorker(RunFolder folder, string strImage, string strReadType, string strWhiteList = "", string strBlackList = "", int intReturnEnable = 0)
        {
            // The row's job, file and item ids are all 1, matching the "1 1 1" arguments below.
            // The image path points into tests/data, and the result columns start empty.
            folder.Execute(string.Format(
                "INSERT INTO T_OCRAction (intJobId, intFileId, intItemId, txtItemName, txtFilePath, txtResult, txtFirstResult, txtReadType, txtReadWhiteList, txtReadBlackList, intReturnEnable, txtStatus) "
                + "VALUES (1, 1, 1, 'item', '{0}', '', '', '{1}', '{2}', '{3}', {4}, '0')",
                Path.Combine(RunFolder.strDataPath, strImage), strReadType, strWhiteList, strBlackList, intReturnEnable));
            folder.Run("OCR.exe", "1 1 1");
            // Row returns the first row, which here is the only one.
            return folder.Row("SELECT * FROM T_OCRAction");
        }

        [Fact]
        public void TextFieldGivesTextWithoutSpacesConfidenceAndStatus9()
        {
            using (var folder = new RunFolder())
            {
                DataRow row = RunWorker(folder, "text.png", "01");

                Assert.Equal("HELLO2026", row["txtResult"]);
                Assert.Equal("HELLO2026", row["txtFirstResult"]);
                Assert.Equal("9", row["txtStatus"]);
                // Confidence is stored as text and is parsed with the invariant culture, so a
                // decimal point reads the same on any locale.
                Assert.True(double.Parse((string)row["txtConfidence"], CultureInfo.InvariantCulture) > 0);
                Assert.NotEqual("", row["txtStartDateTime"]);
                Assert.NotEqual("", row["txtEndDateTime"]);
            }
        }

        [Fact]
        public void BarcodeFieldGivesEncodedTextAndConfidence1()
        {
            using (var folder = new RunFolder())
            {
                DataRow row = RunWorker(folder, "qr.png", "09");

                Assert.Equal("QR-2026-OK", row["txtResult"]);
                Assert.Equal("1", row["txtConfidence"]);
                Assert.Equal("9", row["txtStatus"]);
            }
        }

        [Fact]
        public void MissingImageGivesStatus8()
        {
            using (var folder = new RunFolder())
            {
                // none.png is not in tests/data, yet the row is still updated, with status 8.
                Assert.Equal("8", RunWorker(folder, "none.png", "01")["txtStatus"]);
            }
        }

        [Fact]
        public void WhiteListKeepsOnlyItsCharacters()
        {
            using (var folder = new RunFolder())
            {
                // With read type 02 and only digits allowed, the mixed image yields just its
                // digits, 1234.
                Assert.Equal("1234", RunWorker(folder, "mixed.png", "02", "0123456789")["txtResult"]);
            }
        }

        [Fact]
        public void BlackListDropsItsCharacters()
        {
            using (var folder = new RunFolder())
            {
                string strResult = (string)RunWorker(folder, "mixed.png", "01", "", "ABCD")["txtResult"];

                Assert.Contains("12", strResult);
                // IndexOfAny returns -1 only when none of A, B, C or D appears anywhere in the
                // result.
                Assert.Equal(-1, strResult.IndexOfAny("ABCD".ToCharArray()));
            }
        }

        [Theory]
        [InlineData(1, "ABCD\nWXYZ")]
        [InlineData(0, "ABCDWXYZ")]
        public void ReturnEnableKeepsOrRemovesLineBreak(int intReturnEnable, string strExpected)
        {
            using (var folder = new RunFolder())
            {
                // With flag 1, the two printed lines keep the \n between them; with 0, they are
                // joined with nothing in between.
                Assert.Equal(strExpected, RunWorker(folder, "twolines.png", "01", "", "", intReturnEnable)["txtResult"]);
            }
        }
    }
}
