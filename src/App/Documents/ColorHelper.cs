using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using Wordprocessing = DocumentFormat.OpenXml.Wordprocessing;

namespace App.Documents
{
    /// <summary>
    /// Support for conversion of Open XML units in units WPF.
    /// </summary>
    internal static class ColorHelper
    {
        /// <summary>
        /// Factor converting points to device-independent pixels.
        /// </summary>
        private static double delta = 4.0 / 3.0;

        /// <summary>
        /// Returns the factor that converts points to device-independent pixels.
        /// </summary>
        /// <returns></returns>
        public static double GetPointFactor()
        {
            // 4/3 converts points to device-independent pixels, since 1 pt is 1/72 inch and 1 DIP
            // is 1/96 inch.
            return delta;
        }

        /// <summary>
        /// Converts an Open XML size in half-points to device-independent pixels.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double HalfPointsToPixels(string value)
        {
            // Size values are in half-points. Example: "24" gives 12 pt, times 4/3, which is 16
            // DIP.
            var points = (Convert.ToDouble(value, CultureInfo.InvariantCulture) / 2.0);
            return points * GetPointFactor();
        }

        /// <summary>
        /// Converts an Open XML language tag to a WPF XmlLanguage.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static XmlLanguage ParseXmlLanguage(string value)
        {
            try
            {
                // An unparseable language tag yields null, not an exception. Any other exception
                // type still propagates.
                return new XmlLanguageConverter().ConvertFromInvariantString(value) as XmlLanguage;
            }
            catch (ArgumentException)
            {
                return null;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        /// <summary>
        /// Converts an Open XML number to a double.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static double ParseDouble(string value)
        {
            // Parsing uses the invariant culture, so "1.5" reads the same on every machine locale.
            // Bad input throws.
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts an Open XML number to an integer.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int ParseInt(string value)
        {
            return Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Converts an Open XML RGB colour value to a WPF colour.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static Color ParseColor(string value)
        {
            // A missing colour value means opaque black.
            if (string.IsNullOrEmpty(value))
            {
                return new Color()
                {
                    A = 0xff,
                    R = 0x00,
                    G = 0x00,
                    B = 0x00,
                };
            }
            else if (!value.StartsWith("#", StringComparison.Ordinal))
            {
                // A value without "#" is read as bare hex RRGGBB. Example: "FF8000" gives R=255,
                // G=128, B=0. Alpha is always forced to 255.
                var rgb = Convert.ToUInt32(value, 16);
                return new Color()
                {
                    A = 0xff,
                    R = (byte)((rgb >> 16) & 0xff),
                    G = (byte)((rgb >> 8) & 0xff),
                    B = (byte)((rgb >> 0) & 0xff),
                };
            }
            else
            {
                // A value with "#" goes through the WPF ColorConverter, which also accepts alpha
                // forms such as #AARRGGBB.
                return (Color)ColorConverter.ConvertFromString(value);
            }
        }

        /// <summary>
        /// Converts a WPF colour to HSL.
        /// </summary>
        /// <param name="color"></param>
        /// <returns></returns>
        public static HslColor ToHsl(Color color)
        {
            var r = color.R / (double)255;
            var g = color.G / (double)255;
            var b = color.B / (double)255;

            var max = Math.Max(r, Math.Max(g, b));
            var min = Math.Min(r, Math.Min(g, b));

            double h = 0;
            double s = 0;
            var l = (max + min) / 2;
            // Grey shades (max equal to min) keep hue and saturation at 0, which avoids dividing
            // by d = 0.
            if (max != min)
            {
                var d = max - min;
                // The saturation denominator depends on whether lightness is above or below the
                // midpoint.
                s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
                if (r == max)
                {
                    h = (g - b) / d;
                }
                else if (g == max)
                {
                    h = 2 + ((b - r) / d);
                }
                else
                {
                    h = 4 + ((r - g) / d);
                }

                // The hue sector (0 to 6) is turned into degrees, and negative results from the
                // red sector wrap into 0 to 360.
                h *= 60;
                if (h < 0)
                {
                    h += 360;
                }
            }

            h /= 360;

            var hsl = new HslColor();
            // All three channels are stored on a 0 to 255 scale and clamped. FromHsl divides by
            // 255 again.
            hsl.SetHue(Math.Max(0, Math.Min(h * 255, 255)));
            hsl.SetSaturation(Math.Max(0, Math.Min(s * 255, 255)));
            hsl.SetLightness(Math.Max(0, Math.Min(l * 255, 255)));
            return hsl;
        }

        /// <summary>
        /// Converts an HSL colour to a WPF colour.
        /// </summary>
        /// <param name="hsl"></param>
        /// <returns></returns>
        public static Color FromHsl(HslColor hsl)
        {
            // This undoes the 0 to 255 scaling from ToHsl: hue goes back to degrees, and
            // saturation and lightness go back to 0 to 1.
            var h = hsl.GetHue() / 255 * 360;
            var s = hsl.GetSaturation() / 255;
            var l = hsl.GetLightness() / 255;

            double r, g, b;
            if (s == 0)
            {
                r = g = b = l; // achromatic
            }
            else
            {
                var q = l < 0.5 ? l * (1 + s) : l + s - (l * s);
                var p = (2 * l) - q;
                // Red and blue are sampled 120 degrees either side of the hue. HueToRgb wraps the
                // result back into 0 to 360.
                r = HueToRgb(p, q, h + 120);
                g = HueToRgb(p, q, h);
                b = HueToRgb(p, q, h - 120);
            }

            return new Color()
            {
                A = 0xff,
                R = (byte)Math.Max(0, Math.Min(r * 255, 255)),
                G = (byte)Math.Max(0, Math.Min(g * 255, 255)),
                B = (byte)Math.Max(0, Math.Min(b * 255, 255)),
            };
        }

        /// <summary>
        /// Limits a value to a range.
        /// </summary>
        /// <param name="value1"></param>
        /// <param name="value2"></param>
        /// <param name="value3"></param>
        /// <returns></returns>
        public static double Clamp(double value1, double value2, double value3)
        {
            // Returns value2 limited to the range value1 to value3. value1 must not exceed value3,
            // or the lower bound wins.
            if (value2 < value1)
            {
                return value1;
            }

            if (value2 > value3)
            {
                return value3;
            }

            return value2;
        }

        /// <summary>
        /// Returns one RGB channel for a hue.
        /// </summary>
        /// <param name="imin"></param>
        /// <param name="imax"></param>
        /// <param name="hue"></param>
        /// <returns></returns>
        private static double HueToRgb(double imin, double imax, double hue)
        {
            // A single wrap is applied, so hue must lie within -360 to 720. FromHsl passes values
            // up to 480 and down to -120.
            if (hue < 0)
            {
                hue += 360;
            }
            else if (hue >= 360)
            {
                hue -= 360;
            }

            // This is a piecewise ramp: rising over 0 to 60, flat at imax up to 180, falling over
            // 180 to 240, and imin after that.
            if (hue < 60)
            {
                return imin + ((imax - imin) * hue / 60);
            }

            if (hue < 180)
            {
                return imax;
            }

            if (hue < 240)
            {
                return imin + ((imax - imin) * (240 - hue) / 60);
            }

            return imin;
        }

        /// <summary>
        /// An HSL colour.
        /// </summary>
        internal struct HslColor
        {
            /// <summary>
            /// Hue.
            /// </summary>
            private double hue;

            /// <summary>
            /// Saturation.
            /// </summary>
            private double saturation;

            /// <summary>
            /// Lightness.
            /// </summary>
            private double luminance;

            /// <summary>
            /// Returns the hue.
            /// </summary>
            public double GetHue()
            {
                return this.hue;
            }

            /// <summary>
            /// Sets the hue.
            /// </summary>
            public void SetHue(double value)
            {
                this.hue = value;
            }

            /// <summary>
            /// Returns the saturation.
            /// </summary>
            public double GetSaturation()
            {
                return this.saturation;
            }

            /// <summary>
            /// Sets the saturation.
            /// </summary>
            public void SetSaturation(double value)
            {
                this.saturation = value;
            }

            /// <summary>
            /// Returns the lightness.
            /// </summary>
            public double GetLightness()
            {
                return this.luminance;
            }

            /// <summary>
            /// Sets the lightness.
            /// </summary>
            public void SetLightness(double value)
            {
                this.luminance = value;
            }

            /// <summary>
            /// Scales the values.
            /// </summary>
            public void ScaleChannels(bool doubles)
            {
                // true multiplies all three channels by 255, and false divides them by 255.
                // Calling it twice with the same flag compounds the scaling.
                if (doubles)
                {
                    this.hue *= 255;
                    this.saturation *= 255;
                    this.luminance *= 255;
                }
                else
                {
                    this.hue /= 255;
                    this.saturation /= 255;
                    this.luminance /= 255;
                }
            }
        }
    }
}
