/*
 * Turns the run font settings of a docx style into a WPF FontFamily setter. Each of four script
 * slots (ASCII, high ANSI, complex script, East Asian) gets a font in this order: a theme font
 * resolved through the loader, then an explicit font name, then a default theme font, which is the
 * minor theme font for character styles and the major one for all other style types. The chosen
 * names are joined in slot order into one fallback list and parsed by FontFamilyConverter.
 * MergeFontFamilies does the same for a derived style over its base, with the derived value
 * winning in each slot. On success, both methods record the RunFonts used on the ResolvedStyle, so
 * a later merge can read them back.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using App.FlowLists;
using App.Shapes;
using DocumentFormat.OpenXml.Wordprocessing;
using Style = System.Windows.Style;

namespace App.PictureConversion {
    internal static class FontFamilyResolver {
        /// <summary>
        /// Returns true only when a combined name was built and converted. The setter and
        /// style.Fonts are set together, so on failure Fonts is left as it was. Because every slot
        /// falls back to a theme default, fontFamilyName can be null only if all four lookups give
        /// null or empty names.
        /// </summary>
        public static bool TryApplyFontFamily(RunFonts fonts, ResolvedStyle style, DocxDocumentLoader loader) {
            string fontFamilyName = null;
            // A theme reference beats an explicit name: when AsciiTheme has a value, Ascii is
            // ignored even if it is also present. The same precedence holds for each slot below.
            if (fonts.AsciiTheme != null && fonts.AsciiTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fonts.AsciiTheme.Value));
            } else if (fonts.Ascii != null && fonts.Ascii.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, fonts.Ascii.Value);
            } else {
                // No ASCII setting at all: character styles fall back to the minor theme font and
                // every other style type to the major one, so the result depends on StyleType and
                // not on any font data.
                ThemeFontValues fontThemeName = style.StyleType == StyleValues.Character ? ThemeFontValues.MinorAscii : ThemeFontValues.MajorAscii;
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fontThemeName));
            }
            // Later slots append after earlier ones, so the ASCII choice always stays first in the
            // list. AppendFontFamilyName does not check for duplicates, so if both slots resolve
            // to the same name, that name appears twice.
            if (fonts.HighAnsiTheme != null && fonts.HighAnsiTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fonts.HighAnsiTheme));
            } else if (fonts.HighAnsi != null && fonts.HighAnsi.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, fonts.HighAnsi.Value);
            } else {
                ThemeFontValues fontThemeName = style.StyleType == StyleValues.Character ? ThemeFontValues.MinorHighAnsi : ThemeFontValues.MajorHighAnsi;
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fontThemeName));
            }
            if (fonts.ComplexScriptTheme != null && fonts.ComplexScriptTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fonts.ComplexScriptTheme.Value));
            } else if (fonts.ComplexScript != null && fonts.ComplexScript.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, fonts.ComplexScript.Value);
            } else {
                ThemeFontValues fontThemeName = style.StyleType == StyleValues.Character ? ThemeFontValues.MinorBidi : ThemeFontValues.MajorBidi;
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fontThemeName));
            }
            if (fonts.EastAsiaTheme != null && fonts.EastAsiaTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fonts.EastAsiaTheme));
            } else if (fonts.EastAsia != null && fonts.EastAsia.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, fonts.EastAsia.Value);
            } else {
                ThemeFontValues fontThemeName = style.StyleType == StyleValues.Character ? ThemeFontValues.MinorEastAsia : ThemeFontValues.MajorEastAsia;
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fontThemeName));
            }
            if (fontFamilyName != null) {
                try {
                    // A NotSupportedException from the conversion is caught below. The style then
                    // gets no setter and no Fonts, and the method returns false instead of failing
                    // the whole style build.
                    style.Setters.Add(ElementSetter.Create(TextElement.FontFamilyProperty, new FontFamilyConverter().ConvertFromInvariantString(fontFamilyName)));
                    // Storing the source RunFonts lets MergeFontFamilies later read this style's
                    // per-slot choices when this style serves as a base or derived style.
                    style.Fonts = fonts;
                    return true;
                } catch (NotSupportedException) {
                }
            }
            return false;
        }

        /// <summary>
        /// Merges base and derived fonts into targetStyle. If the base has no Fonts but the derived
        /// style has, the result of targetStyle.ApplyRunFonts with the derived fonts is returned.
        /// Otherwise it returns false when either style is not a ResolvedStyle, when either side
        /// has no Fonts (targetStyle.Fonts is copied from the other side), when no name was chosen
        /// or when the conversion fails.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static bool MergeFontFamilies(Style baseStyle, Style derivedStyle, ResolvedStyle targetStyle, DocxDocumentLoader loader) {
            ResolvedStyle baseMwcStyle = baseStyle as ResolvedStyle;
            ResolvedStyle derivedMwcStyle = derivedStyle as ResolvedStyle;
            // Plain WPF styles carry no RunFonts, so there is nothing to merge and targetStyle is
            // left untouched.
            if (baseMwcStyle == null || derivedMwcStyle == null) {
                return false;
            }
            RunFonts baseMwcStyleFonts = baseMwcStyle.Fonts;
            if (baseMwcStyleFonts == null) {
                if (derivedMwcStyle.Fonts != null) {
                    return targetStyle.ApplyRunFonts(derivedMwcStyle.Fonts, loader);
                }
                targetStyle.Fonts = derivedMwcStyle.Fonts;
                return false;
            }
            RunFonts derivedMwcStyleFonts = derivedMwcStyle.Fonts;
            // Only the base has fonts: the target inherits them as its Fonts record but gets no
            // new setter, and false is returned.
            if (derivedMwcStyleFonts == null) {
                targetStyle.Fonts = baseMwcStyleFonts;
                return false;
            }
            string fontFamilyName = null;
            // newFonts receives only the attribute that won each slot, so it never holds both the
            // theme form and the explicit form for one slot. A slot filled by the default theme
            // font stays unset, which lets a later merge still treat it as unspecified.
            var newFonts = new RunFonts();
            // For each slot the order is derived theme, derived name, base theme, base name, then
            // the default. Example: if the derived style has only Ascii and the base has
            // AsciiTheme, the derived explicit name wins, because the whole derived side is
            // checked before the base.
            if (derivedMwcStyleFonts.AsciiTheme != null && derivedMwcStyleFonts.AsciiTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(derivedMwcStyleFonts.AsciiTheme.Value));
                newFonts.AsciiTheme = derivedMwcStyleFonts.AsciiTheme;
            } else if (derivedMwcStyleFonts.Ascii != null && derivedMwcStyleFonts.Ascii.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, derivedMwcStyleFonts.Ascii.Value);
                newFonts.Ascii = derivedMwcStyleFonts.Ascii;
            } else if (baseMwcStyleFonts.AsciiTheme != null && baseMwcStyleFonts.AsciiTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(baseMwcStyleFonts.AsciiTheme.Value));
                newFonts.AsciiTheme = baseMwcStyleFonts.AsciiTheme;
            } else if (baseMwcStyleFonts.Ascii != null && baseMwcStyleFonts.Ascii.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, baseMwcStyleFonts.Ascii.Value);
                newFonts.Ascii = baseMwcStyleFonts.Ascii;
            } else {
                // The default follows the derived style's type, not the base's, so a character
                // style derived from a paragraph style gets the minor theme font.
                ThemeFontValues fontThemeName = derivedMwcStyle.StyleType == StyleValues.Character ? ThemeFontValues.MinorAscii : ThemeFontValues.MajorAscii;
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fontThemeName));
            }
            if (derivedMwcStyleFonts.HighAnsiTheme != null && derivedMwcStyleFonts.HighAnsiTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(derivedMwcStyleFonts.HighAnsiTheme.Value));
                newFonts.HighAnsiTheme = derivedMwcStyleFonts.HighAnsiTheme;
            } else if (derivedMwcStyleFonts.HighAnsi != null && derivedMwcStyleFonts.HighAnsi.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, derivedMwcStyleFonts.HighAnsi.Value);
                newFonts.HighAnsi = derivedMwcStyleFonts.HighAnsi;
            } else if (baseMwcStyleFonts.HighAnsiTheme != null && baseMwcStyleFonts.HighAnsiTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(baseMwcStyleFonts.HighAnsiTheme.Value));
                newFonts.HighAnsiTheme = baseMwcStyleFonts.HighAnsiTheme;
            } else if (baseMwcStyleFonts.HighAnsi != null && baseMwcStyleFonts.HighAnsi.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, baseMwcStyleFonts.HighAnsi.Value);
                newFonts.HighAnsi = baseMwcStyleFonts.HighAnsi;
            } else {
                ThemeFontValues fontThemeName = derivedMwcStyle.StyleType == StyleValues.Character ? ThemeFontValues.MinorHighAnsi : ThemeFontValues.MajorHighAnsi;
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fontThemeName));
            }
            if (derivedMwcStyleFonts.ComplexScriptTheme != null && derivedMwcStyleFonts.ComplexScriptTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(derivedMwcStyleFonts.ComplexScriptTheme.Value));
                newFonts.ComplexScriptTheme = derivedMwcStyleFonts.ComplexScriptTheme;
            } else if (derivedMwcStyleFonts.ComplexScript != null && derivedMwcStyleFonts.ComplexScript.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, derivedMwcStyleFonts.ComplexScript.Value);
                newFonts.ComplexScript = derivedMwcStyleFonts.ComplexScript;
            } else if (baseMwcStyleFonts.ComplexScriptTheme != null && baseMwcStyleFonts.ComplexScriptTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(baseMwcStyleFonts.ComplexScriptTheme.Value));
                newFonts.ComplexScriptTheme = baseMwcStyleFonts.ComplexScriptTheme;
            } else if (baseMwcStyleFonts.ComplexScript != null && baseMwcStyleFonts.ComplexScript.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, baseMwcStyleFonts.ComplexScript.Value);
                newFonts.ComplexScript = baseMwcStyleFonts.ComplexScript;
            } else {
                ThemeFontValues fontThemeName = derivedMwcStyle.StyleType == StyleValues.Character ? ThemeFontValues.MinorBidi : ThemeFontValues.MajorBidi;
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fontThemeName));
            }
            if (derivedMwcStyleFonts.EastAsiaTheme != null && derivedMwcStyleFonts.EastAsiaTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(derivedMwcStyleFonts.EastAsiaTheme.Value));
                newFonts.EastAsiaTheme = derivedMwcStyleFonts.EastAsiaTheme;
            } else if (derivedMwcStyleFonts.EastAsia != null && derivedMwcStyleFonts.EastAsia.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, derivedMwcStyleFonts.EastAsia.Value);
                newFonts.EastAsia = derivedMwcStyleFonts.EastAsia;
            } else if (baseMwcStyleFonts.EastAsiaTheme != null && baseMwcStyleFonts.EastAsiaTheme.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(baseMwcStyleFonts.EastAsiaTheme.Value));
                newFonts.EastAsiaTheme = baseMwcStyleFonts.EastAsiaTheme;
            } else if (baseMwcStyleFonts.EastAsia != null && baseMwcStyleFonts.EastAsia.HasValue) {
                fontFamilyName = AppendFontFamilyName(fontFamilyName, baseMwcStyleFonts.EastAsia.Value);
                newFonts.EastAsia = baseMwcStyleFonts.EastAsia;
            } else {
                ThemeFontValues fontThemeName = derivedMwcStyle.StyleType == StyleValues.Character ? ThemeFontValues.MinorEastAsia : ThemeFontValues.MajorEastAsia;
                fontFamilyName = AppendFontFamilyName(fontFamilyName, loader.GetThemeFont(fontThemeName));
            }
            // Reached only if every chosen name, whether from the derived style, the base style or
            // the theme defaults, was null or empty.
            if (fontFamilyName == null) {
                return false;
            }
            try {
                targetStyle.Setters.Add(ElementSetter.Create(TextElement.FontFamilyProperty, new FontFamilyConverter().ConvertFromInvariantString(fontFamilyName)));
                // Fonts is replaced only after the setter has been added, so a failed conversion
                // leaves targetStyle.Fonts as it was.
                targetStyle.Fonts = newFonts;
            } catch (NotSupportedException) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Joins names with a separator read from ResourceStrings and skips null or empty names, so
        /// the result stays null until the first non-empty name arrives. Example: (null, "A") gives
        /// "A", then ("A", "B") gives A, the separator and B, in that order.
        /// </summary>
        private static string AppendFontFamilyName(string familyNames, string familyName) {
            if (string.IsNullOrEmpty(familyName)) {
                return familyNames;
            }
            if (string.IsNullOrEmpty(familyNames)) {
                return familyName;
            }
            return familyNames + ResourceStrings.GetString(1420355936) + familyName;
        }
    }
}
