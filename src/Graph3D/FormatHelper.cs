/*
 * Turns numbers, complex values and strings into display text using invariant-culture number
 * formats. FormatNumber handles single doubles, and FormatRectangular and FormatPolar build
 * complex text on top of it. All GetFormattedValue overloads pass into the four-argument version,
 * which prefixes a variable name and an "=" or "≈" sign. NaN and infinite doubles get fixed text
 * instead of a number. GetSubscript and GetSubscriptString map ASCII digits to subscript digits.
 */
using System;
using System.Globalization;
using System.Numerics;

namespace Graph3D
{
    public class FormatHelper
    {
        #region Fields

        /// <summary>
        /// Text shown for NaN results, both by FormatNumber and by GetFormattedValue.
        /// </summary>
        public static readonly string NOT_DEFINED = "n.def.";
        public static readonly char AlmostEqual = '≈';
        #endregion

        /// <summary>
        /// Builds the custom format "0." followed by one "#" per decimal place, so trailing zeros
        /// are dropped: 2.5 with 3 places gives "2.5", and 3.14159 gives "3.142". The invariant
        /// culture keeps "." as the separator.
        /// </summary>
        public static string FormatNumber(double value, int decimalPlaces, int maxLength)
        {
            // NaN and both infinities return fixed text before the number format is applied.
            if (double.IsNaN(value))
            {
                return FormatHelper.NOT_DEFINED;
            }

            if (double.IsPositiveInfinity(value))
            {
                return "+∞";
            }

            if (double.IsNegativeInfinity(value))
            {
                return "-∞";
            }

            var decimals = string.Empty;
            for (int i = 0; i < decimalPlaces; i++)
            {
                decimals += "#";
            }

            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:0." + decimals + "}", value);
        }

        /// <summary>
        /// A part within 1e-13 of zero (see AreEqual) is left out. A value with only one part uses
        /// longDecimalPlaces, and a value with both parts uses shortDecimalPlaces for each.
        /// Examples: 0+1i gives "i", 0-2.5i gives "-2.5i", and 3+0i gives "3".
        /// </summary>
        public static string FormatRectangular(Complex complex, int longDecimalPlaces = 10, int maxLength = 17, int shortDecimalPlaces = 7)
        {
            if (AreEqual(complex.Real, 0d))
            {
                if (AreEqual(complex.Imaginary, 1d))
                {
                    return "i";
                }

                if (AreEqual(complex.Imaginary, -1d))
                {
                    return "-i";
                }

                return FormatNumber(complex.Imaginary, longDecimalPlaces, maxLength) + "i";
            }

            if (AreEqual(complex.Imaginary, 0d))
            {
                return FormatNumber(complex.Real, longDecimalPlaces, maxLength);
            }

            // Only a positive imaginary part needs an explicit "+". A negative one already carries
            // its "-", so 1.5-2i becomes "1.5" followed by "-2i".
            if (complex.Imaginary > 0)
            {
                return string.Format("{0}+{1}i", FormatHelper.FormatNumber(complex.Real, shortDecimalPlaces, 12), FormatHelper.FormatNumber(complex.Imaginary, shortDecimalPlaces, 12));
            }
            else
            {
                return string.Format("{0}{1}i", FormatHelper.FormatNumber(complex.Real, shortDecimalPlaces, 12), FormatHelper.FormatNumber(complex.Imaginary, shortDecimalPlaces, 12));
            }
        }

        /// <summary>
        /// Complex.Phase is in radians and is converted to degrees. Example: 1+1i has magnitude
        /// about 1.41421356 and phase π/4, which gives "1.4142136∠45°".
        /// </summary>
        public static string FormatPolar(Complex complex, int magnitudeDecimalPlaces = 7, int phaseDecimalPlaces = 5)
        {
            return FormatHelper.FormatNumber(complex.Magnitude, magnitudeDecimalPlaces, 12) + "∠" +
                FormatHelper.FormatNumber(RadianToDegree(complex.Phase), phaseDecimalPlaces, 12) + "°";
        }

        /// <summary>
        /// The tolerance is absolute, not relative. Any two values at most 1e-13 apart count as
        /// equal whatever their size, so very small non-zero parts are treated as zero.
        /// </summary>
        static bool AreEqual(double x, double y)
        {
            double epsilon = 1e-13;
            return Math.Abs(x - y) <= epsilon;
        }

