using System;
using System.Globalization;
using System.Windows.Data;

namespace TesseractOCR.resource.converter
{
    /// <summary>
    /// Model to view formatting happens in ConvertBack, and Convert passes the value through
    /// unchanged.
    /// </summary>
    public class StringToNumberConverter : IValueConverter
    {
        /// <summary>
        /// レイアウト⇒モデル 変換処理
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        /// <summary>
        /// モデル⇒レイアウト 変換処理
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
                // Only whole numbers in the int range are formatted, for example 1234567 becomes
                // "1,234,567"; decimals, text containing commas and overflowing values give an
                // empty string.
                if (int.TryParse(strValue, out numValue))
                {
                    //文字列表示
                    return String.Format("{0:#,0}", numValue);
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
