/*
 * Holds values shared across the solution: status codes, read-type codes and folder names, plus
 * database and executable paths that a program assigns at startup. It also has helpers that write
 * a byte array to a file and read a whole file back as bytes.
 */
using System.IO;

namespace Common
{
    public static class SolutionCommon
    {
        // Status
        public const string Status_0_None = "0";
        public const string Status_5_Doing = "5";
        public const string Status_8_Error = "8";
        public const string Status_9_Complete = "9";

        //メンテバックグラウンド
        public const string BackGroundImageDirectoryForReportDetail = "backgroundimage";
        public const int OptionId_MaxExecuteOcr = 1;


        public const string TempFolder = "temp";

        /// <summary>
        /// These stay unset until startup code assigns them. The OCR program fills them from
        /// Config.xml before it creates any DataBaseAccess.
        /// </summary>
        public static string DbFilePath;
        public static string OCRManagerPath;
        public static string OCRPath;

        // 読取種別
        public const string ReadType_01_PrintWords = "01"; // 印字文字
        public const string ReadType_02_PrintNumbers = "02"; // 印字数
        public const string ReadType_03_PrintKatakana = "03"; // 印字カタカナ
        public const string ReadType_04_PrintHiragana = "04"; // 印字ひらがな          
        public const string ReadType_09_Barcode = "09"; // Barcode

        public enum WindowMode
        {
            New,
            Update
        }
        public static void WriteBinaryToFile(string path, byte[] data)
        {
            string folder = Path.GetDirectoryName(path);

            // A bare file name has an empty directory part, so no folder is created and the file
            // is written relative to the current directory.
            if (!string.IsNullOrEmpty(folder) && !Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            // FileMode.Create replaces an existing file, truncating it, and creates it otherwise.
            using (var fs = new FileStream(path, FileMode.Create))
            using (var bw = new BinaryWriter(fs))
            {
                bw.Write(data);
            }

        }
        public static byte[] ReadBinaryFromFile(string path)
        {            

            if (File.Exists(path))
            {
                using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (var br = new BinaryReader(fs))
                {
                    // 取得できるバイト数
                    int leng = (int)fs.Length;

                    var readData = new byte[leng];

                    br.Read(readData, 0, leng);

                    return readData;
                         
                }
            }
            else
            {
                // A missing file yields null instead of an exception, so callers must check the
                // result.
                return null;
            }

        }        

    }
}
