/*
 * Gathers values used across the solution: report status codes, read-type codes, directory names
 * and an option ID, plus three static path fields and two file helpers. Status and read-type codes
 * are strings such as "5" or "09", so they compare against text and not against integers. The path
 * fields are mutable statics that are shared process-wide and stay null until something assigns
 * them. The two helpers write and read whole files as byte arrays.
 */
using System.IO;

namespace Common
{
    /// <summary>
    /// ソリューション内で共通の定数値
    /// </summary>
    public static class SolutionCommon
    {
        /// <summary>
        /// レポートの処理状態
        ///   ０：未処理
        /// </summary>
        public const string Status_0_None = "0";

        /// <summary>
        /// レポートの処理状態
        ///   ５：処理中
        /// </summary>
        public const string Status_5_Doing = "5";

        /// <summary>
        /// レポートの処理状態
        ///  ８：エラー
        /// </summary>
        public const string Status_8_Error = "8";

        /// <summary>
        /// レポートの処理状態
        ///  ９：完了
        /// </summary>
        public const string Status_9_Complete = "9";

        /// <summary>
        /// 帳票詳細画面の背景画像保管先のディレクトリ
        /// </summary>
        public const string BackGroundImageDirectoryForReportDetail = "backgroundimage";


        /// <summary>
        /// 複数起動のオプションのID
        /// </summary>
        public const int OptionId_MaxExecuteOcr = 1;

        /// <summary>
        /// テンポラリーフォルダー
        /// </summary>
        public const string TempFolder = "temp";

        /// <summary>
        /// データベースファイル・パス
        /// </summary>
        public static string DbFilePath;

        /// <summary>
        /// OCR Managerのパス
        /// </summary>
        public static string OCRManagerPath;

        /// <summary>
        /// OCRのパス
        /// </summary>
        public static string OCRPath;

        /// <summary>
        /// 画面起動の形態
        /// </summary>
        public enum WindowMode
        {
            /// <summary>
            /// Explicit values keep each member's number fixed even if members are reordered or
            /// added.
            /// </summary>
            New = 0,
            Update = 1
        }

        /// <summary>
        /// 読込タイプ
        ///   ０１：文字列
        /// </summary>
        public const string ReadType_01_PrintWords = "01";

        /// <summary>
        /// 読込タイプ
        ///   ０２：数字
        /// </summary>
        public const string ReadType_02_PrintNumbers = "02";

        /// <summary>
        /// 読込タイプ
        ///  ０３：カタカナ
        /// </summary>
        public const string ReadType_03_PrintKatakana = "03";

        /// <summary>
        /// 読込タイプ
        ///  ０４：ひらがな
        /// </summary>
        public const string ReadType_04_PrintHiragana = "04";

        /// <summary>
        /// 読込タイプ
        ///  ０９：バーコード
        /// </summary>
        public const string ReadType_09_Barcode = "09";

        /// <summary>
        /// Creates a missing parent directory first, then FileMode.Create makes a new file or
        /// truncates an existing one, so earlier contents are replaced. For a bare file name,
        /// GetDirectoryName gives an empty string, so no directory is created and the file is
        /// written relative to the current directory.
        /// </summary>
        public static void WriteBinaryToFile(string path, byte[] data)
        {
            var directoryPath = System.IO.Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(directoryPath) && Directory.Exists(directoryPath) == false)
            {
                Directory.CreateDirectory(directoryPath);
            }

            using (FileStream stream = new FileStream(path, FileMode.Create))
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    writer.Write(data);
                }
            }
        }
        /// <summary>
        /// 指定したパスからファイルを読み込みます。
        /// </summary>
        /// <param name="path">読み込み元パス</param>
        /// <returns>ファイルのバイナリデータ</returns>
        public static byte[] ReadBinaryFromFile(string path)
        {
            // A missing file returns null instead of throwing, so callers need to check the result
            // for null.
            if (System.IO.File.Exists(path))
            {
                using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        // The buffer is sized from the file length cast to int and filled by one
                        // Read call; for example, a 2048-byte file gives a 2048-byte array.
                        int capacity = (int)stream.Length;
                        byte[] result = new byte[capacity];
                        reader.Read(result, 0, capacity);
                        return result;
                    }
                }
            }
            return null;
        }
    }
}
