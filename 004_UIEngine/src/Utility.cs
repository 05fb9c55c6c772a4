/*
 * Lenient parsing of strings into numbers and booleans that returns a default instead of throwing,
 * plus a comparison of byte arrays. The StringTo* methods forward to the Parse* overloads with
 * defaults of 0, 0.0 or false.
 */
using System;
using System.Linq;
using System.Windows;

namespace UI_Engine
{
    internal static class Utility
    {
        internal static long ParseLong(string value)
        {
            return ParseLong(value, 0L);
        }

        internal static long ParseLong(string value, long defaultValue)
        {
            long result;
            // Null, empty, malformed and out-of-range text all yield defaultValue instead of an
            // exception.
            return long.TryParse(value, out result) ? result : defaultValue;
        }

        internal static double ParseDouble(string value)
        {
            return ParseDouble(value, 0.0d);
        }

        internal static double ParseDouble(string value, double defaultValue)
        {
            double result;
            // double.TryParse uses the current culture, so the decimal separator depends on the
            // machine's settings.
            return double.TryParse(value, out result) ? result : defaultValue;
        }

        internal static float ParseFloat(string value)
        {
            return ParseFloat(value, 0.0f);
        }

        internal static float ParseFloat(string value, float defaultValue)
        {
            float result;
            return float.TryParse(value, out result) ? result : defaultValue;
        }

        internal static int ParseInt(string value)
        {
            return ParseInt(value, 0);
        }

        internal static int ParseInt(string value, int defaultValue)
        {
            int result;
            // Example: ParseInt("3000000000") returns 0, because the value overflows int.
            return int.TryParse(value, out result) ? result : defaultValue;
        }

        internal static bool ParseBool(string value)
        {
            return ParseBool(value, false);
        }

        internal static bool ParseBool(string value, bool defaultValue)
        {
            // "0" and "1" are accepted before falling back to bool.TryParse, which takes "true" or
            // "false" in any letter case; "yes" returns defaultValue.
            if (string.Equals(value, "0")) return false;
            if (string.Equals(value, "1")) return true;
            bool result;
            return bool.TryParse(value, out result) ? result : defaultValue;
        }

        internal static bool StringToBoolean(string boolValue)
        {
            return ParseBool(boolValue);
        }

        internal static int StringToInteger(string intValue)
        {
            return ParseInt(intValue);
        }

        internal static long StringToLong(string longValue)
        {
            return ParseLong(longValue);
        }

        internal static float StringToFloat(string floatValue)
        {
            return ParseFloat(floatValue);
        }

        internal static double StringToDouble(string doubleValue)
        {
            return ParseDouble(doubleValue);
        }

        internal static bool IntegerToBoolean(int intValue)
        {
            return intValue != 0;
        }

        internal static int BooleanToInteger(bool boolValue)
        {
            return boolValue ? 1 : 0;
        }

        //Custom Equals function for comparing two byte arrays
        internal static bool Equals(byte[] a1, byte[] a2)
        {
            // The same reference, including both arrays being null, is equal, while exactly one
            // null is not.
            if (a1 == a2)
                return true;
            if (a1 == null && a2 == null)
                return true;
            if (a1 == null || a2 == null)
                return false;
            // The length check returns early before the arrays are compared element by element.
            return a1.Length == a2.Length && a1.SequenceEqual(a2);
        }

    }
}
