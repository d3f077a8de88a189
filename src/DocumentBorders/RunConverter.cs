/*
 * Converts a word-processing run into inline text elements and builds the styles that drive them.
 * ConvertRun reads a run's children twice. The first pass only decides whether there is text and
 * finds the run properties. The style is then built by merging the shared current style, the style
 * named by the current style id, the parent style and the run's own properties, in that order. The
 * second pass appends breaks, tabs, hyphens, pictures, drawings and field parts to the destination
 * collection, and gathers text into one Run that is appended last. The Create*Style methods turn
 * the different run-property containers into ResolvedStyle setters through a set of private
 * helpers. The current style and style id are static state shared by every call until ResetState
 * clears them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using App.Documents;
using App.FlowLists;
using App.PictureConversion;
using App.Shapes;
using DocumentBorders2;

using wp = DocumentFormat.OpenXml.Wordprocessing;

namespace DocumentBorders
{
    /// <summary>
    /// Holds no per-instance state. Everything it keeps between calls lives in the two static
    /// fields below, so a caller that starts a new conversion is expected to call ResetState first.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
    internal static class RunConverter
    {
        #region Fields and Properties.
        // Current style.
        private static ResolvedStyle _currentStyle;
        // Identifier of the current style.
        private static string _currentStyleId;

        #endregion Fields and Properties.

        #region Methods.

        /// <summary>
        /// Hands out the result of CloneStyle rather than the stored instance, so the style that
        /// ConvertRun merges into and later modifies is not the shared field itself. Returns null
        /// when no current style has been set.
        /// </summary>
        public static ResolvedStyle GetCurrentStyle()
        {
            if (_currentStyle != null)
                return _currentStyle.CloneStyle();

            return null;
        }

        public static void SetCurrentStyle(ResolvedStyle value)
        {
            _currentStyle = value;
        }

        public static string GetCurrentStyleId()
        {
            return _currentStyleId;
        }

        public static void SetCurrentStyleId(string value)
        {
            _currentStyleId = value;
        }

        /// <summary>
        /// Clears the internal variables.
        /// </summary>
        public static void ResetState()
        {
            // Both fields are cleared together. If they were not, the next ConvertRun call would
            // still merge the previous style and style id into its runs.
            SetCurrentStyle(null);
            SetCurrentStyleId(null);
        }

        /// <summary>
        /// Returns the Run it built, or null when a generated run has no text. A Run whose text is
        /// hidden is returned without being added to destination. A Run with no text at all is also
        /// returned without being added. Any breaks, tabs, pictures or field parts in the source
        /// are added to destination before the Run, in source order.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static Run ConvertRun(wp.Run source, InlineCollection destination, ResolvedStyle parentStyle, DocxDocumentLoader state, bool generated)
        {
            // Counts RunProperties and Text elements seen in the first pass. Once it reaches 2,
            // the pass may stop early.
            int properties = 0;
            bool containsText = false;
            bool isEmptyText = false;
            wp.RunProperties runProperties = null;

            // First pass. It only inspects the elements to find the run properties, to see whether
            // there is any text or tab, and to check the first character of the text.
            foreach (var sourceElement in source.Elements())
            {
                // Keeps the last RunProperties element seen, which is later turned into the run's
                // own style layer.
                if (sourceElement is wp.RunProperties prop)
                {
                    runProperties = prop;
                    properties++;
                }
                else if (sourceElement is wp.TabChar)
                {
                    containsText = true;
                }
                else
                {
                    // isEmptyText comes from the most recent Text element before the loop ends. It
                    // is passed to CreateRunStyle as its complexScript flag.
                    if (sourceElement is wp.Text text)
                    {
                        properties++;
                        containsText = true;
                        isEmptyText = IsEmptyText(text.Text);
                    }

                    // The count is checked only in this branch, after a Text or other non-tab
                    // element. For example, RunProperties followed by Text reaches 2 at the Text
                    // and stops the loop. A tab alone never stops it.
                    if (properties == 2)
                    {
                        break;
                    }
                }
            }

            // A generated run with neither text nor tab produces nothing. A run that is not
            // generated still goes on, so its breaks, pictures and fields are converted.
            if (!containsText)
            {
                if (generated)
                {
                    return null;
                }
            }

            // Layers are merged from the shared current style outward. Each later MergeStyles call
            // receives the result of the previous one. The state loader resolves the style id into
            // a style.
            var style = GetCurrentStyle();
            if (GetCurrentStyleId() != null)
                style = ResolvedStyle.MergeStyles(style, state.GetStyle(GetCurrentStyleId()), state);

            // For runs that are not generated, the parent style is first resolved through
            // ResolveBasedOn. Generated runs take the parent style as it is.
            style = ResolvedStyle.MergeStyles(style, parentStyle != null && !generated ? parentStyle.ResolveBasedOn(state) : parentStyle, state);

            // The run's own properties form the last layer. isEmptyText selects whether
            // complex-script bold, italic and size apply.
            if (runProperties != null)
                style = ResolvedStyle.MergeStyles(style, CreateRunStyle(runProperties, state, isEmptyText), state);

            // DetachSetters and ApplyExtraSetters work on the merged style. Neither runs when
            // every layer is null.
            if (style != null)
            {
                if (!generated)
                {
                    style.DetachSetters(parentStyle);
                }

                // ExtraSetters hold the complex-script and secondary-language values collected by
                // the Create*Style methods. They are applied only when the first character of the
                // text is above code 255.
                if (isEmptyText)
                {
                    style.ApplyExtraSetters();
                }
            }

            // Reused for the second pass. Here only Text elements set it, so a run holding just a
            // tab still counts as having no text when the Run is added.
            containsText = false;

            var run = new Run
            {
                Style = style
            };

            // Second pass, in document order. Every non-text element goes straight into
            // destination, while all Text elements are joined into the single Run built above.
            foreach (var sourceElement in source.Elements())
            {
                if (sourceElement is wp.RunProperties)
                    continue;

                // Each break becomes its own LineBreak. Because the Run itself is added after this
                // loop, text that comes before a break in the source still ends up after it in
                // destination.
                if (sourceElement is wp.Break)
                {
                    destination.Add(new LineBreak());
                }
                else if (sourceElement is wp.TabChar)
                {
                    // Tabs become PaddedText with the merged style. The source element and loader
                    // are passed along with it.
                    destination.Add(new PaddedText(style, sourceElement, state));
                }
                else if (sourceElement is wp.NoBreakHyphen)
                {
                    destination.Add(new FieldRun("-", style, sourceElement));
                }
                else if (sourceElement is wp.SoftHyphen)
                {
                    // A soft hyphen is added as an empty FieldRun with no style, so it shows
                    // nothing itself. A non-breaking hyphen, by contrast, shows "-" in the run's
                    // style.
                    destination.Add(new FieldRun(string.Empty, null, sourceElement));
                }
                else if (sourceElement is wp.Text text)
                {
                    // Text elements are joined into the single Run. For example, Text "Hel"
                    // followed by Text "lo" gives "Hello".
                    run.Text += text.Text;

                    containsText = true;
                }
                else if (sourceElement is wp.Picture picture)
                {
                    // Pictures and drawings append their own elements to destination through the
                    // converter classes, using the loader state.
                    PictureConverter.ConvertPicture(picture, destination, state);
                }
                else if (sourceElement is wp.Drawing drawing)
                {
                    DrawingConverter.AppendDrawings(drawing, destination, state);
                }
                else if (sourceElement is wp.FieldChar fieldChar)
                {
                    // Field characters receive the merged style and destination. Field codes are
                    // passed on without destination or style.
                    FieldConverter.ConvertFieldChar(fieldChar, destination, state, style);
                }
                else if (sourceElement is wp.FieldCode fieldCode)
                {
                    FieldConverter.ConvertFieldCode(fieldCode);
                }
            }

            // Only a run that collected text is finished and added. Otherwise it is returned as an
            // empty Run that was never added to destination.
            if (containsText)
            {
                if (style != null)
                {
                    // The hidden flag comes from a Vanish element in any of the Create*Style
                    // methods. A hidden run is returned before the capitals and size steps and is
                    // never added to destination.
                    var hidden = style.CellProperties.GetFontHidden();

                    // Caps are applied by rewriting the text rather than through a setter. For
                    // example, "Word" becomes "WORD", using the invariant culture so that the
                    // result does not depend on the current culture.
                    if (hidden == true)
                        return run;
                    else if (style.CellProperties.GetFontCapitals() == true)
                        run.Text = run.Text.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

                    // BaselineAlignment is read from the Run itself, so it reflects whatever the
                    // assigned Style sets on it.
                    switch (run.BaselineAlignment)
                    {
                        case BaselineAlignment.Subscript:
                        case BaselineAlignment.Superscript:
                            // Shrinks raised or lowered text to two thirds. For example, a font
                            // size of 12 becomes 8, and 16 becomes about 10.67.
                            run.FontSize = run.FontSize * 2 / 3;
                            break;
                    }
                }

                destination.Add(run);
            }

            // Returns the Run whether or not it was added, so callers can still use its style.
            return run;
        }

        /// <summary>
        /// Builds the style from the document's default run properties. Plain properties go into
        /// Setters, while the complex-script bold, italic and size go into ExtraSetters. This
        /// method and CreateRunStyle pass one more trailing true to ElementSetter.Create than
        /// CreateCharacterStyle and CreateNumberingSymbolStyle do.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static ResolvedStyle CreateDefaultRunStyle(wp.RunPropertiesBaseStyle source, DocxDocumentLoader state)
        {
            Brush brush = null;

            var style = new ResolvedStyle(source);

            // A Bold element is still added when its value is false. The comparison Val == false
            // is passed as its own argument, so an element with no value counts as on.
            if (source.Bold != null)
                style.Setters.Add(ElementSetter.Create(true, Inline.FontWeightProperty, FontWeights.Bold, source.Bold?.Val?.Value == false, true));

            if (source.BoldComplexScript != null)
                style.ExtraSetters.Add(ElementSetter.Create(true, Inline.FontWeightProperty, FontWeights.Bold, source.BoldComplexScript?.Val?.Value == false, true));

            // Color is resolved first, because SetUnderline below uses this brush as its fallback
            // color.
            if (source.Color != null)
                brush = style.ResolveColor(source.Color, state);

            if (source.FontSize != null)
            {
                // Font sizes are stored in half-points. For example, a value of 24 is 12 points
                // before HalfPointsToPixels converts it.
                if (source.FontSize.Val?.HasValue == true)
                    style.Setters.Add(ElementSetter.Create(Run.FontSizeProperty, ColorHelper.HalfPointsToPixels(source.FontSize.Val.Value)));
            }

            if (source.FontSizeComplexScript != null)
            {
                if (source.FontSizeComplexScript.Val?.HasValue == true)
                    style.ExtraSetters.Add(ElementSetter.Create(Inline.FontSizeProperty, ColorHelper.HalfPointsToPixels(source.FontSizeComplexScript.Val.Value)));
            }

            if (source.Italic != null)
                style.Setters.Add(ElementSetter.Create(true, Inline.FontStyleProperty, FontStyles.Italic, source.Italic?.Val?.Value == false, true));

            if (source.ItalicComplexScript != null)
                style.ExtraSetters.Add(ElementSetter.Create(true, Inline.FontStyleProperty, FontStyles.Italic, source.ItalicComplexScript?.Val?.Value == false, true));

            if (source.Kern != null)
            {
                if (source.Kern.Val?.HasValue == true)
                    style.Setters.Add(ElementSetter.Create(Typography.KerningProperty, Convert.ToBoolean(source.Kern.Val.Value)));
            }

            if (source.Languages != null)
                Set(style, source.Languages);

            if (source.RunFonts != null)
                style.ApplyRunFonts(source.RunFonts, state);

            if (source.Shading != null)
                style.ApplyShading(source.Shading, state);

            // Caps takes precedence. SmallCaps is looked at only when there is no Caps element,
            // and then only if its value is missing or true.
            if (source.Caps != null)
                style.CellProperties.SetFontCapitals((source.Caps?.Val == null ? true : source.Caps.Val.Value));
            else if (source.SmallCaps != null)
                if (source.SmallCaps?.Val == null || source.SmallCaps.Val.Value)
                    style.Setters.Add(ElementSetter.Create(true, Typography.CapitalsProperty, FontCapitals.SmallCaps, false, true));

            if (source.Strike != null)
                style.Setters.Add(ElementSetter.Create(true, Inline.TextDecorationsProperty, TextDecorations.Strikethrough, false, true));

            if (source.TextEffect != null)
                Set(style, source.TextEffect);

            if (source.Underline != null)
                SetUnderline(style, source.Underline, brush, state);

            // The hidden flag set here is read by ConvertRun, which then leaves the run out of
            // destination. A Vanish element with no value means hidden.
            if (source.Vanish != null)
                style.CellProperties.SetFontHidden((source.Vanish?.Val == null ? true : source.Vanish.Val.Value));

            // A vertical text alignment wins over a position offset. Position is considered only
            // when no alignment is given.
            if (source.VerticalTextAlignment != null)
                Set(style, source.VerticalTextAlignment);
            else if (source.Position != null)
                Set(style, source.Position);

            return style;
        }

        /// <summary>
        /// Builds the style from a style definition's run properties. The steps and their order
        /// match CreateDefaultRunStyle, except that ElementSetter.Create gets one argument fewer in
        /// the toggle calls.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static ResolvedStyle CreateCharacterStyle(wp.StyleRunProperties source, DocxDocumentLoader state)
        {
            Brush brush = null;

            var style = new ResolvedStyle(source);

            // As in the other builders, an explicit false value is passed as a flag instead of
            // skipping the setter.
            if (source.Bold != null)
                style.Setters.Add(ElementSetter.Create(true, Inline.FontWeightProperty, FontWeights.Bold, source.Bold?.Val?.Value == false));

            if (source.BoldComplexScript != null)
                style.ExtraSetters.Add(ElementSetter.Create(true, Inline.FontWeightProperty, FontWeights.Bold, source.BoldComplexScript?.Val?.Value == false));

            if (source.Color != null)
                brush = style.ResolveColor(source.Color, state);

            if (source.FontSize != null)
            {
                if (source.FontSize.Val?.HasValue == true)
                    style.Setters.Add(ElementSetter.Create(Run.FontSizeProperty, ColorHelper.HalfPointsToPixels(source.FontSize.Val.Value)));
            }

            if (source.FontSizeComplexScript != null)
            {
                if (source.FontSizeComplexScript.Val?.HasValue == true)
                    style.ExtraSetters.Add(ElementSetter.Create(Inline.FontSizeProperty, ColorHelper.HalfPointsToPixels(source.FontSizeComplexScript.Val.Value)));
            }

            if (source.Italic != null)
                style.Setters.Add(ElementSetter.Create(true, Inline.FontStyleProperty, FontStyles.Italic, source.Italic?.Val?.Value == false));

            if (source.ItalicComplexScript != null)
                style.ExtraSetters.Add(ElementSetter.Create(true, Inline.FontStyleProperty, FontStyles.Italic, source.ItalicComplexScript?.Val?.Value == false));

            if (source.Kern != null)
            {
                if (source.Kern.Val?.HasValue == true)
                    style.Setters.Add(ElementSetter.Create(Typography.KerningProperty, Convert.ToBoolean(source.Kern.Val.Value)));
            }

            if (source.Languages != null)
                Set(style, source.Languages);

            if (source.RunFonts != null)
                style.ApplyRunFonts(source.RunFonts, state);

            if (source.Shading != null)
                style.ApplyShading(source.Shading, state);

            if (source.Caps != null)
                style.CellProperties.SetFontCapitals((source.Caps?.Val == null ? true : source.Caps.Val.Value));
            else if (source.SmallCaps != null)
                if (source.SmallCaps?.Val == null || source.SmallCaps.Val.Value)
                    style.Setters.Add(ElementSetter.Create(true, Typography.CapitalsProperty, FontCapitals.SmallCaps, false));

            if (source.Strike != null)
                style.Setters.Add(ElementSetter.Create(true, Inline.TextDecorationsProperty, TextDecorations.Strikethrough, false));

            if (source.TextEffect != null)
                Set(style, source.TextEffect);

            if (source.Underline != null)
                SetUnderline(style, source.Underline, brush, state);

            if (source.Vanish != null)
                style.CellProperties.SetFontHidden((source.Vanish?.Val == null ? true : source.Vanish.Val.Value));

            if (source.VerticalTextAlignment != null)
                Set(style, source.VerticalTextAlignment);
            else if (source.Position != null)
                Set(style, source.Position);

            return style;
        }

        /// <summary>
        /// Unlike the other builders, this one walks the child elements in document order. As a
        /// result, later elements see what earlier ones set: the ComplexScript flag, the brush and
        /// the caps flag. Complex-script bold, italic and size go into Setters here, not
        /// ExtraSetters, and only when complexScript is true.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static ResolvedStyle CreateRunStyle(wp.RunProperties source, DocxDocumentLoader state, bool complexScript)
        {
            Brush brush = null;

            var style = new ResolvedStyle(source);

            // Order matters. For example, an Underline that comes before its Color element gets a
            // null brush from this loop.
            foreach (var item in source.Elements())
            {
                // A ComplexScript element replaces the flag passed in from ConvertRun, but only
                // for the elements that follow it.
                if (item is wp.ComplexScript complexScriptElement)
                {
                    if (complexScriptElement.Val?.HasValue == true)
                        complexScript = complexScriptElement.Val.Value;
                }
                else if (item is wp.Bold bold)
                {
                    style.Setters.Add(ElementSetter.Create(true, Inline.FontWeightProperty, FontWeights.Bold, bold?.Val?.Value == false, true));
                }
                else if (item is wp.BoldComplexScript boldComplexScript)
                {
                    // Complex-script bold is applied only when the flag is on. When it is off, the
                    // element is ignored completely.
                    if (complexScript)
                        style.Setters.Add(ElementSetter.Create(true, Inline.FontWeightProperty, FontWeights.Bold, boldComplexScript?.Val?.Value == false, true));
                }
                else if (item is wp.Color color)
                {
                    brush = style.ResolveColor(color, state);
                }
                else if (item is wp.FontSize fontSize)
                {
                    // Unlike the other builders, the font size setter here is created with two
                    // more flag arguments.
                    if (fontSize.Val?.HasValue == true)
                        style.Setters.Add(ElementSetter.Create(Run.FontSizeProperty, ColorHelper.HalfPointsToPixels(fontSize.Val.Value), false, true));
                }
                else if (item is wp.FontSizeComplexScript fontSizeComplexScript)
                {
                    if (complexScript && fontSizeComplexScript.Val?.HasValue == true)
                        style.Setters.Add(ElementSetter.Create(Inline.FontSizeProperty, ColorHelper.HalfPointsToPixels(fontSizeComplexScript.Val.Value)));
                }
                else if (item is wp.Highlight highlight)
                {
                    style.ApplyHighlight(highlight);
                }
                else if (item is wp.Italic italic)
                {
                    style.Setters.Add(ElementSetter.Create(true, Inline.FontStyleProperty, FontStyles.Italic, italic?.Val?.Value == false, true));
                }
                else if (item is wp.ItalicComplexScript italicComplexScript)
                {
                    if (complexScript)
                        style.Setters.Add(ElementSetter.Create(true, Inline.FontStyleProperty, FontStyles.Italic, italicComplexScript?.Val?.Value == false, true));
                }
                else if (item is wp.Kern kern)
                {
                    if (kern.Val?.HasValue == true)
                        style.Setters.Add(ElementSetter.Create(Typography.KerningProperty, Convert.ToBoolean(kern.Val.Value)));
                }
                else if (item is wp.Languages languages)
                {
                    Set(style, languages);
                }
                else if (item is wp.RightToLeftText)
                {
                    style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                }
                else if (item is wp.RunFonts runFonts)
                {
                    style.ApplyRunFonts(runFonts, state);
                }
                else if (item is wp.RunStyle runStyle)
                {
                    // A run style reference becomes the BasedOn of this style. It is resolved by
                    // id through the loader, and it is set only when the reference has a value.
                    if (runStyle.Val?.HasValue == true)
                        style.BasedOn = state.GetStyle(runStyle.Val.Value);
                }
                else if (item is wp.Shading shading)
                {
                    style.ApplyShading(shading, state);
                }
                else if (item is wp.Caps caps)
                {
                    style.CellProperties.SetFontCapitals((caps?.Val == null ? true : caps.Val.Value));
                }
                else if (item is wp.SmallCaps smallCaps && !style.CellProperties.GetFontCapitals().GetValueOrDefault())
                {
                    style.Setters.Add(ElementSetter.Create(true, Typography.CapitalsProperty, FontCapitals.SmallCaps, smallCaps?.Val?.Value == false, true));
                }
                else if (item is wp.Strike strike)
                {
                    style.Setters.Add(ElementSetter.Create(true, Inline.TextDecorationsProperty, TextDecorations.Strikethrough, strike?.Val?.Value == false, true));
                }
                else if (item is wp.TextEffect textEffect)
                {
                    Set(style, textEffect);
                }
                else if (item is wp.Underline underline)
                {
                    // Uses whatever brush the preceding Color element produced. The brush is null
                    // if there was none.
                    SetUnderline(style, underline, brush, state);
                }
                else if (item is wp.Vanish vanish)
                {
                    style.CellProperties.SetFontHidden((vanish?.Val == null ? true : vanish.Val.Value));
                }
                else if (item is wp.VerticalTextAlignment verticalTextAlignment)
                {
                    Set(style, verticalTextAlignment);
                }
                else if (item is wp.Position position)
                {
                    Set(style, position);
                }
            }

            return style;
        }

        /// <summary>
        /// Creates a style from the run properties of the numbering symbols.
        /// </summary>
        /// <param name="source">A reference to the source <see cref="wp.NumberingSymbolRunProperties"/>.</param>
        /// <param name="state">A reference to the <see cref="DocxDocumentLoader"/> providing contextual information used during the conversion process.</param>
        /// <returns>A <see cref="ResolvedStyle"/> with the run properties of the numbering symbols applied.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
        public static ResolvedStyle CreateNumberingSymbolStyle(wp.NumberingSymbolRunProperties source, DocxDocumentLoader state)
        {
            // Builds the style for numbering symbols. It follows the same order as
            // CreateCharacterStyle, and also adds right-to-left flow direction when that element
            // is present.
            Brush brush = null;

            var style = new ResolvedStyle(source);

            if (source.Bold != null)
                style.Setters.Add(ElementSetter.Create(true, Inline.FontWeightProperty, FontWeights.Bold, source.Bold?.Val?.Value == false));

            if (source.BoldComplexScript != null)
                style.ExtraSetters.Add(ElementSetter.Create(true, Inline.FontWeightProperty, FontWeights.Bold, source.BoldComplexScript?.Val?.Value == false));

            if (source.Color != null)
                brush = style.ResolveColor(source.Color, state);

            if (source.FontSize != null)
            {
                if (source.FontSize.Val?.HasValue == true)
                    style.Setters.Add(ElementSetter.Create(Run.FontSizeProperty, ColorHelper.HalfPointsToPixels(source.FontSize.Val.Value)));
            }

            if (source.FontSizeComplexScript != null)
            {
                if (source.FontSizeComplexScript.Val?.HasValue == true)
                    style.ExtraSetters.Add(ElementSetter.Create(Inline.FontSizeProperty, ColorHelper.HalfPointsToPixels(source.FontSizeComplexScript.Val.Value)));
            }

            if (source.Italic != null)
                style.Setters.Add(ElementSetter.Create(true, Inline.FontStyleProperty, FontStyles.Italic, source.Italic?.Val?.Value == false));

            if (source.ItalicComplexScript != null)
                style.ExtraSetters.Add(ElementSetter.Create(true, Inline.FontStyleProperty, FontStyles.Italic, source.ItalicComplexScript?.Val?.Value == false));

            if (source.Kern != null)
            {
                if (source.Kern.Val?.HasValue == true)
                    style.Setters.Add(ElementSetter.Create(Typography.KerningProperty, Convert.ToBoolean(source.Kern.Val.Value)));
            }

            if (source.Languages != null)
                Set(style, source.Languages);

            // The presence of the element alone sets right-to-left flow. Its value is not read.
            if (source.RightToLeftText != null)
                style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));

            if (source.RunFonts != null)
                style.ApplyRunFonts(source.RunFonts, state);

            if (source.Shading != null)
                style.ApplyShading(source.Shading, state);

            if (source.Caps != null)
                style.CellProperties.SetFontCapitals((source.Caps?.Val == null ? true : source.Caps.Val.Value));
            else if (source.SmallCaps != null)
                if (source.SmallCaps?.Val == null || source.SmallCaps.Val.Value)
                    style.Setters.Add(ElementSetter.Create(true, Typography.CapitalsProperty, FontCapitals.SmallCaps, false));

            if (source.Strike != null)
                style.Setters.Add(ElementSetter.Create(true, Inline.TextDecorationsProperty, TextDecorations.Strikethrough, false));

            if (source.TextEffect != null)
                Set(style, source.TextEffect);

            if (source.Underline != null)
                SetUnderline(style, source.Underline, brush, state);

            if (source.Vanish != null)
                style.CellProperties.SetFontHidden((source.Vanish?.Val == null ? true : source.Vanish.Val.Value));

            if (source.VerticalTextAlignment != null)
                Set(style, source.VerticalTextAlignment);
            else if (source.Position != null)
                Set(style, source.Position);

            return style;
        }

        /// <summary>
        /// Maps the alignment value to a BaselineAlignment setter. Any value other than superscript
        /// or subscript resets the alignment to Baseline.
        /// </summary>
        private static void Set(ResolvedStyle st, wp.VerticalTextAlignment element)
        {
            switch (element.Val.Value)
            {
                case wp.VerticalPositionValues.Superscript:
                    st.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.Superscript));
                    break;

                case wp.VerticalPositionValues.Subscript:
                    st.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.Subscript));
                    break;

                default:
                    st.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.Baseline));
                    break;
            }
        }

        /// <summary>
        /// The main language goes into Setters. The bidirectional and East Asian languages go into
        /// ExtraSetters, so they take part only when ConvertRun applies the extra setters.
        /// </summary>
        private static void Set(ResolvedStyle st, wp.Languages element)
        {
            if (element.Val != null && element.Val.HasValue)
            {
                var lang = ColorHelper.ParseXmlLanguage(element.Val.Value);
                if (lang != null)
                {
                    st.Setters.Add(ElementSetter.Create(FrameworkContentElement.LanguageProperty, lang));
                }
            }

            // A value that ParseXmlLanguage cannot turn into a language returns null and adds no
            // setter.
            if (element.Bidi != null && element.Bidi.HasValue)
            {
                var lang = ColorHelper.ParseXmlLanguage(element.Bidi.Value);
                if (lang != null)
                {
                    st.ExtraSetters.Add(ElementSetter.Create(FrameworkContentElement.LanguageProperty, lang));
                }
            }
            if (element.EastAsia != null && element.EastAsia.HasValue)
            {
                var lang = ColorHelper.ParseXmlLanguage(element.EastAsia.Value);
                if (lang != null)
                {
                    st.ExtraSetters.Add(ElementSetter.Create(FrameworkContentElement.LanguageProperty, lang));
                }
            }
        }

        /// <summary>
        /// Only the sign of the position offset matters; the distance is dropped.
        /// </summary>
        private static void Set(ResolvedStyle st, wp.Position element)
        {
            if (element.Val?.HasValue != true)
                return;

            // The value is in half-points, and integer division truncates toward zero. For
            // example, "6" becomes 3 and gives Superscript, "-4" becomes -2 and gives Subscript,
            // and "1" or "-1" becomes 0 and adds nothing.
            var points = ColorHelper.ParseInt(element.Val.Value) / 2;
            if (points == 0)
                return;

            st.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, points < 0 ? BaselineAlignment.Subscript : BaselineAlignment.Superscript));
        }

        /// <summary>
        /// Always starts from the standard single underline and replaces it with a copy that has a
        /// pen matching the underline type. It then adds a TextDecorations setter, except for
        /// UnderlineValues.None, which returns without adding a setter.
        /// </summary>
        private static void SetUnderline(ResolvedStyle st, wp.Underline element, Brush brush, DocxDocumentLoader state)
        {
            var decorations = new TextDecorationCollection(TextDecorations.Underline);

            if (decorations.Count > 0)
            {
                // CreateThemeBrush combines the underline's own color and theme attributes with
                // the incoming run color brush. The result is the pen color for every case below.
                brush = WordStyleConverter.CreateThemeBrush(element.Color, element.ThemeColor, element.ThemeShade, element.ThemeTint, brush as SolidColorBrush, state);

                var td = decorations[0];
                TextDecoration newTd = null;
                // An Underline with no value is drawn as a plain thin line with a 0.5 pen.
                if (element.Val == null)
                {
                    newTd = td.Clone();
                    newTd.Pen = new Pen(brush, 0.5);
                }
                else
                {
                    // Heavy and thick kinds use a pen width of 1, and the rest use 0.5. WPF dash
                    // lengths are multiples of the pen width. For example, Dash {12, 8} at 0.5
                    // draws the same 6 by 4 unit pattern as DashedHeavy {6, 4} at 1.
                    switch (element.Val.Value)
                    {
                        case wp.UnderlineValues.DashedHeavy:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 1);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 6, 4 }, 0);
                            break;
                        case wp.UnderlineValues.DottedHeavy:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 1);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 1, 3 }, 0);
                            break;
                        case wp.UnderlineValues.DashLongHeavy:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 1);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 20, 10 }, 0);
                            break;
                        case wp.UnderlineValues.DashDotHeavy:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 1);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 1, 4, 6, 4 }, 0);
                            break;
                        case wp.UnderlineValues.DashLong:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 0.5);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 24, 14 }, 0);
                            break;
                        case wp.UnderlineValues.DashDotDotHeavy:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 1);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 1, 4, 1, 4, 6, 4 }, 0);
                            break;
                        case wp.UnderlineValues.DotDash:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 0.5);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 2, 5, 12, 5 }, 0);
                            break;
                        case wp.UnderlineValues.DotDotDash:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 0.5);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 2, 5, 2, 5, 12, 5 }, 0);
                            break;
                        // None returns before the setter is added, so the style keeps whatever
                        // text decorations other layers provide.
                        case wp.UnderlineValues.None:
                            return;
                        case wp.UnderlineValues.Single:
                        case wp.UnderlineValues.Words:
                        case wp.UnderlineValues.Double:
                        case wp.UnderlineValues.Wave:
                        case wp.UnderlineValues.WavyHeavy:
                        case wp.UnderlineValues.WavyDouble:
                        // Double, wavy and word-only kinds share the single thin line. The default
                        // label is grouped here, so any unlisted value gets the same line.
                        default:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 0.5);
                            break;
                        // Thick is a solid line at twice the normal width.
                        case wp.UnderlineValues.Thick:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 1);
                            break;
                        case wp.UnderlineValues.Dotted:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 0.5);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 2, 4 }, 0);
                            break;
                        case wp.UnderlineValues.Dash:
                            newTd = td.Clone();
                            newTd.Pen = new Pen(brush, 0.5);
                            newTd.Pen.DashStyle = new DashStyle(new double[] { 12, 8 }, 0);
                            break;
                    }
                }

                // The clone replaces the original underline, so the collection still holds exactly
                // one decoration.
                if (newTd != null)
                {
                    decorations.Remove(td);
                    decorations.Add(newTd);
                }
            }

            st.Setters.Add(ElementSetter.Create(Inline.TextDecorationsProperty, decorations));
        }

        /// <summary>
        /// Returns at once for a null style or an effect with no value. None of the listed effect
        /// values adds a setter.
        /// </summary>
        private static void Set(ResolvedStyle st, wp.TextEffect element)
        {
            if (st == null || element.Val == null || !element.Val.HasValue)
                return;

            switch (element.Val.Value)
            {
                case wp.TextEffectValues.BlinkBackground:
                case wp.TextEffectValues.Sparkle:
                case wp.TextEffectValues.AntsBlack:
                case wp.TextEffectValues.AntsRed:
                case wp.TextEffectValues.Lights:
                case wp.TextEffectValues.Shimmer:
                case wp.TextEffectValues.None:
                    break;
            }
        }

        /// <summary>
        /// True only for a non-empty string whose first character code is above 255, meaning it
        /// lies outside Latin-1. For example, "abc" and "" give false, while text starting with a
        /// CJK character gives true. ConvertRun uses the result as the complex-script flag and to
        /// decide whether extra setters apply.
        /// </summary>
        static bool IsEmptyText(string value) => !string.IsNullOrEmpty(value) && value[0] > 255;

        #endregion Methods.
    }
}
