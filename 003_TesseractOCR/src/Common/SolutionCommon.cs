/*
 * Holds values shared across the solution: status codes, folder names, an option id, OCR read-type
 * codes and a window mode. It also holds three static paths, which stay null until something
 * assigns them. Two helpers write a byte array to a file, creating its folder first, and read a
 * whole file back into a byte array.
 */
using System.IO;

namespace Common
{
    /// <summary>
    /// ソリューション 基底 共通クラス
    /// </summary>
    public static class SolutionCommon
    {
        /// <summary>
        /// ウインドウモード
        /// </summary>
        public enum WindowMode
        {
            New,
            Update
        }

        // --ステータス
        public const string Status_0_None = "0";
        public const string Status_5_Doing = "5";
        public const string Status_8_Error = "8";
        public const string Status_9_Complete = "9";

        // --フォルダ
        public const string BackGroundImageDirectoryForReportDetail = "backgroundimage";
        /// <summary>
        /// These have no initializer, so they are null until assigned and must be set before use.
        /// </summary>
        public static string DbFilePath;
        public static string OCRManagerPath;
        public static string OCRPath;
        public const string TempFolder = "temp";

        // --OPTION
        public const int OptionId_MaxExecuteOcr = 1;

        // --OCR分類
        public const string ReadType_01_PrintWords = "01";
        public const string ReadType_02_PrintNumbers = "02";
        public const string ReadType_03_PrintKatakana = "03";
        public const string ReadType_04_PrintHiragana = "04";
        public const string ReadType_09_Barcode = "09";


        /// <summary>
        /// バイナリ出力(上書き)
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        public static void WriteBinaryToFile(string path, byte[] data)
        {
            //フォルダないなら作成
            var DirectoryName = Path.GetDirectoryName(path);
            // A path with no directory part gives an empty directory name, so no folder is made.
            if (!string.IsNullOrEmpty(DirectoryName) && !Directory.Exists(DirectoryName))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(DirectoryName);
            }

            // FileMode.Create replaces an existing file, so earlier content is lost even when the
            // new data is shorter.
            using (FileStream stream = new FileStream(path, FileMode.Create))
            using (BinaryWriter writer = new BinaryWriter(stream))
            {
                writer.Write(data);
            }
        }

        /// <summary>
        /// バイナリ入力
        /// </summary>
        /// <returns></returns>
        public static byte[] ReadBinaryFromFile(string path)
        {
            // A missing file gives null instead of an exception, so callers must check for null.
            if (File.Exists(path))
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                using (BinaryReader reader = new BinaryReader(stream))
                {
                    // The buffer is sized from the file length at open time, and the whole file is
                    // read in one call.
                    int length = (int)stream.Length;
                    byte[] buffer = new byte[length];
                    reader.Read(buffer, 0, length);

                    return buffer;
                }
            }
            return null;
        }
    }
}
