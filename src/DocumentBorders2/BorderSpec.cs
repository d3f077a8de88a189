/*
 * Turns a Wordprocessing border element into a value holding a brush, line width, spacing and
 * style, and orders two such values. Parse reads the style and returns an empty spec for Nil or
 * None. Otherwise it hands off to ResolveColorBrush, which fills width and space through
 * GetBorderWidth and the point factor, and takes the color from the document theme before the
 * plain color attribute. Compare ranks specs by style, then by brush color.
 */
using App.Documents;
using App.FlowLists;
using App.PictureConversion;
using BorderStyle = DocumentFormat.OpenXml.Wordprocessing.BorderValues;
using MediaBrush = System.Windows.Media.Brush;

namespace DocumentBorders2
{
    internal sealed class BorderSpec
    {
        /// <summary>
        /// Null when the style is Nil or None, or when neither a theme color nor a Color attribute
        /// resolved.
        /// </summary>
        private MediaBrush brush;

        /// <summary>
        /// Size converted by GetBorderWidth; zero when Size is absent.
        /// </summary>
        private double width;

        private double space;

        private BorderStyle style;

        public BorderSpec(MediaBrush brush, double width, double space, BorderStyle style)
        {
            this.brush = brush;
            this.width = width;
            this.space = space;
            this.style = style;
        }

        public static double Tolerance
        {
            get { return 1E-12; }
        }

        public MediaBrush Brush
        {
            get { return this.brush; }
        }

        public double Width
        {
            get { return this.width; }
        }

        public double Space
        {
            get { return this.space; }
        }

        public bool HasVisibleLine
        {
            // True only for Nil or None styles, which is also what Parse produces when Val is
            // missing.
            get { return this.style == BorderStyle.Nil || this.style == BorderStyle.None; }
        }

        public static bool IsAbsentOrVisible(BorderSpec spec)
        {
            if (spec == null)
            {
                // A missing spec gets the same answer as one with a Nil or None style.
                return true;
            }

            return spec.HasVisibleLine;
        }

        public static MediaBrush ResolveColorBrush(DocumentFormat.OpenXml.Wordprocessing.BorderType border, DocxDocumentLoader document, out double width, out double space)
        {
            width = 0.0;
            space = 0.0;
            MediaBrush result = null;
            // GetBorderWidth reads Val.Value without a check, so it is only called when Val is
            // set.
            if (border.Val != null && border.Val.HasValue)
            {
                width = BorderSpec.GetBorderWidth(border);
            }

            if (border.Space != null && border.Space.HasValue)
            {
                // Space is scaled by the same point factor as the width, but without the division
                // by eight.
                space = (double)border.Space.Value * ColorHelper.GetPointFactor();
            }

            var hasColor = false;
            System.Windows.Media.Color color = default(System.Windows.Media.Color);
            // Theme colors take priority over the plain Color attribute; the loop takes the first
            // scheme entry whose local name maps to the same theme color.
            if (border.ThemeColor != null && border.ThemeColor.HasValue)
            {
                var themePart = document.GetWordDocument().MainDocumentPart.ThemePart;
                if (themePart != null && themePart.Theme != null && themePart.Theme.ThemeElements != null &&
                    themePart.Theme.ThemeElements.ColorScheme != null)
                {
                    var value = document.MapThemeColor(border.ThemeColor.Value);
                    foreach (var openXmlElement in themePart.Theme.ThemeElements.ColorScheme.Elements())
                    {
                        var item = openXmlElement as DocumentFormat.OpenXml.Drawing.Color2Type;
                        if (item != null && WordStyleConverter.ParseThemeColor(item.LocalName) == value)
                        {
                            if (item.RgbColorModelHex == null || item.RgbColorModelHex.Val == null ||
                                !item.RgbColorModelHex.Val.HasValue)
                            {
                                // A matching entry without an RGB value ends the search with
                                // hasColor still false, so the Color attribute below is used
                                // instead.
                                break;
                            }

                            hasColor = true;
                            color = WordStyleConverter.ApplyTintShade(item.RgbColorModelHex.Val, border.ThemeShade, border.ThemeTint);
                            break;
                        }
                    }
                }
            }

            if (!hasColor && border.Color != null && border.Color.HasValue)
            {
                // A value equal to DisplayStrings.AutoColor is passed to ParseColor as null
                // instead of as its text.
                color = string.CompareOrdinal(border.Color.Value, DisplayStrings.AutoColor) != 0
                    ? ColorHelper.ParseColor(border.Color.Value)
                    : ColorHelper.ParseColor(null);
                hasColor = true;
            }

            // With neither source the result stays null, while width and space are still returned
            // through the out parameters.
            if (hasColor)
            {
                result = new System.Windows.Media.SolidColorBrush(color);
            }

            return result;
        }

