using System;
using System.Globalization;
using System.Windows.Data;

namespace TesseractOCR.resource.converter
{
    /// <summary>
    /// Model to view formatting happens in Convert, and ConvertBack gives the model the number
    /// without group separators.
    /// </summary>
    public class StringToNumberConverter : IValueConverter
    {
        /// <summary>
        /// モデル⇒レイアウト 変換処理
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int numValue = 0;
            // 数値はカンマ区切りで表示する（例：1234567 は "1,234,567"）
            if (int.TryParse(value as string, out numValue))
            {
                return String.Format("{0:#,0}", numValue);
            }
            return value;
        }

        /// <summary>
        /// レイアウト⇒モデル 変換処理
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-string value makes this cast throw; the catch below turns that into an empty
            // string.
            string strValue = (string)value;
            try
            {
                int numValue = 0;
                // Only whole numbers in the int range are taken, with or without commas, for example
                // "1,234,567" becomes "1234567"; decimals and overflowing values give an empty
                // string.
                if (int.TryParse(strValue, NumberStyles.AllowThousands, culture, out numValue))
                {
                    //文字列表示
                    return numValue.ToString();
                }
                else
                {
                    //空文字を返す
                    return "";
                }

            }
            catch (Exception)
            {
                return "";
            }
        }
    }
}
