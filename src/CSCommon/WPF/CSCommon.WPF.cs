using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace CSCommon.WPF
{
    /// <summary>
    /// ListをInlineStringとして扱うクラス
    /// </summary>
    public class ListStringToInlineStringConverter : IValueConverter
    {
        #region IValueConverter
        /// <summary>
        /// ListをInlineString型に変換する
        /// </summary>
        /// <param name="value">Listの配列値</param>
        /// <param name="targetType">変換先方</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture"></param>
        /// <returns>InlineString配列値</returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Joins the strings with the ideographic comma "、", so a list of "a" and "b" becomes
            // "a、b". An empty list gives an empty string.
            return string.Join("、", (value as IEnumerable<string>).ToArray());
        }

        /// <summary>
        /// InlineStringをListに変換する
        /// </summary>
        /// <param name="value">InlineString配列の値</param>
        /// <param name="targetType">変換方</param>
        /// <param name="parameter">パラメータ</param>
        /// <param name="culture"></param>
        /// <returns>Listの配列値</returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Splits on the same "、" separator that Convert joins with. An item that itself
            // contains "、" comes back as two items, so the round trip is lossless only when no
            // item holds the separator.
            return new List<string>((value as string).Split('、'));
        }
        #endregion //IValueConverter
    }
}