        public static BorderSpec Parse(DocumentFormat.OpenXml.Wordprocessing.BorderType border, DocxDocumentLoader document)
        {
            BorderStyle borderValues;
            if (border.Val != null && border.Val.HasValue)
            {
                borderValues = border.Val.Value;
            }
            else
            {
                // A border with no Val is treated as Nil.
                borderValues = BorderStyle.Nil;
            }

            if (borderValues == BorderStyle.Nil || borderValues == BorderStyle.None)
            {
                // Nil and None skip color and width resolution entirely.
                return new BorderSpec(null, 0.0, 0.0, borderValues);
            }

            double borderWidth;
            double borderSpace;
            var brush = BorderSpec.ResolveColorBrush(border, document, out borderWidth, out borderSpace);
            return new BorderSpec(brush, borderWidth, borderSpace, borderValues);
        }

        public static int Compare(BorderSpec first, BorderSpec second)
        {
            // Specs with a Nil or None style rank above all others and equal to each other; a Nil
            // spec against a Single spec returns 1.
            if (first.HasVisibleLine || second.HasVisibleLine)
            {
                if (first.HasVisibleLine && second.HasVisibleLine)
                {
                    return 0;
                }

                return second.HasVisibleLine ? -1 : 1;
            }

            // Otherwise the higher numeric style value ranks higher.
            if ((int)first.style < (int)second.style)
            {
                return -1;
            }

            if ((int)first.style > (int)second.style)
            {
                return 1;
            }

            var firstBrush = first.Brush as System.Windows.Media.SolidColorBrush;
            if (firstBrush == null)
            {
                // A first brush that is not a SolidColorBrush, null included, ranks higher before
                // the second brush is inspected.
                return 1;
            }

            var secondBrush = second.Brush as System.Windows.Media.SolidColorBrush;
            if (secondBrush == null)
            {
                return -1;
            }

            // This check includes alpha, but the weights below do not, so colors differing only in
            // alpha pass every tie-break and end at 0.
            if (firstBrush.Color == secondBrush.Color)
            {
                return 0;
            }

            var firstColor = firstBrush.Color;
            // Green counts twice: pure red (255,0,0) weighs 255 and pure green (0,255,0) weighs
            // 510, so red against green returns -1.
            var firstWeight = firstColor.R + firstColor.B + 2 * firstColor.G;
            var secondColor = secondBrush.Color;
            var secondWeight = secondColor.R + secondColor.B + 2 * secondColor.G;
            if (firstWeight < secondWeight)
            {
                return -1;
            }

            if (firstWeight > secondWeight)
            {
                return 1;
            }

            // Ties are broken by dropping red, then by green alone.
            var firstBlueGreen = firstColor.B + 2 * firstColor.G;
            var secondBlueGreen = secondColor.B + 2 * secondColor.G;
            if (firstBlueGreen < secondBlueGreen)
            {
                return -1;
            }

            if (firstBlueGreen > secondBlueGreen)
            {
                return 1;
            }

            int firstGreen = firstColor.G;
            int secondGreen = secondColor.G;
            if (firstGreen < secondGreen)
            {
                return -1;
            }

            if (firstGreen > secondGreen)
            {
                return 1;
            }

            return 0;
        }

        private static double GetBorderWidth(DocumentFormat.OpenXml.Wordprocessing.BorderType border)
        {
            switch (border.Val.Value)
            {
                case BorderStyle.Nil:
                case BorderStyle.None:
                    return 0.0;
                case BorderStyle.Single:
                case BorderStyle.Thick:
                case BorderStyle.Double:
                case BorderStyle.Dotted:
                case BorderStyle.Dashed:
                case BorderStyle.DotDash:
                case BorderStyle.DotDotDash:
                case BorderStyle.Triple:
                case BorderStyle.ThinThickSmallGap:
                case BorderStyle.ThickThinSmallGap:
                case BorderStyle.ThinThickThinSmallGap:
                case BorderStyle.ThinThickMediumGap:
                case BorderStyle.ThickThinMediumGap:
                case BorderStyle.ThinThickThinMediumGap:
                case BorderStyle.ThinThickLargeGap:
                case BorderStyle.ThickThinLargeGap:
                case BorderStyle.ThinThickThinLargeGap:
                case BorderStyle.Wave:
                case BorderStyle.DoubleWave:
                case BorderStyle.DashSmallGap:
                case BorderStyle.DashDotStroked:
                case BorderStyle.ThreeDEmboss:
                case BorderStyle.ThreeDEngrave:
                    if (border.Size != null && border.Size.HasValue)
                    {
                        // For these line styles Size is in eighths, clamped to 2..96: Size 4 gives
                        // 0.5 times the point factor, and Size 1 is raised to 2, giving 0.25.
                        return ColorHelper.Clamp(2.0, border.Size.Value, 96.0) / 8.0 * ColorHelper.GetPointFactor();
                    }

                    return 0.0;
                default:
                    if (border.Size != null && border.Size.HasValue)
                    {
                        // Other styles clamp Size to 1..31 with no division by eight, so Size 40
                        // gives 31 times the point factor.
                        return ColorHelper.Clamp(1.0, border.Size.Value, 31.0) * ColorHelper.GetPointFactor();
                    }

                    return 0.0;
            }
        }
    }
}
