/*
 * Turns list numbering settings read from a Word document into WPF list marker styles, and writes
 * list item counters as text. GetMarkerStyle maps a NumberingFormat, plus the level text character
 * when the format is a bullet, to a TextMarkerStyle. FormatNumber takes such a style and a counter
 * and sends it to the letter or Roman helpers, or else falls back to invariant decimal digits. The
 * methods share only the static lookup tables, which are never changed, so no call order is
 * needed.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace App.Documents
{
    /// <summary>
    /// Misc support.
    /// </summary>
    internal static class NumberingConverter
    {
        /// <summary>
        /// Returns <paramref name="value"/> as a string.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="style"></param>
        /// <returns></returns>
        public static string FormatNumber(int value, TextMarkerStyle style)
        {
            // Only the two letter styles and the two Roman styles get special text; every other
            // style, Disc, Box and None included, falls to the decimal branch.
            switch (style)
            {
                case TextMarkerStyle.LowerLatin:
                    // The letter helper is zero-based, so a counter of 1 becomes index 0 and gives
                    // "a", and a counter of 27 becomes 26 and gives "aa".
                    return NumberingConverter.ToStringLatin(value - 1, true);

                case TextMarkerStyle.LowerRoman:
                    return NumberingConverter.ToStringRoman(value, true);

                case TextMarkerStyle.UpperRoman:
                    return NumberingConverter.ToStringRoman(value, false);

                case TextMarkerStyle.UpperLatin:
                    return NumberingConverter.ToStringLatin(value - 1, false);

                // The invariant culture keeps the digits independent of the current thread's
                // culture settings.
                default:
                    return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// Returns the marker style for a numbering format and level text.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="text"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static TextMarkerStyle GetMarkerStyle(NumberingFormat value, LevelText text)
        {
            // None is returned when the format element is null, has no value, or its value is
            // None.
            var result = TextMarkerStyle.None;
            if (value != null && value.Val != null && value.Val.Value != NumberFormatValues.None)
            {
                switch (value.Val.Value)
                {
                    // All of these decimal variants collapse to the single Decimal marker style.
                    case NumberFormatValues.Decimal:
                    case NumberFormatValues.DecimalFullWidth:
                    case NumberFormatValues.DecimalHalfWidth:
                    case NumberFormatValues.DecimalEnclosedCircle:
                    case NumberFormatValues.DecimalFullWidth2:
                    case NumberFormatValues.DecimalZero:
                    case NumberFormatValues.DecimalEnclosedFullstop:
                    case NumberFormatValues.DecimalEnclosedParen:
                    case NumberFormatValues.DecimalEnclosedCircleChinese:
                        result = TextMarkerStyle.Decimal;
                        break;

                    case NumberFormatValues.LowerRoman:
                        result = TextMarkerStyle.LowerRoman;
                        break;

                    case NumberFormatValues.UpperRoman:
                        result = TextMarkerStyle.UpperRoman;
                        break;

                    case NumberFormatValues.LowerLetter:
                        result = TextMarkerStyle.LowerLatin;
                        break;

                    case NumberFormatValues.UpperLetter:
                        result = TextMarkerStyle.UpperLatin;
                        break;

                    // A bullet starts as Disc and changes only when the level text exists, has a
                    // value, and matches one of the characters checked below.
                    case NumberFormatValues.Bullet:
                        result = TextMarkerStyle.Disc;
                        if (text != null)
                        {
                            if (text.Val != null)
                            {
                                if (text.Val.HasValue)
                                {
                                    switch (text.Val.Value)
                                    {
                                        case "\uf06e":
                                            result = TextMarkerStyle.Circle;
                                            break;

                                        default:
                                            // Only a one-character level text is looked up by its
                                            // code; longer text, or a character not listed, leaves
                                            // the result as Disc.
                                            if (text.Val.Value.Length == 1)
                                            {
                                                // Convert.ToInt32 on a char gives its UTF-16 code
                                                // unit as an integer, which is what the case labels
                                                // are compared with.
                                                var index = Convert.ToInt32(text.Val.Value[0]);
                                                switch (index)
                                                {
                                                    case 61549:
                                                    case 61601:
                                                    case 61602:
                                                    case 61603:
                                                    case 61606:
                                                        result = TextMarkerStyle.Circle;
                                                        break;

                                                    case 61550:
                                                    case 61600:
                                                    case 61607:
                                                        result = TextMarkerStyle.Box;
                                                        break;

                                                    case 61551:
                                                    case 61552:
                                                    case 61553:
                                                    case 61554:
                                                    case 61567:
                                                    case 61608:
                                                    case 61689:
                                                    case 61690:
                                                        result = TextMarkerStyle.Square;
                                                        break;
                                                }
                                            }

                                            break;
                                    }
                                }
                            }
                        }

                        break;

                    // Any other format that is not None is shown as a Disc bullet instead of a
                    // number.
                    default:
                        result = TextMarkerStyle.Disc;
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns <paramref name="value"/> as a string in Latin letters.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="lower"></param>
        /// <returns></returns>
        private static string ToStringLatin(int value, bool lower)
        {
            var result = string.Empty;
            // The recursion splits the value into a higher-order part (count) and the last letter
            // (index), with 26 letters per step; the higher-order letters start again at 'a', so
            // 26 gives "aa".
            var count = value / NumberingConverter.Latin.Length;
            // With 26 letters, index is always between 0 and 25 for a value of zero or more.
            var index = value % Latin.Length;
            if (count != 0)
            {
                // count is reduced by one because the higher-order letter is also zero-based: 27
                // gives count 1 and index 1, the call on 0 gives "a", and the call on 1 gives "b",
                // so the result is "ab"; 702 gives count 27 and index 0, which yields "aa" + "a" =
                // "aaa".
                return NumberingConverter.ToStringLatin(count - 1, lower) + NumberingConverter.ToStringLatin(index, lower);
            }

            // result is always empty at this point; appending the character to it turns the single
            // letter into a string.
            return result + (lower ? char.ToLower(Latin[index], CultureInfo.InvariantCulture) : Latin[index]);
        }

        /// <summary>
        /// Returns <paramref name="value"/> as a string in Roman numerals.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="lower"></param>
        /// <returns></returns>
        [SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "NONSENSE.")]
        private static string ToStringRoman(int value, bool lower)
        {
            // Zero and negative numbers have no Roman form, so they come back as plain decimal
            // text.
            if (value == 0)
            {
                return "0";
            }

            if (value < 0)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            // Values above 3999 are also returned as decimal digits rather than built from the
            // table.
            if (value > 3999)
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }

            var result = new System.Text.StringBuilder();
            var index = 0;
            // This greedy pass walks RomanDigit from largest to smallest and appends the matching
            // Roman entry each time that value still fits, so both tables must stay aligned index
            // for index. Tracing 1994: M leaves 994, CM leaves 94, XC leaves 4 and IV leaves 0,
            // giving "MCMXCIV".
            while (index < NumberingConverter.RomanDigit.Length)
            {
                while (value >= NumberingConverter.RomanDigit[index])
                {
                    value -= NumberingConverter.RomanDigit[index];
                    result.Append(NumberingConverter.Roman[index]);
                }

                index++;
            }

            // The Roman table holds only capitals, so the lower-case form is made by lowering the
            // whole finished string.
            return lower ? result.ToString().ToLowerInvariant() : result.ToString();
        }

        /// <summary>
        /// Table of numeric values.
        /// </summary>
        private static int[] RomanDigit = new int[] { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };

        /// <summary>
        /// Table of Roman numerals.
        /// </summary>
        private static string[] Roman = new string[] { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

        /// <summary>
        /// Table of Latin letters.
        /// </summary>
        private static string Latin = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    }
}