        static double RadianToDegree(double radian)
        {
            return radian * (180 / Math.PI);
        }

        static double DegreeToRadian(double angle)
        {
            return Math.PI * angle / 180.0;
        }

        /// <summary>
        /// The approximated flag comes from the value. Only a double with no fractional part gets
        /// "=": 2.0 gives "=2", while 2.5 gives "≈2.5". Complex and string values always get "≈".
        /// </summary>
        public static string GetFormattedValue(object value)
        {

            return FormatHelper.GetFormattedValue(value, null, !(((value is double) && (((double)value) == Math.Floor((double)value)))), false);
        }

        public static string GetFormattedValue(object value, string variable)
        {
            return FormatHelper.GetFormattedValue(value, variable, !(((value is double) && (((double)value) == Math.Floor((double)value)))), false);
        }

        public static string GetFormattedValue(object value, bool approximated)
        {
            return FormatHelper.GetFormattedValue(value, null, approximated, false);
        }

        /// <summary>
        /// Uses the same whole-number rule as the one-argument overload, and places "±" right after
        /// the sign.
        /// </summary>
        public static string GetFormattedValueWithPlusMinus(object value, string variable)
        {

            return FormatHelper.GetFormattedValue(value, variable, !(((value is double) && (((double)value) == Math.Floor((double)value)))), true);
        }

        /// <summary>
        /// Returns a formatted string with the given value.
        /// </summary>
        /// <param name="value">the value.</param>
        /// <param name="variable">the variable for the value.</param>
        /// <param name="approximated">true if the value is approximated, otherwise; false.</param>
        /// <returns>a formatted string with the given value.</returns>
        public static string GetFormattedValue(object value, string variable, bool approximated, bool plusMinus = false)
        {
            // NaN and infinite doubles always use "=" and never get "±", whatever approximated and
            // plusMinus say. Positive infinity shows as "∞" here but as "+∞" in FormatNumber.
            char equalsign = approximated ? FormatHelper.AlmostEqual : '=';
            // With a null variable the text starts directly with the sign, for example "≈0.33333".
            if (variable == null) variable = string.Empty;
            string strPlusMinus = plusMinus ? "±" : string.Empty;

            if (value is double)
            {
                double dValue = (double)value;
                if (double.IsNaN(dValue))
                {
                    return variable + "=" + FormatHelper.NOT_DEFINED;
                }

                if (double.IsPositiveInfinity(dValue))
                {
                    return variable + "=∞";
                }

                if (double.IsNegativeInfinity(dValue))
                {
                    return variable + "=-∞";
                }

                // Shows up to five decimals with trailing zeros dropped: GetFormattedValue(1/3.0,
                // "x", true) gives "x≈0.33333".
                return variable + equalsign + strPlusMinus + string.Format(CultureInfo.InvariantCulture, "{0:0.#####}", dValue);
            }
            else if (value is Complex)
            {
                // Complex values use five decimals whether they have one part or both.
                return variable + equalsign + strPlusMinus + FormatHelper.FormatRectangular((Complex)value, 5, 15, 5);
            }
            else if (value is string)
            {
                return variable + equalsign + strPlusMinus + (string)value;
            }
            else
            {
                // Any other type, and a null value, gives "n.A." with a plain "=".
                return variable + "=" + "n.A.";
            }
        }

        /// <summary>
        /// The subscript digits ₀ to ₉ are consecutive code points. Adding the digit's offset from
        /// '0' to '₀' therefore maps '3' to '₃'. Every other character is returned unchanged.
        /// </summary>
        public static char GetSubscript(char c)
        {
            if (c >= '0' && c <= '9')
            {
                var index = '₀';
                var newSubscript = (char)(index + (c - '0'));
                return newSubscript;
            }

            return c;

        }

        /// <summary>
        /// Example: "x12" becomes "x₁₂". A null string throws in the foreach.
        /// </summary>
        public static string GetSubscriptString(string valueString)
        {
            var result = String.Empty;
            foreach (var item in valueString)
            {
                result += FormatHelper.GetSubscript(item).ToString();
            }

            return result;
        }
    }
}
