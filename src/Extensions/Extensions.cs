/*
 * Conversions between the text and numbers a terminal exchanges and the library's types. None of
 * them throws on text that does not parse: numbers fall back to 0 (or null), flags to false.
 */
using System;
using System.Text;

namespace Galderex.Extensions.Extensions
{
    public static class Extensions
    {
        public static int AsInt(this string value)
        {
            return int.TryParse(value, out int result) ? result : 0;
        }

        /// <summary>
        /// The digit's value, so '7' gives 7; any other character gives 0.
        /// </summary>
        public static int AsInt(this char value)
        {
            return value >= '0' && value <= '9' ? value - '0' : 0;
        }

        public static int AsInt(this Enum value)
        {
            return Convert.ToInt32(value);
        }

        public static int AsInt(this bool value)
        {
            return value ? 1 : 0;
        }

        public static long AsLong(this string value)
        {
            return long.TryParse(value, out long result) ? result : 0;
        }

        /// <summary>
        /// Null when the text is null, empty or not a number.
        /// </summary>
        public static long? AsLongNullable(this string value)
        {
            return long.TryParse(value, out long result) ? result : (long?)null;
        }

        public static bool AsBool(this int value)
        {
            return value != 0;
        }

        /// <summary>
        /// True only for "1" or "true" (any case).
        /// </summary>
        public static bool AsBool(this string value)
        {
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Null gives an empty string.
        /// </summary>
        public static string AsString(this string value)
        {
            return value ?? string.Empty;
        }

        /// <summary>
        /// The member with this numeric value, or fallback when the enum has no such member.
        /// </summary>
        public static T AsEnumeratorType<T>(this int value, T fallback) where T : struct, Enum
        {
            T member = (T)Enum.ToObject(typeof(T), value);
            return Enum.IsDefined(member) ? member : fallback;
        }

        public static string AsBase64Encoded(this string value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(value));
        }

        public static string AsBase64Decoded(this string value)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(value));
        }
    }
}
