/*
 * Extension methods that turn text into numbers with a fallback value and convert points between
 * the WPF and System.Drawing types; each method stands alone and keeps no state.
 */
namespace CSCommon
{
    public static class Extensions
    {
        /// <summary>
        /// 文字列をdoubleに変換する。変換できない場合は既定値を返す。
        /// </summary>
        public static double ToDoubleDef(this string value, double def = 0)
        {
            double result;
            // TryParse fails on null, empty or non-numeric text, so null or "abc" gives def, which
            // is 0 unless given.
            return double.TryParse(value, out result) ? result : def;
        }

        /// <summary>
        /// 文字列をintに変換する。変換できない場合は既定値を返す。
        /// </summary>
        public static int ToIntDef(this string value, int def)
        {
            int result;
            return int.TryParse(value, out result) ? result : def;
        }

        /// <summary>
        /// System.Windows.PointをSystem.Drawing.Pointに変換する（小数部は切り捨て）
        /// </summary>
        public static System.Drawing.Point ToDrawingPoing(this System.Windows.Point point)
        {
            // The int cast cuts toward zero, so (2.7, -2.7) becomes (2, -2).
            return new System.Drawing.Point((int)point.X, (int)point.Y);
        }

        /// <summary>
        /// System.Drawing.PointをSystem.Windows.Pointに変換する
        /// </summary>
        public static System.Windows.Point ToWindowsPoint(this System.Drawing.Point point)
        {
            return new System.Windows.Point(point.X, point.Y);
        }
    }
}
