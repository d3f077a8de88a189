/*
 * Converts WordprocessingML run colors, shading and highlights into WPF brushes, and for font
 * color, shading and highlight adds Foreground or Background setters to a ResolvedStyle. A theme
 * color is resolved in three steps: the loader maps the theme color value, the theme part's color
 * scheme is searched for the entry whose local name ParseThemeColor turns into that value, and
 * that entry's RGB is adjusted by ApplyTintShade. When no usable theme entry is found, the literal
 * hex value is parsed with ColorHelper instead. Shading can also fall back to GetSystemColor when
 * a scheme entry holds a system color. The only shared state is the name table that
 * ParseThemeColor builds once and then reuses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Shapes;
using App.Documents;
using StringLookup;
using App.FlowLists;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

namespace App.PictureConversion
{
    /// <summary>
    /// Handles font colors, shadings and highlights.
    /// </summary>
    static class WordStyleConverter
    {
        /// <summary>
        /// Cache of lower-case scheme element names to theme color values, null until the first
        /// ParseThemeColor call fills it and then reused for every later lookup.
        /// </summary>
        private static Dictionary<string, ThemeColorValues> themeColorNames;

        /// <summary>
        /// Maps font color to the foreground property.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
        public static System.Windows.Media.Brush CreateFontColorBrush(Color color, ResolvedStyle style, DocxDocumentLoader loader)
        {
            // Holds the brush that is both returned and stored in a new setter, so the caller and
            // the style share one instance.
            System.Windows.Media.Brush brush = null;
            // Starts as the all-zero ARGB struct value, which is what the auto and the no-value
            // paths turn into a brush.
            System.Windows.Media.Color mediaColor = new System.Windows.Media.Color();
            // if value is auto, replace the foreground setter with a local one
            if ((object)color.Val != null && color.Val.HasValue && string.CompareOrdinal(color.Val.Value, DisplayStrings.AutoColor) == 0)
            {
                // Removes whatever foreground setter the style already holds before the auto
                // setter is added, so the style keeps one foreground entry instead of two.
                style.RemoveSetter(
                    style.FindSetter(System.Windows.Documents.TextElement.ForegroundProperty),
                    false
                );

                // The assignment inside the argument lets the same brush instance go into the
                // setter and be returned below.
                style.Setters.Add(ElementSetter.Create(
                    System.Windows.Documents.TextElement.ForegroundProperty,
                    brush = new System.Windows.Media.SolidColorBrush(mediaColor),
                    true));

                // Returns early, so theme and literal values on the same color element are ignored
                // when the value is auto.
                return brush;
            }

            // Theme colors are adjusted using Shade or Tint values
            bool isThemeColor = false;
            // The theme lookup is attempted before the literal value, so a theme color wins
            // whenever the scheme holds a matching RGB entry.
            if ((object)color.ThemeColor != null && color.ThemeColor.HasValue)
            {
                // Every step from the theme part down to the color scheme is null-checked below,
                // because a document may have no theme part at all.
                var themePart = loader.GetWordDocument().MainDocumentPart.ThemePart;
                if ((object)themePart != null && (object)themePart.Theme != null && (object)themePart.Theme.ThemeElements != null && (object)themePart.Theme.ThemeElements.ColorScheme != null)
                {
                    // The loader may remap the requested theme color before it is compared with
                    // the scheme entries.
                    var themeColor = loader.MapThemeColor(color.ThemeColor.Value);
                    // Scheme children are walked in document order, and the first entry whose
                    // local name maps to the same theme value decides the result.
                    foreach (DocumentFormat.OpenXml.Drawing.Color2Type type in themePart.Theme.ThemeElements.ColorScheme.Elements<DocumentFormat.OpenXml.Drawing.Color2Type>())
                    {
                        if (type != null && ParseThemeColor(type.LocalName) == themeColor)
                        {
                            // A matching entry with no RGB value ends the search without a theme
                            // color, so the literal value is used instead.
                            if (type.RgbColorModelHex == null || type.RgbColorModelHex.Val == null || !type.RgbColorModelHex.Val.HasValue)
                            {
                                break;
                            }
                            else
                            {
                                isThemeColor = true;
                                // Shade and tint are applied only to the theme RGB, never to a
                                // literal value; for example RGB 4F81BD with shade BF becomes
                                // darker by the factor 191/255.
                                mediaColor = WordStyleConverter.ApplyTintShade(type.RgbColorModelHex.Val, color.ThemeShade, color.ThemeTint);
                                break;
                            }
                        }
                    }
                }
            }

            // Reached when there is no theme color, no theme part, no matching scheme entry, or a
            // match without RGB.
            if (!isThemeColor)
            {
                if ((object)color.Val == null || !color.Val.HasValue)
                {
                    // With neither a theme color nor a value, a brush of the default color is
                    // returned and no setter is added, so the style is left unchanged.
                    return new System.Windows.Media.SolidColorBrush(mediaColor);
                }

                mediaColor = ColorHelper.ParseColor(color.Val.Value);
            }

            // This setter is added without removing an existing foreground setter, unlike the auto
            // path above.
            style.Setters.Add(ElementSetter.Create(
                System.Windows.Documents.TextElement.ForegroundProperty,
                brush = new System.Windows.Media.SolidColorBrush(mediaColor)));
            return brush;
        }

        /// <summary>
        /// Maps shading to the background property.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
        public static void ApplyShading(Shading shading, ResolvedStyle style, DocxDocumentLoader loader)
        {
            // Set only once a fill color has really been resolved; the fill literal is consulted
            // only while it stays false.
            bool hasFill = false;
            // Remembers a system color found on the matching scheme entry, used only if the fill
            // literal turns out to be auto.
            DocumentFormat.OpenXml.Drawing.SystemColor systemColor = null;
            System.Windows.Media.Color fillColor = new System.Windows.Media.Color();

            if ((object)shading.ThemeFill != null && shading.ThemeFill.HasValue)
            {
                var fillThemePart = loader.GetWordDocument().MainDocumentPart.ThemePart;
                if ((object)fillThemePart != null && (object)fillThemePart.Theme != null && (object)fillThemePart.Theme.ThemeElements != null && (object)fillThemePart.Theme.ThemeElements.ColorScheme != null)
                {
                    var themeFill = loader.MapThemeColor(shading.ThemeFill.Value);
                    foreach (DocumentFormat.OpenXml.Drawing.Color2Type schemeColor in fillThemePart.Theme.ThemeElements.ColorScheme.Elements<DocumentFormat.OpenXml.Drawing.Color2Type>())
                    {
                        if (schemeColor != null && ParseThemeColor(schemeColor.LocalName) == themeFill)
                        {
                            // An entry may carry an RGB value, a system color, or both; its RGB is
                            // taken here, while its system color is stored below either way.
                            if (schemeColor.RgbColorModelHex != null && schemeColor.RgbColorModelHex.Val != null && schemeColor.RgbColorModelHex.Val.HasValue)
                            {
                                // Theme colors represented with system color are not adjusted using Shade or Tint attributes
                                hasFill = true;
                                fillColor = WordStyleConverter.ApplyTintShade(schemeColor.RgbColorModelHex.Val, shading.ThemeFillShade, shading.ThemeFillTint);
                            }

                            // Without a system color the search simply ends; with one, it is kept
                            // for the auto fallback below.
                            if (schemeColor.SystemColor == null || schemeColor.SystemColor.Val == null)
                            {
                                break;
                            }

                            systemColor = schemeColor.SystemColor;
                            break;
                        }
                    }
                }
            }

            // The fill literal is read only when the theme lookup produced no RGB, so a theme fill
            // with RGB overrides it.
            if (!hasFill && (object)shading.Fill != null && shading.Fill.HasValue)
            {
                // A non-auto fill is parsed as hex; an auto fill falls back to the stored system
                // color, and if there is none, hasFill stays false.
                if (string.CompareOrdinal(shading.Fill.Value, DisplayStrings.AutoColor) != 0)
                {
                    fillColor = ColorHelper.ParseColor(shading.Fill.Value);
                    hasFill = true;
                }
                else if ((object)systemColor != null)
                {
                    // hasFill comes from GetSystemColor, so an unknown system color leaves the
                    // fill unset.
                    fillColor = WordStyleConverter.GetSystemColor(systemColor.Val.Value, out hasFill);
                }
            }

            // Cleared so that a system color found for the fill cannot leak into the pattern color
            // resolution that follows.
            systemColor = null;
            bool hasColor = false;
            System.Windows.Media.Color patternColor = new System.Windows.Media.Color();
            // Resolves the pattern color in the same way as the fill, but from the theme color,
            // shade and tint attributes.
            if ((object)shading.ThemeColor != null && shading.ThemeColor.HasValue)
            {
                var colorThemePart = loader.GetWordDocument().MainDocumentPart.ThemePart;
                if ((object)colorThemePart != null && (object)colorThemePart.Theme != null && (object)colorThemePart.Theme.ThemeElements != null && (object)colorThemePart.Theme.ThemeElements.ColorScheme != null)
                {
                    var themeColor = loader.MapThemeColor(shading.ThemeColor.Value);
                    foreach (DocumentFormat.OpenXml.Drawing.Color2Type schemeColor in colorThemePart.Theme.ThemeElements.ColorScheme.Elements<DocumentFormat.OpenXml.Drawing.Color2Type>())
                    {
                        if (schemeColor != null && ParseThemeColor(schemeColor.LocalName) == themeColor)
                        {
                            if (schemeColor.RgbColorModelHex != null && schemeColor.RgbColorModelHex.Val != null && schemeColor.RgbColorModelHex.Val.HasValue)
                            {
                                // Theme colors represented with system color are not adjusted using Shade or Tint attributes
                                hasColor = true;
                                patternColor = WordStyleConverter.ApplyTintShade(schemeColor.RgbColorModelHex.Val, shading.ThemeShade, shading.ThemeTint);
                            }

                            if (schemeColor.SystemColor == null || schemeColor.SystemColor.Val == null)
                            {
                                break;
                            }

                            systemColor = schemeColor.SystemColor;
                            break;
                        }
                    }
                }
            }

            // As with the fill, the literal color is consulted only when no theme RGB was found.
            if (!hasColor && (object)shading.Color != null && shading.Color.HasValue)
            {
                if (string.CompareOrdinal(shading.Color.Value, DisplayStrings.AutoColor) != 0)
                {
                    patternColor = ColorHelper.ParseColor(shading.Color.Value);
                    hasColor = true;
                }
                else if ((object)systemColor != null)
                {
                    patternColor = WordStyleConverter.GetSystemColor(systemColor.Val.Value, out hasColor);
                }
            }

            // With a pattern value, the pattern decides which of the two resolved colors becomes
            // the background.
            if ((object)shading.Val != null && shading.Val.HasValue)
            {
                System.Windows.Media.Brush brush = null;
                switch (shading.Val.Value)
                {
                    // Nil and Clear use the fill color alone; a missing fill means no background
                    // is set.
                    case ShadingPatternValues.Nil:
                    case ShadingPatternValues.Clear:
                        if (hasFill)
                            brush = new System.Windows.Media.SolidColorBrush(fillColor);
                        break;
                    // Solid uses the pattern color alone, so a solid pattern with an auto color
                    // and no system color adds nothing.
                    case ShadingPatternValues.Solid:
                        if (hasColor)
                            brush = new System.Windows.Media.SolidColorBrush(patternColor);
                        break;
                    case ShadingPatternValues.HorizontalStripe:
                    case ShadingPatternValues.VerticalStripe:
                    case ShadingPatternValues.ReverseDiagonalStripe:
                    case ShadingPatternValues.DiagonalStripe:
                    case ShadingPatternValues.HorizontalCross:
                    case ShadingPatternValues.DiagonalCross:
                    case ShadingPatternValues.ThinHorizontalStripe:
                    case ShadingPatternValues.ThinVerticalStripe:
                    case ShadingPatternValues.ThinReverseDiagonalStripe:
                    case ShadingPatternValues.ThinDiagonalStripe:
                    case ShadingPatternValues.ThinHorizontalCross:
                    case ShadingPatternValues.ThinDiagonalCross:
                    case ShadingPatternValues.Percent5:
                    case ShadingPatternValues.Percent10:
                    case ShadingPatternValues.Percent12:
                    case ShadingPatternValues.Percent15:
                    case ShadingPatternValues.Percent20:
                    case ShadingPatternValues.Percent25:
                    case ShadingPatternValues.Percent30:
                    case ShadingPatternValues.Percent35:
                    case ShadingPatternValues.Percent37:
                    case ShadingPatternValues.Percent40:
                    case ShadingPatternValues.Percent45:
                    case ShadingPatternValues.Percent50:
                    case ShadingPatternValues.Percent55:
                    case ShadingPatternValues.Percent60:
                    case ShadingPatternValues.Percent62:
                    case ShadingPatternValues.Percent65:
                    case ShadingPatternValues.Percent70:
                    case ShadingPatternValues.Percent75:
                    case ShadingPatternValues.Percent80:
                    case ShadingPatternValues.Percent85:
                    case ShadingPatternValues.Percent87:
                    case ShadingPatternValues.Percent90:
                    case ShadingPatternValues.Percent95:
                        break;
                }
                // Only Nil or Clear with a resolved fill, or Solid with a resolved pattern color,
                // reach this point with a brush.
                if ((object)brush != null)
                {
                    style.Setters.Add(ElementSetter.Create(
                        System.Windows.Documents.TextElement.BackgroundProperty,
                        brush
                    ));
                }
            }
            else
            {
                // Without a pattern value, the fill color alone sets the background and the
                // pattern color is not used.
                if (hasFill)
                {
                    style.Setters.Add(ElementSetter.Create(
                        System.Windows.Documents.TextElement.BackgroundProperty,
                        new System.Windows.Media.SolidColorBrush(fillColor)
                    ));
                }
            }
        }

        /// <summary>
        /// Maps highlight color to appropriate propety.
        /// </summary>
        public static void ApplyHighlight(Highlight highlight, ResolvedStyle style)
        {
            // Stays false for None and for any highlight value the switch does not list, and then
            // the style is not touched.
            bool hasColor = false;
            System.Windows.Media.Color color = default(System.Windows.Media.Color);

            // Each listed value maps to a fixed, opaque WPF named color, so the result does not
            // depend on the document theme.
            if (highlight.Val != null && highlight.Val.HasValue)
            {
                color.A = 255;
                switch (highlight.Val.Value)
                {
                    case HighlightColorValues.Black:
                        hasColor = true;
                        color = System.Windows.Media.Colors.Black;
                        break;
                    case HighlightColorValues.Blue:
                        hasColor = true;
                        color = System.Windows.Media.Colors.Blue;
                        break;
                    case HighlightColorValues.Cyan:
                        hasColor = true;
                        color = System.Windows.Media.Colors.Cyan;
                        break;
                    case HighlightColorValues.Green:
                        hasColor = true;
                        // Green maps to Lime and DarkGreen to DarkGreen, because the WPF named
                        // color Green is the darker shade.
                        color = System.Windows.Media.Colors.Lime;
                        break;
                    case HighlightColorValues.Magenta:
                        hasColor = true;
                        color = System.Windows.Media.Colors.Magenta;
                        break;
                    case HighlightColorValues.Red:
                        hasColor = true;
                        color = System.Windows.Media.Colors.Red;
                        break;
                    case HighlightColorValues.Yellow:
                        hasColor = true;
                        color = System.Windows.Media.Colors.Yellow;
                        break;
                    case HighlightColorValues.White:
                        hasColor = true;
                        color = System.Windows.Media.Colors.White;
                        break;
                    case HighlightColorValues.DarkBlue:
                        hasColor = true;
                        color = System.Windows.Media.Colors.DarkBlue;
                        break;
                    case HighlightColorValues.DarkCyan:
                        hasColor = true;
                        color = System.Windows.Media.Colors.DarkCyan;
                        break;
                    case HighlightColorValues.DarkGreen:
                        hasColor = true;
                        color = System.Windows.Media.Colors.DarkGreen;
                        break;
                    case HighlightColorValues.DarkMagenta:
                        hasColor = true;
                        // DarkMagenta maps to Purple and DarkYellow to Olive below, the darker
                        // named colors closest to these highlight values.
                        color = System.Windows.Media.Colors.Purple;
                        break;
                    case HighlightColorValues.DarkRed:
                        hasColor = true;
                        color = System.Windows.Media.Colors.DarkRed;
                        break;
                    case HighlightColorValues.DarkYellow:
                        hasColor = true;
                        color = System.Windows.Media.Colors.Olive;
                        break;
                    case HighlightColorValues.DarkGray:
                        hasColor = true;
                        color = System.Windows.Media.Colors.DarkGray;
                        break;
                    case HighlightColorValues.LightGray:
                        hasColor = true;
                        color = System.Windows.Media.Colors.LightGray;
                        break;
                    case HighlightColorValues.None:
                        hasColor = false;
                        break;
                }
            }

            if (hasColor)
            {
                System.Windows.Media.SolidColorBrush brush = new System.Windows.Media.SolidColorBrush(color);

                // Searches for an existing background setter so that the highlight replaces a
                // shading background instead of adding a second one.
                for (int i = 0; i < style.Setters.Count; ++i)
                {
                    // The cast requires every setter in the style to be an ElementSetter; any
                    // other type throws InvalidCastException here.
                    var setter = (ElementSetter)style.Setters[i];

                    // Properties are compared by name, so any background property registered under
                    // the same name also counts as a match.
                    if (setter.Property.Name == System.Windows.Documents.TextElement.BackgroundProperty.Name)
                    {
                        // An unsealed setter is changed in place; a sealed one is swapped for a
                        // new setter at the same index, which keeps the order of setters.
                        if (!setter.IsSealed)
                        {
                            setter.Value = brush;
                        }
                        else
                        {
                            style.Setters[i] = ElementSetter.Create(
                                System.Windows.Documents.TextElement.BackgroundProperty,
                                brush
                            );
                        }

                        // Only the first matching setter is changed, and then the method returns.
                        return;
                    }
                }

                // Reached only when the style had no background setter.
                style.Setters.Add(ElementSetter.Create(
                    System.Windows.Documents.TextElement.BackgroundProperty,
                    brush));
            }
        }
        /// <summary>
        /// Maps color with theme color to appropriate property.
        /// </summary>
        public static System.Windows.Media.Brush CreateThemeBrush(StringValue color, EnumValue<ThemeColorValues> themeColor, StringValue themeShade, StringValue themeTint, System.Windows.Media.SolidColorBrush defaultBrush, DocxDocumentLoader loader)
        {
            // Auto yields a copy of the default brush color with alpha forced to 255 by FromRgb,
            // or opaque black when there is no default brush.
            if ((object)color != null && string.CompareOrdinal(color, DisplayStrings.AutoColor) == 0)
            {
                if ((object)defaultBrush != null)
                {
                    return new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(defaultBrush.Color.R, defaultBrush.Color.G, defaultBrush.Color.B));
                }
                else
                {
                    return new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromRgb(0, 0, 0));
                }
            }

            // Unlike CreateFontColorBrush this method only builds a brush and never changes a
            // style, so the caller decides where it is used.
            bool isThemeColor = false;
            System.Windows.Media.Color mediaColor = new System.Windows.Media.Color();
            // Any non-null theme color attribute starts the lookup; the scheme comparison below
            // reads its Value.
            if ((object)themeColor != null)
            {
                var themePart = loader.GetWordDocument().MainDocumentPart.ThemePart;
                if ((object)themePart != null && (object)themePart.Theme != null && (object)themePart.Theme.ThemeElements != null && (object)themePart.Theme.ThemeElements.ColorScheme != null)
                {
                    // The mapped result replaces the parameter, so the comparison below uses the
                    // value the loader returned.
                    themeColor = loader.MapThemeColor(themeColor);
                    foreach (DocumentFormat.OpenXml.Drawing.Color2Type type in themePart.Theme.ThemeElements.ColorScheme.Elements<DocumentFormat.OpenXml.Drawing.Color2Type>())
                    {
                        if (type != null && ParseThemeColor(type.LocalName) == themeColor.Value)
                        {
                            if (type.RgbColorModelHex == null || type.RgbColorModelHex.Val == null || !type.RgbColorModelHex.Val.HasValue)
                            {
                                break;
                            }
                            else
                            {
                                isThemeColor = true;
                                mediaColor = WordStyleConverter.ApplyTintShade(type.RgbColorModelHex.Val, themeShade, themeTint);
                                break;
                            }
                        }
                    }
                }
            }

            if (!isThemeColor)
            {
                // With no theme match and no literal color, the default brush color (made opaque)
                // or black is returned.
                if ((object)color == null)
                {
                    if ((object)defaultBrush != null)
                    {
                        return new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(defaultBrush.Color.R, defaultBrush.Color.G, defaultBrush.Color.B));
                    }
                    else
                    {
                        return new System.Windows.Media.SolidColorBrush(
                            System.Windows.Media.Color.FromRgb(0, 0, 0));
                    }
                }

                // Reached with a literal color that is not auto, parsed as hex by ColorHelper.
                mediaColor = ColorHelper.ParseColor(color);
            }

            return new System.Windows.Media.SolidColorBrush(mediaColor);
        }
        /// <summary>
        /// Returns the theme RGB adjusted in HSL space: a shade darkens it by multiplying
        /// lightness, and a tint moves lightness toward 1. When both are given, the shade is
        /// applied first and the tint then works on the shaded color.
        /// </summary>
        public static System.Windows.Media.Color ApplyTintShade(HexBinaryValue rgb, StringValue shade, StringValue tint)
        {
            System.Windows.Media.Color result = ColorHelper.ParseColor(rgb.Value);

            if ((object)shade != null && shade.HasValue)
            {
                // The shade is a hex byte: BF gives 191/255 ≈ 0.749, so lightness 0.6 becomes
                // about 0.449. Text that is not hex makes Convert.ToUInt32 throw FormatException.
                double shadeFactor = (double)Convert.ToUInt32(shade.Value, 16) / 255.0;

                var shadeHsl = ColorHelper.ToHsl(result);
                // A shade of FF leaves lightness unchanged and 00 drives it to 0, which gives
                // black.
                shadeHsl.SetLightness(shadeHsl.GetLightness()*shadeFactor);
                result = ColorHelper.FromHsl(shadeHsl);
            }

            if ((object)tint != null && tint.HasValue)
            {
                // The tint is also a hex byte: 66 gives 102/255 = 0.4.
                double tintFactor = (double)Convert.ToUInt32(tint.Value, 16) / 255.0;

                var tintHsl = ColorHelper.ToHsl(result);
                tintHsl.ScaleChannels(false);
                // With factor 0.4, lightness 0.5 becomes 0.5×0.4 + 0.6 = 0.8; a tint of FF leaves
                // lightness unchanged and 00 gives 1, which is white.
                tintHsl.SetLightness(tintHsl.GetLightness()*tintFactor + (1.0 - tintFactor));
                tintHsl.ScaleChannels(true);
                result = ColorHelper.FromHsl(tintHsl);
            }

            return result;
        }
        /// <summary>
        /// Turns a scheme element name into a theme color value, first through the fixed name table
        /// and then by case-insensitive enum parsing; names that match neither give None.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1308:NormalizeStringsToUppercase", Justification = "Lower case corresponds to WordML specification.")]
        public static ThemeColorValues ParseThemeColor(string name)
        {
            ThemeColorValues result = ThemeColorValues.None;

            // Lower-casing makes the table lookup case-insensitive, since every key is matched
            // against this lower-case form.
            string lowerName = name.ToLowerInvariant();

            // The table is built only on the first call and published at the end, so a failure
            // during the build leaves the field null and the next call builds it again.
            if (themeColorNames == null)
            {
                // Twenty-eight entries are added below; Dictionary.Add throws ArgumentException on
                // a repeated key, so every key must be distinct for the table to be built.
                var names = new Dictionary<string, ThemeColorValues>(28);
                // Several names can map to the same theme color value, so different element names
                // in a scheme resolve to one entry.
                names.Add(ResourceStrings.GetString(1420355958), ThemeColorValues.Dark1);
                names.Add(ResourceStrings.GetString(1420355959), ThemeColorValues.Dark1);
                names.Add(ResourceStrings.GetString(1420355956), ThemeColorValues.Light1);
                names.Add(ResourceStrings.GetString(1420355957), ThemeColorValues.Light1);
                names.Add(ResourceStrings.GetString(1420355954), ThemeColorValues.Dark2);
                names.Add(ResourceStrings.GetString(1420355955), ThemeColorValues.Dark2);
                names.Add(ResourceStrings.GetString(1420355952), ThemeColorValues.Light2);
                names.Add(ResourceStrings.GetString(1420355953), ThemeColorValues.Light2);
                names.Add(ResourceStrings.GetString(1420355918), ThemeColorValues.Accent1);
                names.Add(ResourceStrings.GetString(1420355919), ThemeColorValues.Accent2);
                names.Add(LookupStrings.GetString(1420355936), ThemeColorValues.Accent3);
                names.Add(StringDecoder.DecodeString(1420355960), ThemeColorValues.Accent4);
                names.Add(StringTable.GetMessage(1420355941), ThemeColorValues.Accent5);
                names.Add(ResourceStrings.GetString(1420355916), ThemeColorValues.Accent6);
                names.Add(LookupStrings.GetString(1420355937), ThemeColorValues.Hyperlink);
                names.Add(StringDecoder.DecodeString(1420355961), ThemeColorValues.Hyperlink);
                names.Add(StringTable.GetMessage(1420355938), ThemeColorValues.FollowedHyperlink);
                names.Add(ResourceStrings.GetString(1420355917), ThemeColorValues.FollowedHyperlink);
                names.Add(LookupStrings.GetString(1420355966), ThemeColorValues.Background1);
                names.Add(StringDecoder.DecodeString(1420355958), ThemeColorValues.Background1);
                names.Add(StringTable.GetMessage(1420355939), ThemeColorValues.Text1);
                names.Add(ResourceStrings.GetString(1420355914), ThemeColorValues.Text1);
                names.Add(LookupStrings.GetString(1420355967), ThemeColorValues.Text1);
                names.Add(StringDecoder.DecodeString(1420355959), ThemeColorValues.Background2);
                names.Add(StringTable.GetMessage(1420355936), ThemeColorValues.Background2);
                names.Add(ResourceStrings.GetString(1420355915), ThemeColorValues.Text2);
                names.Add(LookupStrings.GetString(1420355964), ThemeColorValues.Text2);
                names.Add(StringDecoder.DecodeString(1420355956), ThemeColorValues.Text2);
                // Assigned only after all entries are added, so a caller never sees a half-filled
                // table through this field.
                themeColorNames = names;
            }

            ThemeColorValues mapped;
            // A table hit returns at once and the enum parse below is skipped.
            if (themeColorNames.TryGetValue(lowerName, out mapped))
            {
                return mapped;
            }

            try
            {
                // The original name is parsed ignoring case, so a name that matches an enum member
                // resolves even when it is not in the table.
                result = (ThemeColorValues)Enum.Parse(typeof(ThemeColorValues), name, true);
            }
            catch (ArgumentException)
            {
            }
            catch (OverflowException)
            {
            }
            catch (InvalidCastException)
            {
            }

            // Stays None when parsing throws, so unknown names never match a real theme color in
            // the scheme searches.
            return result;
        }

        /// <summary>
        /// Gets color value from system color.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static System.Windows.Media.Color GetSystemColor(DocumentFormat.OpenXml.Drawing.SystemColorValues value, out bool found)
        {
            // Assumed true and set to false only in the default branch.
            found = true;
            // Each DrawingML system color maps to the matching WPF SystemColors value, which
            // reflects the current operating system settings when it is read.
            switch (value)
            {
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ScrollBar: 
                    return System.Windows.SystemColors.ScrollBarColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.Background: 
                    return System.Windows.SystemColors.DesktopColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ActiveCaption: 
                    return System.Windows.SystemColors.ActiveCaptionColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.InactiveCaption: 
                    return System.Windows.SystemColors.InactiveCaptionColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.Menu: 
                    return System.Windows.SystemColors.MenuColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.Window: 
                    return System.Windows.SystemColors.WindowColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.WindowFrame: 
                    return System.Windows.SystemColors.WindowFrameColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.MenuText: 
                    return System.Windows.SystemColors.MenuTextColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.WindowText: 
                    return System.Windows.SystemColors.WindowTextColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.CaptionText: 
                    // CaptionText maps to the active caption text color, because the DrawingML
                    // value has no active or inactive variant.
                    return System.Windows.SystemColors.ActiveCaptionTextColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ActiveBorder: 
                    return System.Windows.SystemColors.ActiveBorderColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.InactiveBorder: 
                    return System.Windows.SystemColors.InactiveBorderColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ApplicationWorkspace: 
                    return System.Windows.SystemColors.AppWorkspaceColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.Highlight: 
                    return System.Windows.SystemColors.HighlightColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.HighlightText: 
                    return System.Windows.SystemColors.HighlightTextColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ButtonFace: 
                    // The button colors map to WPF's Control family: face to Control, shadow to
                    // ControlDark, highlight to ControlLightLight, text to ControlText.
                    return System.Windows.SystemColors.ControlColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ButtonShadow: 
                    return System.Windows.SystemColors.ControlDarkColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.GrayText: 
                    return System.Windows.SystemColors.GrayTextColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ButtonText: 
                    return System.Windows.SystemColors.ControlTextColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.InactiveCaptionText: 
                    return System.Windows.SystemColors.InactiveCaptionTextColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ButtonHighlight: 
                    return System.Windows.SystemColors.ControlLightLightColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ThreeDDarkShadow: 
                    return System.Windows.SystemColors.ControlDarkDarkColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.ThreeDLight: 
                    return System.Windows.SystemColors.ControlLightColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.InfoText:
                    return System.Windows.SystemColors.InfoTextColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.InfoBack:
                    return System.Windows.SystemColors.InfoColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.HotLight: 
                    return System.Windows.SystemColors.HotTrackColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.GradientActiveCaption: 
                    return System.Windows.SystemColors.GradientActiveCaptionColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.GradientInactiveCaption: 
                    return System.Windows.SystemColors.GradientInactiveCaptionColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.MenuHighlight: 
                    return System.Windows.SystemColors.MenuHighlightColor;
                case DocumentFormat.OpenXml.Drawing.SystemColorValues.MenuBar: 
                    return System.Windows.SystemColors.MenuBarColor;
                // An unlisted value reports found = false and returns fully transparent black, so
                // ApplyShading leaves the matching color unset.
                default: 
                    found = false;
                    return System.Windows.Media.Color.FromArgb(0, 0, 0, 0);
            }
        }
    }
}
