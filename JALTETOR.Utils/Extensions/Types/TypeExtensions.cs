using System;
using System.Globalization;
using System.Threading;

namespace JALTETOR.Utils.Extensions.Types
{
    /// <summary>
    /// Numeric type checks and the parsing rules of numeric entries. Text is read in the current
    /// UI culture, the culture the controls write their values in.
    /// </summary>
    public static class TypeExtensions
    {
        public static bool IsInteger(this Type type) =>
            type == typeof(sbyte) || type == typeof(byte) || type == typeof(short) || type == typeof(ushort) ||
            type == typeof(int) || type == typeof(uint) || type == typeof(long) || type == typeof(ulong);

        public static bool IsDecimal(this Type type) =>
            type == typeof(float) || type == typeof(double) || type == typeof(decimal);

        public static bool IsNumeric(this Type type) => type != null && (type.IsInteger() || type.IsDecimal());

        /// <summary>
        /// Converts a number to the given numeric type (an integer type rounds to the nearest value).
        /// </summary>
        public static object ConvertToNumeric(this object value, Type type) =>
            Convert.ChangeType(value, type, CultureInfo.InvariantCulture);

        /// <summary>
        /// The number in the text, or null when the text is no number of the type (an integer type
        /// takes no fraction) or the number lies outside min..max.
        /// </summary>
        public static double? TryParseWithMinMax(this string text, Type type, double min, double max)
        {
            var value = TryParse(text, type);
            return value >= min && value <= max ? value : null;
        }

        public static bool IsValidNumber(this string text, Type type, double min, double max) =>
            text.TryParseWithMinMax(type, min, max) != null;

        /// <summary>
        /// Like IsValidNumber, but only the upper bound is checked.
        /// </summary>
        public static bool IsValidNumberMaxCaped(this string text, Type type, double max) =>
            TryParse(text, type) <= max;

        private static double? TryParse(string text, Type type)
        {
            var culture = Thread.CurrentThread.CurrentUICulture;
            if (type.IsInteger())
                return long.TryParse(text, NumberStyles.Integer, culture, out var integer) ? integer : null;
            if (type.IsDecimal())
                return double.TryParse(text, NumberStyles.Float, culture, out var number) && !double.IsNaN(number) ? number : null;
            return null;
        }
    }
}
