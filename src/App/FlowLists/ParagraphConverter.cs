namespace App.FlowLists
{
    using System.Windows;
    using System.Windows.Documents;
    using App.PictureConversion;
    using App.Shapes;
    using W = DocumentFormat.OpenXml.Wordprocessing;

    /// <summary>
    /// Converts Open XML paragraphs into WPF paragraphs.
    /// </summary>
    internal sealed class ParagraphConverter
    {
        /// <summary>
        /// Contains the default style.
        /// </summary>
        private static ResolvedStyle defaultStyle = null;

        /// <summary>
        /// Contains the default style identifier.
        /// </summary>
        private static string defaultStyleId = null;

        /// <summary>
        /// Contains the paragraph that collects the runs of the paragraph mark.
        /// </summary>
        private Paragraph markParagraph = new Paragraph();

        #region Methods.Public.Static

        /// <summary>
        /// Gets the default style of a <see cref="T:System.Windows.Documents.Paragraph"/> element.
        /// </summary>
        ///
        /// <returns>
        ///     A copy of the <see cref="T:App.Shapes.ResolvedStyle"/> instance containing the default style
        ///     of a <see cref="T:System.Windows.Documents.Paragraph"/> element,
        ///     if any; <b>null</b> otherwise.
        /// </returns>
        public static ResolvedStyle GetDefaultStyle()
        {
            // A clone is returned so that callers merging styles never change the shared default
            // style.
            return defaultStyle != null ? defaultStyle.CloneStyle() : null;
        }

        /// <summary>
        /// Sets the default style of a <see cref="T:System.Windows.Documents.Paragraph"/> element.
        /// </summary>
        ///
        /// <param name="style">
        ///     A <see cref="T:App.Shapes.ResolvedStyle"/> instance containing the default style
        ///     of a <see cref="T:System.Windows.Documents.Paragraph"/> element,
        ///     if any; <b>null</b> otherwise.
        /// </param>
        public static void SetDefaultStyle(ResolvedStyle style)
        {
            // The default style is static and shared by every converter, so it must be reset
            // between documents through ResetDefaults.
            ParagraphConverter.defaultStyle = style;
        }

        /// <summary>
        /// Gets the default style identifier
        /// of a <see cref="T:System.Windows.Documents.Paragraph"/> element.
        /// </summary>
        ///
        /// <returns>
        ///     A <see cref="T:System.String"/> value
        ///     containing the default style identifier
        ///     of a <see cref="T:System.Windows.Documents.Paragraph"/> element,
        ///     if any; <b>null</b> otherwise.
        /// </returns>
        public static string GetDefaultStyleId()
        {
            return defaultStyleId;
        }

        /// <summary>
        /// Sets the default style identifier
        /// of a <see cref="T:System.Windows.Documents.Paragraph"/> element.
        /// </summary>
        ///
        /// <param name="styleId">
        ///     A <see cref="T:System.String"/> value
        ///     containing the default style identifier
        ///     of a <see cref="T:System.Windows.Documents.Paragraph"/> element,
        ///     if any; <b>null</b> otherwise.
        /// </param>
        public static void SetDefaultStyleId(string styleId)
        {
            defaultStyleId = styleId;
        }

        #endregion Methods.Public.Static

        /// <summary>
        /// Clears the default style and the default style identifier.
        /// </summary>
        public static void ResetDefaults()
        {
            ParagraphConverter.SetDefaultStyle(null);
            ParagraphConverter.SetDefaultStyleId(null);
        }

        #region Methods.Private.Static

        /// <summary>
        ///  Converts an Open XML <b>ParagraphPropertiesBaseStyle</b> into a <b>Style</b>.
        /// </summary>
        ///
        /// <param name="properties">
        ///     The Open XML <b>ParagraphPropertiesBaseStyle</b>.
        /// </param>
        ///
        /// <param name="loader">
        ///     Contains options used when converting a Word document
        ///     into a <see cref="T:System.Windows.Documents.FixedDocument"/> element.
        /// </param>
        ///
        /// <returns>
        ///     The converted <b>Style</b>.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static ResolvedStyle BuildStyleFromParagraphBase(W.ParagraphPropertiesBaseStyle properties, DocxDocumentLoader loader)
        {
            // The four builders repeat the same property handling. Direction is read first because
            // indentation and justification depend on it, so this order must be kept.
            var style = new ResolvedStyle(properties);

            // The document's flow direction is the starting point, and the text direction or
            // bidirectional settings below can switch it to right-to-left.
            FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();

            if (properties.TextDirection != null)
            {
                // The value of the bidirectional flow direction is set
                // from the value of the text direction element
                if (properties.TextDirection.Val != null && properties.TextDirection.Val.Value == W.TextDirectionValues.BottomToTopLeftToRight)
                {
                    flowDirection = FlowDirection.RightToLeft;
                    style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                }
            }

            if (properties.BiDi != null)
            {
                // A bidirectional element with no value counts as enabled.
                if (properties.BiDi.Val == null || properties.BiDi.Val.Value)
                {
                    flowDirection = FlowDirection.RightToLeft;
                    style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                }
            }

            if (properties.ContextualSpacing != null)
            {
                // A contextual spacing element with no value counts as enabled.
                if (properties.ContextualSpacing.Val == null || !properties.ContextualSpacing.Val.HasValue)
                {
                    style.IsLinked = true;
                }
                else
                {
                    style.IsLinked = properties.ContextualSpacing.Val.Value;
                }
            }

            if (properties.Indentation != null)
            {
                ApplyIndentation(style, properties.Indentation, flowDirection, false);
            }

            if (properties.Justification != null)
            {
                ApplyJustification(style, properties.Justification, flowDirection);
            }
            else
            {
                // Without a justification, the document alignment is used. Left and Right are
                // mirrored in right-to-left paragraphs, so Left aligns them to the right and Right
                // to the left.
                var defaultAlignment = loader.GetPageSettings().GetTextAlignment();

                switch (defaultAlignment)
                {
                    case TextAlignment.Left:
                        style.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, flowDirection == FlowDirection.RightToLeft ? TextAlignment.Right : TextAlignment.Left));
                        break;

                    case TextAlignment.Right:
                        style.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, flowDirection == FlowDirection.RightToLeft ? TextAlignment.Left : TextAlignment.Right));
                        break;

                    default:
                        style.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, loader.GetPageSettings().GetTextAlignment()));
                        break;
                }
            }

            // Numbering
            if (properties.NumberingProperties != null)
            {
                style.ApplyNumbering(properties.NumberingProperties, loader);
            }

            if (properties.PageBreakBefore != null)
            {
                // A page break element with no value counts as enabled.
                if (properties.PageBreakBefore.Val == null || properties.PageBreakBefore.Val.Value)
                {
                    style.Setters.Add(ElementSetter.Create(Block.BreakPageBeforeProperty, true));
                }
            }

            // Borders
            if (properties.ParagraphBorders != null)
            {
                style.ApplyParagraphBorders(properties.ParagraphBorders, loader);
            }

            // Shading
            if (properties.Shading != null)
            {
                style.ApplyShading(properties.Shading, loader);
            }

            // Line and spacing
            if (properties.SpacingBetweenLines != null)
            {
                style.ApplySpacing(properties.SpacingBetweenLines);
            }

            // Paragraph alignment
            if (properties.TextAlignment != null)
            {
                ApplyVerticalTextAlignment(style, properties.TextAlignment);
            }

            return style;
        }

        /// <summary>
        ///  Converts an Open XML <b>ParagraphProperties</b> into a <b>Style</b>.
        /// </summary>
        ///
        /// <param name="properties">
        ///     The Open XML <b>ParagraphProperties</b>.
        /// </param>
        ///
        /// <param name="loader">
        ///     Contains options used when converting a Word document
        ///     into a <see cref="T:System.Windows.Documents.FixedDocument"/> element.
        /// </param>
        ///
        /// <returns>
        ///     The converted <b>Style</b>.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
        public static ResolvedStyle BuildStyleFromParagraphProperties(W.ParagraphProperties properties, DocxDocumentLoader loader)
        {
            var style = new ResolvedStyle(properties);

            FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();

            // Direct properties are walked in document order, so the direction is only known to
            // the indentation and justification that come after it.
            foreach (var element in properties.Elements())
            {
                W.TextDirection textDirection = element as W.TextDirection;

                if (textDirection != null)
                {
                    // The value of the bidirectional flow direction is set
                    // from the value of the text direction element
                    if (textDirection.Val != null && textDirection.Val.Value == W.TextDirectionValues.BottomToTopLeftToRight)
                    {
                        flowDirection = FlowDirection.RightToLeft;
                        style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                    }

                    continue;
                }

                W.BiDi biDi = element as W.BiDi;

                if (biDi != null)
                {
                    if (biDi.Val == null || biDi.Val.Value)
                    {
                        flowDirection = FlowDirection.RightToLeft;
                        style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                    }

                    continue;
                }

                W.ContextualSpacing contextualSpacing = element as W.ContextualSpacing;

                if (contextualSpacing != null)
                {
                    if (contextualSpacing.Val == null || !contextualSpacing.Val.HasValue)
                    {
                        style.IsLinked = true;
                    }
                    else
                    {
                        style.IsLinked = contextualSpacing.Val.Value;
                    }

                    continue;
                }

                W.Indentation indentation = element as W.Indentation;

                if (indentation != null)
                {
                    ApplyIndentation(style, indentation, flowDirection, true);

                    continue;
                }

                W.Justification justification = element as W.Justification;

                if (justification != null)
                {
                    ApplyJustification(style, justification, flowDirection);

                    continue;
                }

                // Numbering
                W.NumberingProperties numberingProperties = element as W.NumberingProperties;

                if (numberingProperties != null)
                {
                    style.ApplyNumbering(numberingProperties, loader);

                    continue;
                }

                W.PageBreakBefore pageBreakBefore = element as W.PageBreakBefore;

                if (pageBreakBefore != null)
                {
                    if (pageBreakBefore.Val == null || pageBreakBefore.Val.Value)
                    {
                        style.Setters.Add(ElementSetter.Create(Block.BreakPageBeforeProperty, true));
                    }

                    continue;
                }

                // Borders
                W.ParagraphBorders paragraphBorders = element as W.ParagraphBorders;

                if (paragraphBorders != null)
                {
                    style.ApplyParagraphBorders(paragraphBorders, loader);

                    continue;
                }

                W.ParagraphStyleId paragraphStyleId = element as W.ParagraphStyleId;

                if (paragraphStyleId != null)
                {
                    if (paragraphStyleId.Val != null)
                    {
                        // A style identifier that is missing from the catalog is ignored, and the
                        // paragraph keeps its current base style.
                        var catalogStyle = loader.GetStyle(paragraphStyleId.Val.Value);

                        // Check if we got the style identifier from the catalog of styles
                        if (catalogStyle != null)
                        {
                            style.StyleId = paragraphStyleId.Val.Value;
                            style.StyleType = catalogStyle.StyleType;
                            style.BasedOn = catalogStyle;
                        }
                    }

                    continue;
                }

                W.SectionProperties sectionProperties = element as W.SectionProperties;

                if (sectionProperties != null)
                {
                    // Only section properties inside the paragraph properties are applied here;
                    // they can set the flow direction and baseline alignment.
                    ApplySectionProperties(style, sectionProperties);

                    continue;
                }

                // Shading
                W.Shading shading = element as W.Shading;

                if (shading != null)
                {
                    style.ApplyShading(shading, loader);

                    continue;
                }

                // Line and spacing
                W.SpacingBetweenLines spacingBetweenLines = element as W.SpacingBetweenLines;

                if (spacingBetweenLines != null)
                {
                    style.ApplySpacing(spacingBetweenLines);

                    continue;
                }

                // Paragraph alignment
                W.TextAlignment textAlignment = element as W.TextAlignment;

                if (textAlignment != null)
                {
                    ApplyVerticalTextAlignment(style, textAlignment);

                    continue;
                }
            }

            return style;
        }

        /// <summary>
        ///  Converts an Open XML <b>StyleParagraphProperties</b> into a <b>Style</b>.
        /// </summary>
        ///
        /// <param name="properties">
        ///     The Open XML <b>StyleParagraphProperties</b>.
        /// </param>
        ///
        /// <param name="loader">
        ///     Contains options used when converting a Word document
        ///     into a <see cref="T:System.Windows.Documents.FixedDocument"/> element.
        /// </param>
        ///
        /// <returns>
        ///     The converted <b>Style</b>.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static ResolvedStyle BuildStyleFromStyleProperties(W.StyleParagraphProperties properties, DocxDocumentLoader loader)
        {
            var style = new ResolvedStyle(properties);

            FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();

            if (properties.TextDirection != null)
            {
                // The value of the bidirectional flow direction is set
                // from the value of the text direction element
                if (properties.TextDirection.Val != null && properties.TextDirection.Val.Value == W.TextDirectionValues.BottomToTopLeftToRight)
                {
                    flowDirection = FlowDirection.RightToLeft;
                    style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                }
            }

            if (properties.BiDi != null)
            {
                if ((properties.BiDi.Val == null) || (properties.BiDi.Val.Value == true))
                {
                    flowDirection = FlowDirection.RightToLeft;
                    style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                }
            }

            if (properties.ContextualSpacing != null)
            {
                if (properties.ContextualSpacing.Val == null || !properties.ContextualSpacing.Val.HasValue)
                {
                    style.IsLinked = true;
                }
                else
                {
                    style.IsLinked = properties.ContextualSpacing.Val.Value;
                }
            }

            if (properties.Indentation != null)
            {
                ApplyIndentation(style, properties.Indentation, flowDirection, false);
            }

            if (properties.Justification != null)
            {
                ApplyJustification(style, properties.Justification, flowDirection);
            }

            // Numbering
            if (properties.NumberingProperties != null)
            {
                style.ApplyNumbering(properties.NumberingProperties, loader);
            }

            if (properties.PageBreakBefore != null)
            {
                if (properties.PageBreakBefore.Val == null || properties.PageBreakBefore.Val.Value)
                {
                    style.Setters.Add(ElementSetter.Create(Block.BreakPageBeforeProperty, true));
                }
            }

            // Borders
            if (properties.ParagraphBorders != null)
            {
                style.ApplyParagraphBorders(properties.ParagraphBorders, loader);
            }

            // Shading
            if (properties.Shading != null)
            {
                style.ApplyShading(properties.Shading, loader);
            }

            // Line and spacing
            if (properties.SpacingBetweenLines != null)
            {
                style.ApplySpacing(properties.SpacingBetweenLines);
            }

            // Paragraph alignment
            if (properties.TextAlignment != null)
            {
                ApplyVerticalTextAlignment(style, properties.TextAlignment);
            }

            return style;
        }

        /// <summary>
        ///  Converts an Open XML <b>PreviousParagraphProperties</b> into a <b>Style</b>.
        /// </summary>
        /// <param name="previousProperties">
        ///     The Open XML <b>PreviousParagraphProperties</b>.
        /// </param>
        ///
        /// <param name="loader">
        ///     Contains options used when converting a Word document
        ///     into a <see cref="T:System.Windows.Documents.FixedDocument"/> element.
        /// </param>
        ///
        /// <returns>
        ///     The converted <b>Style</b>.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static ResolvedStyle BuildStyleFromPreviousProperties(W.PreviousParagraphProperties previousProperties, DocxDocumentLoader loader)
        {
            var style = new ResolvedStyle(previousProperties);

            FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();

            if (previousProperties.TextDirection != null)
            {
                // The value of the bidirectional flow direction is set
                // from the value of the text direction element
                if (previousProperties.TextDirection.Val != null && previousProperties.TextDirection.Val.Value == W.TextDirectionValues.BottomToTopLeftToRight)
                {
                    flowDirection = FlowDirection.RightToLeft;
                    style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                }
            }

            if (previousProperties.BiDi != null)
            {
                if (previousProperties.BiDi.Val == null || previousProperties.BiDi.Val.Value)
                {
                    flowDirection = FlowDirection.RightToLeft;
                    style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                }
            }

            if (previousProperties.ContextualSpacing != null)
            {
                if (previousProperties.ContextualSpacing.Val == null || !previousProperties.ContextualSpacing.Val.HasValue)
                {
                    style.IsLinked = true;
                }
                else
                {
                    style.IsLinked = previousProperties.ContextualSpacing.Val.Value;
                }
            }

            if (previousProperties.Indentation != null)
            {
                ApplyIndentation(style, previousProperties.Indentation, flowDirection, false);
            }

            if (previousProperties.Justification != null)
            {
                ApplyJustification(style, previousProperties.Justification, flowDirection);
            }

            // Numbering
            if (previousProperties.NumberingProperties != null)
            {
                style.ApplyNumbering(previousProperties.NumberingProperties, loader);
            }

            if (previousProperties.PageBreakBefore != null)
            {
                if (previousProperties.PageBreakBefore.Val == null || previousProperties.PageBreakBefore.Val.Value)
                {
                    style.Setters.Add(ElementSetter.Create(Block.BreakPageBeforeProperty, true));
                }
            }

            // Borders
            if (previousProperties.ParagraphBorders != null)
            {
                style.ApplyParagraphBorders(previousProperties.ParagraphBorders, loader);
            }

            if (previousProperties.ParagraphStyleId != null)
            {
                if (previousProperties.ParagraphStyleId.Val != null)
                {
                    var catalogStyle = loader.GetStyle(previousProperties.ParagraphStyleId.Val.Value);

                    // Check if we got the style identifier from the catalog of styles
                    if (catalogStyle != null)
                    {
                        style.StyleId = previousProperties.ParagraphStyleId.Val.Value;
                        style.StyleType = catalogStyle.StyleType;
                        style.BasedOn = catalogStyle;
                    }
                }
            }

            // Shading
            if (previousProperties.Shading != null)
            {
                style.ApplyShading(previousProperties.Shading, loader);
            }

            // Line and spacing
            if (previousProperties.SpacingBetweenLines != null)
            {
                style.ApplySpacing(previousProperties.SpacingBetweenLines);
            }

            // Paragraph alignment
            if (previousProperties.TextAlignment != null)
            {
                ApplyVerticalTextAlignment(style, previousProperties.TextAlignment);
            }

            return style;
        }

        #region Methods.Private.Static.Helpers

        /// <summary>
        /// Converts an Open XML text alignment into
        /// a WPF baseline alignment value for runs.
        /// </summary>
        ///
        /// <param name="style">
        ///     The WPF style to update.
        /// </param>
        ///
        /// <param name="textAlignment">
        ///     The Open XML text alignment to convert.
        /// </param>
        private static void ApplyVerticalTextAlignment(ResolvedStyle style, W.TextAlignment textAlignment)
        {
            // A vertical alignment with no value adds no setter, and values without a case are
            // ignored.
            if (textAlignment.Val == null)
            {
                return;
            }

            switch (textAlignment.Val.Value)
            {
                case W.VerticalTextAlignmentValues.Top:
                    style.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.TextTop));
                    break;

                case W.VerticalTextAlignmentValues.Center:
                    style.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.Center));
                    break;

                case W.VerticalTextAlignmentValues.Baseline:
                    style.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.Baseline));
                    break;

                case W.VerticalTextAlignmentValues.Bottom:
                    style.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.TextBottom));
                    break;
            }
        }

        /// <summary>
        /// Converts an Open XML justification into
        /// a WPF alignment value for text.
        /// </summary>
        ///
        /// <param name="style">
        ///     The WPF style to update.
        /// </param>
        ///
        /// <param name="justification">
        ///     The Open XML justification to convert.
        /// </param>
        ///
        /// <param name="flowDirection">
        ///     The current bidirectional flow direction, as a <see cref="T:System.Windows.FlowDirection"/> value.
        /// </param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        private static void ApplyJustification(ResolvedStyle style, W.Justification justification, FlowDirection flowDirection)
        {
            // A justification with no value adds no setter and keeps the inherited alignment.
            if (justification.Val == null)
            {
                return;
            }

            switch (justification.Val.Value)
            {
                case W.JustificationValues.Left:
                    style.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, TextAlignment.Left));
                    break;

                case W.JustificationValues.Center:
                    style.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, TextAlignment.Center));
                    break;

                case W.JustificationValues.Right:
                    style.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, TextAlignment.Right));
                    break;

                case W.JustificationValues.Both:
                    style.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, TextAlignment.Justify));
                    break;

                // Start and End depend on the flow direction; in right-to-left text Start means
                // right and End means left.
                case W.JustificationValues.Start:
                    style.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, flowDirection == FlowDirection.RightToLeft ? TextAlignment.Right : TextAlignment.Left));
                    break;

                case W.JustificationValues.End:
                    style.Setters.Add(ElementSetter.Create(Block.TextAlignmentProperty, flowDirection == FlowDirection.RightToLeft ? TextAlignment.Left : TextAlignment.Right));
                    break;
            }
        }

        /// <summary>
        /// Converts Open XML indentation to WPF padding and text indentation values.
        /// </summary>
        ///
        /// <param name="style">
        ///     The WPF style to update.
        /// </param>
        ///
        /// <param name="indentation">
        ///     The Open XML indentation to convert.
        /// </param>
        ///
        /// <param name="flowDirection">
        ///     The current bidirectional flow direction, as a <see cref="T:System.Windows.FlowDirection"/> value.
        /// </param>
        ///
        /// <param name="overwrite">
        ///     Whether to overwrite the current value of padding.
        /// </param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        private static void ApplyIndentation(ResolvedStyle style, W.Indentation indentation, FlowDirection flowDirection, bool overwrite)
        {
            var padding = new Thickness();
            double value;
            int count = 0;

            // Left indentation
            if (indentation.Left != null && indentation.Left.HasValue)
            {
                // Values are twentieths of a point, so dividing by 20 gives points before scaling
                // by the point factor. For example, 720 becomes 36 points times the point factor.
                value = (App.Documents.ColorHelper.ParseDouble(indentation.Left.Value) / 20.0) * App.Documents.ColorHelper.GetPointFactor();

                // A negative indent is ignored and is not counted, so the padding on that side
                // stays at zero.
                if (value >= 0)
                {
                    count++;
                    padding.Left = value;
                }
            }

            // Right indentation
            if (indentation.Right != null && indentation.Right.HasValue)
            {
                value = (App.Documents.ColorHelper.ParseDouble(indentation.Right.Value) / 20.0) * App.Documents.ColorHelper.GetPointFactor();

                if (value >= 0)
                {
                    count++;
                    padding.Right = value;
                }
            }

            // Start indentation
            if (indentation.Start != null && indentation.Start.HasValue)
            {
                value = (App.Documents.ColorHelper.ParseDouble(indentation.Start.Value) / 20.0) * App.Documents.ColorHelper.GetPointFactor();

                if (value >= 0)
                {
                    count++;

                    // Start and end follow the reading direction: in right-to-left text the start
                    // is the right side. They are applied after left and right, so they override
                    // those sides when both are given.
                    if (flowDirection == FlowDirection.RightToLeft)
                    {
                        padding.Right = value;
                    }
                    else
                    {
                        padding.Left = value;
                    }
                }
            }

            // End indentation
            if (indentation.End != null && indentation.End.HasValue)
            {
                value = (App.Documents.ColorHelper.ParseDouble(indentation.End.Value) / 20.0) * App.Documents.ColorHelper.GetPointFactor();

                if (value >= 0)
                {
                    count++;

                    if (flowDirection == FlowDirection.RightToLeft)
                    {
                        padding.Left = value;
                    }
                    else
                    {
                        padding.Right = value;
                    }
                }
            }

            // The padding is set only if at least one side was given, so a missing element does
            // not clear padding inherited from a base style.
            if (count != 0)
            {
                // The overwrite flag is true only for direct paragraph formatting, which must
                // replace padding from the paragraph's style.
                style.Setters.Add(ElementSetter.Create(Block.PaddingProperty, padding, false, overwrite));
            }

            // First line and hanging
            value = 0;

            // A hanging indent takes priority over a first-line indent and becomes a negative text
            // indent, which pulls the first line outward.
            if (indentation.Hanging != null && indentation.Hanging.HasValue)
            {
                value = -((App.Documents.ColorHelper.ParseDouble(indentation.Hanging.Value) / 20.0) * App.Documents.ColorHelper.GetPointFactor());
            }
            else if (indentation.FirstLine != null && indentation.FirstLine.HasValue)
            {
                value = (App.Documents.ColorHelper.ParseDouble(indentation.FirstLine.Value) / 20.0) * App.Documents.ColorHelper.GetPointFactor();
            }

            // A text indent of zero is never set, so one inherited from the base style is kept.
            if (value != 0)
            {
                style.Setters.Add(ElementSetter.Create(Paragraph.TextIndentProperty, value));
            }
        }

        /// <summary>
        /// Converts an Open XML section properties into a WPF style.
        /// </summary>
        ///
        /// <param name="style">
        ///     The WPF style to update.
        /// </param>
        ///
        /// <param name="sectionProperties">
        ///     The Open XML section properties to convert.
        /// </param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        private static void ApplySectionProperties(ResolvedStyle style, W.SectionProperties sectionProperties)
        {
            foreach (var element in sectionProperties.Elements())
            {
                W.TextDirection textDirection = element as W.TextDirection;

                if (textDirection != null)
                {
                    if (textDirection.Val != null)
                    {
                        switch (textDirection.Val.Value)
                        {
                            // These text directions are treated as left-to-right; the other two
                            // listed cases are treated as right-to-left, and all remaining values
                            // are ignored.
                            case W.TextDirectionValues.LefToRightTopToBottom:
                            case W.TextDirectionValues.TopToBottomRightToLeft:
                                style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.LeftToRight));
                                break;

                            case W.TextDirectionValues.BottomToTopLeftToRight:
                            case W.TextDirectionValues.LefttoRightTopToBottomRotated:
                                style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                                break;
                        }
                    }

                    continue;
                }

                W.VerticalTextAlignmentOnPage verticalAlignment = element as W.VerticalTextAlignmentOnPage;

                if (verticalAlignment != null)
                {
                    if (verticalAlignment.Val != null)
                    {
                        switch (verticalAlignment.Val.Value)
                        {
                            case W.VerticalJustificationValues.Top:
                                style.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.TextTop));
                                break;

                            case W.VerticalJustificationValues.Center:
                                style.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.Center));
                                break;

                            case W.VerticalJustificationValues.Bottom:
                                style.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.TextBottom));
                                break;

                            // Vertical justification on the page is approximated as baseline
                            // alignment of runs; Both maps to the normal baseline.
                            case W.VerticalJustificationValues.Both:
                                style.Setters.Add(ElementSetter.Create(Inline.BaselineAlignmentProperty, BaselineAlignment.Baseline));
                                break;
                        }
                    }

                    continue;
                }

                W.BiDi biDi = element as W.BiDi;
                if (biDi != null)
                {
                    if ((biDi.Val == null) || (biDi.Val.Value == true))
                    {
                        style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
                    }

                    continue;
                }
            }
        }

        /// <summary>
        /// Sets the padding, margin and border properties of a WPF paragraph.
        /// The horizontal spacing of the borders is moved into the margin.
        /// The borders shared with the previous paragraph are merged,
        /// and the between border is applied to the previous paragraph, if it is defined.
        /// </summary>
        ///
        /// <param name="previous">
        ///     The first paragraph, of type <see cref="T:System.Windows.Documents.Paragraph"/>.
        ///     This parameter is optional, if the value is null, it won't be updated.
        /// </param>
        ///
        /// <param name="current">
        ///     The second paragraph, of type <see cref="T:System.Windows.Documents.Paragraph"/>.
        /// </param>
        ///
        /// <param name="style">
        ///     The style of the second paragraph.
        /// </param>
        ///
        /// <param name="loader">
        ///     Contains options used when converting a Word document
        ///     into a <see cref="T:System.Windows.Documents.FixedDocument"/> element.
        /// </param>
        private static void MergeParagraphBorders(Paragraph previous, Paragraph current, ResolvedStyle style, DocxDocumentLoader loader)
        {
            // Paragraphs without border rules keep their padding and margins exactly as they are,
            // and no merge with the previous paragraph is attempted.
            if (style.ParagraphBorders == null)
            {
                return;
            }

            var padding = current.Padding;

            // The current padding is recorded as the inner spacing before the outer spacing is
            // added, so a later merge can restore the padding that existed before the borders.
            style.ParagraphBorders.SetInnerSpacing(padding);

            padding.Left += style.ParagraphBorders.GetOuterSpacing().Left;
            padding.Top += style.ParagraphBorders.GetOuterSpacing().Top;
            padding.Right += style.ParagraphBorders.GetOuterSpacing().Right;
            padding.Bottom += style.ParagraphBorders.GetOuterSpacing().Bottom;

            // Horizontal border spacing is moved from the padding into the margin, so the border
            // is drawn outside the text area. For example, a left padding of 4 and a left margin
            // of 10 become a left padding of 0 and a left margin of 14.
            if (padding.Left != 0)
            {
                var leftMargin = current.Margin;

                leftMargin.Left += padding.Left;
                padding.Left = 0;

                current.Margin = leftMargin;
            }

            if (padding.Right != 0)
            {
                var rightMargin = current.Margin;

                rightMargin.Right += padding.Right;
                padding.Right = 0;

                current.Margin = rightMargin;
            }

            // Padding
            current.Padding = padding;

            // With no previous paragraph only this paragraph's own spacing is adjusted.
            if (previous == null)
            {
                return;
            }

            ResolvedStyle previousStyle = previous.Style as ResolvedStyle;

            // Merge the borders only if both paragraphs have the same style and borders
            if (previousStyle == null ||
                previousStyle.StyleId != style.StyleId ||
                !DocumentBorders.ParagraphBorderLayer.AreParagraphBordersEqual(previousStyle, style))
            {
                return;
            }

            // Remove the top border of the bottom paragraph
            if (previousStyle.HasTopBorder && style.HasTopBorder)
            {
                // If the borders are the same, keep only the space between lines
                var currentThickness = current.BorderThickness;

                // The top border of the lower paragraph is removed so the two paragraphs show a
                // single box, and its top padding goes back to the inner spacing, which drops the
                // outer border spacing.
                current.BorderThickness = new Thickness(currentThickness.Left, 0, currentThickness.Right, currentThickness.Bottom);

                var currentPadding = current.Padding;

                current.Padding = new Thickness(
                                currentPadding.Left,
                                style.ParagraphBorders.GetInnerSpacing().Top,
                                currentPadding.Right,
                                currentPadding.Bottom);
            }

            // Remove the bottom border of the top paragraph
            if (previousStyle.HasBottomBorder && style.HasBottomBorder)
            {
                var previousThickness = previous.BorderThickness;

                // The bottom border of the upper paragraph is removed in the same way, and its
                // bottom padding goes back to the previous style's inner spacing.
                previous.BorderThickness = new Thickness(previousThickness.Left, previousThickness.Top, previousThickness.Right, 0);

                var previousPadding = previous.Padding;

                previous.Padding = new Thickness(
                                previousPadding.Left,
                                previousPadding.Top,
                                previousPadding.Right,
                                previousStyle.ParagraphBorders.GetInnerSpacing().Bottom);
            }

            // Use the between border to divide the paragraphs
            if (style.ParagraphBorders.GetBorders().BetweenBorder == null)
            {
                // Without a between border the merged paragraphs show no divider line.
                return;
            }

            double borderWidth;
            double borderSpace;
            var borderBrush = DocumentBorders2.BorderSpec.ResolveColorBrush(style.ParagraphBorders.GetBorders().BetweenBorder, loader, out borderWidth, out borderSpace);

            var thickness = previous.BorderThickness;

            // The between border becomes the bottom edge of the upper paragraph. Its width is
            // applied even when no brush is resolved, in which case the line reserves space but is
            // not painted.
            previous.BorderThickness = new Thickness(thickness.Left, thickness.Top, thickness.Right, borderWidth);

            if (borderBrush == null)
            {
                return;
            }

            // Apply the border brush to the top paragraph if it has no brush
            // or no other visible border
            if (previous.BorderBrush == null || (thickness.Left == 0 && thickness.Top == 0 && thickness.Right == 0))
            {
                previous.BorderBrush = borderBrush;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        private void ApplyParagraphMark(W.Paragraph paragraph, ResolvedStyle style, Paragraph previous, DocxDocumentLoader loader)
        {
            // The mark paragraph is a reused instance field, so its inlines are cleared first;
            // otherwise runs from an earlier paragraph would be measured again.
            this.markParagraph.Inlines.Clear();

            // Keep track if we have found any run
            bool foundRun = false;

            System.Windows.Documents.Run markRun = null;

            foreach (var element in paragraph.Elements())
            {
                W.ParagraphProperties paragraphProperties = element as W.ParagraphProperties;

                if (paragraphProperties != null)
                {
                    continue;
                }

                var run = element as W.Run;

                if (run != null)
                {
                    foundRun = true;

                    // The last argument differs from the call in the paragraph body, so these runs
                    // are converted only to measure the paragraph mark and are never shown.
                    DocumentBorders.RunConverter.ConvertRun(run, this.markParagraph.Inlines, style, loader, true);

                    continue;
                }
            }

            // No inline was produced, so a synthetic run stands in for the paragraph mark, which
            // still takes up one line of height.
            if (this.markParagraph.Inlines.Count == 0)
            {
                // Do not add the mark run if there was at least one empty run
                if (foundRun)
                {
                    // Runs were present but produced no inlines, so no mark run is added for them.
                    return;
                }

                // Create a new run for the paragraph mark
                markRun = new System.Windows.Documents.Run();

                // Try to use the paragraph style
                var markStyle = style;

                // The paragraph style is usable only if it sets a font size; without it the mark
                // run would measure at the framework default size.
                if (markStyle == null || markStyle.FindSetter(System.Windows.Documents.TextElement.FontSizeProperty) == null)
                {
                    // The fallback merges the document default style with the current run style,
                    // which may still have no font size.
                    markStyle = ResolvedStyle.MergeStyles(GetDefaultStyle(), DocumentBorders.RunConverter.GetCurrentStyle(), loader);
                }

                // If it fails, use the formatting of
                // the last inline in the previous paragraph
                if (markStyle == null || markStyle.FindSetter(System.Windows.Documents.TextElement.FontSizeProperty) == null)
                {
                    // As a last resort the mark copies the style of the last run with text in the
                    // previous paragraph; runs with empty text are skipped because they say
                    // nothing about the line height.
                    if (previous != null)
                    {
                        // It could be any type of inline, it doesn't necessarily have formatting
                        System.Windows.Documents.Run lastRun = null;

                        foreach (var inline in previous.Inlines)
                        {
                            System.Windows.Documents.Run inlineRun = inline as System.Windows.Documents.Run;

                            if (inlineRun != null && !string.IsNullOrEmpty(inlineRun.Text))
                            {
                                lastRun = inlineRun;
                            }
                        }

                        if (lastRun != null)
                        {
                            markStyle = (lastRun.Style as ResolvedStyle);
                        }
                    }
                }

                if (markStyle != null)
                {
                    // The style is cloned so that the mark run does not share a style instance
                    // with the paragraph or with a run of the previous paragraph.
                    markRun.Style = markStyle.CloneStyle();
                }

                // Add the run
                this.markParagraph.Inlines.Add(markRun);
            }

            ResolvedStyle previousStyle = null;

            // Bottom margin of the previous paragraph moved into the spacing
            double extraSpace = 0;

            if (previous != null)
            {
                previousStyle = previous.Style as ResolvedStyle;

                // Only when the previous paragraph has the same style
                if (previousStyle != null && previousStyle.StyleId == style.StyleId)
                {
                    // The previous bottom margin is moved into extraSpace only when the previous
                    // style is linked, or when it has highlighting and font properties, so that no
                    // gap appears between the two paragraphs.
                    if (previousStyle.IsLinked || (previousStyle.Numbering != null && previousStyle.HasSpacingOverrides))
                    {
                        if (previousStyle.HasAfterSpacing)
                        {
                            var previousMargin = previous.Margin;

                            extraSpace = previousMargin.Bottom;

                            // The bottom margin is set to zero here and its value goes into
                            // extraSpace, so the space is counted once and not twice.
                            previous.Margin = new System.Windows.Thickness(previous.Margin.Left, previous.Margin.Top, previous.Margin.Right, 0);

                            // A paragraph inside a list item is laid out by the enclosing list, so
                            // the list margin also has to be updated for the collapsed bottom
                            // margin to take effect.
                            if (previous.Parent is System.Windows.Documents.ListItem)
                            {
                                if ((previous.Parent as System.Windows.Documents.ListItem).Parent is System.Windows.Documents.List)
                                {
                                    ((previous.Parent as System.Windows.Documents.ListItem).Parent as System.Windows.Documents.List).Margin =
                                        new System.Windows.Thickness(
                                            previous.Margin.Left,
                                            previous.Margin.Top,
                                            previous.Margin.Right,
                                            previous.Margin.Bottom);
                                }
                            }
                        }
                    }
                }
            }

            // Check the biggest run in the paragraph mark to
            // add the calculated height to the paragraph borders
            System.Windows.Documents.Run measuredRun = null;
            double maxHeight = 0;

            // The tallest run in the mark decides the line height; a mix of font sizes takes the
            // largest one.
            foreach (var inline in this.markParagraph.Inlines)
            {
                measuredRun = inline as System.Windows.Documents.Run;

                if (measuredRun != null)
                {
                    var size = loader.GetTextMeasurer().MeasureRun(measuredRun, null);

                    // Check if the height is the current biggest height
                    if (size.Height > maxHeight)
                    {
                        maxHeight = size.Height;
                    }
                }
            }

            // If empty paragraph mark
            if (maxHeight == 0)
            {
                // A mark whose height is zero adds no spacing, which avoids changing the margins
                // of a paragraph that has nothing to measure.
                return;
            }

            // Add the line's height to padding the borders
            ParagraphSpacing.ApplySpacingMargins(maxHeight, extraSpace, style, previousStyle);
        }

        #endregion Methods.Private.Static.Helpers

        #endregion Methods.Private.Static

        #region Methods.Public

        /// <summary>
        /// Converts an Open XML paragraph into a WPF paragraph.
        /// </summary>
        ///
        /// <param name="paragraph">
        ///     An Open XML paragraph, of type <see cref="T:DocumentFormat.OpenXml.Wordprocessing.Paragraph"/>.
        /// </param>
        ///
        /// <param name="previous">
        ///     The previous WPF paragraph to update, of type <see cref="T:System.Windows.Documents.Paragraph"/>.
        ///     This parameter is optional, if the value is null, it won't be updated.
        /// </param>
        ///
        /// <param name="blocks">
        ///     The blocks where the converted <b>Block</b> element will be added.
        /// </param>
        ///
        /// <param name="paragraphStyle">
        ///     The style of the paragraph, if it is defined; otherwise, <b>null</b>.
        /// </param>
        ///
        /// <param name="styleSheetStyle">
        ///     The style of the paragraph within the style sheet, if it is defined; otherwise, <b>null</b>.
        /// </param>
        ///
        /// <param name="loader">
        ///     Contains options used when converting a Word document
        ///     into a <see cref="T:System.Windows.Documents.FixedDocument"/> element.
        /// </param>
        ///
        /// <returns>
        ///     The converted paragraph.
        /// </returns>
        public Paragraph ConvertParagraph(W.Paragraph paragraph, Paragraph previous, BlockCollection blocks, ResolvedStyle paragraphStyle, ResolvedStyle styleSheetStyle, DocxDocumentLoader loader)
        {
            // Create the paragraph style.
            // The order of the paragraph style inheritance is:
            // 1 - Document defaults
            // 2 - Paragraph style (passed as a param for this function)
            // 3 - Default paragraph style identifier
            // 4 - Direct formatting of the paragraph properties
            var style = paragraphStyle != null ?
                    ResolvedStyle.MergeStyles(GetDefaultStyle(), paragraphStyle, loader) :
                    GetDefaultStyle();

            // The default style identifier is merged after the paragraph style, so its setters
            // take precedence over the ones passed in; only direct formatting, merged next,
            // overrides it.
            if (GetDefaultStyleId() != null)
            {
                style = ResolvedStyle.MergeStyles(style, loader.GetStyle(GetDefaultStyleId()), loader);
            }

            var paragraphProperties = paragraph.ParagraphProperties;
            if (paragraphProperties != null)
            {
                // Direct formatting is merged last so it overrides the document defaults, the
                // paragraph style and the default style identifier.
                style = ResolvedStyle.MergeStyles(style, BuildStyleFromParagraphProperties(paragraphProperties, loader), loader);
            }

            if (style != null)
            {
                // The parent style is set only after every merge, since each merge produces a new
                // style that would otherwise lack it.
                style.ParentStyle = styleSheetStyle;

                // The paragraph mark is sized only when the style carries font properties; without
                // them the measured mark height would not reflect the paragraph's formatting.
                if (style.HasSpacingOverrides)
                {
                    ApplyParagraphMark(paragraph, style, previous, loader);
                }
            }
            else if (styleSheetStyle != null)
            {
                // A style sheet style with no merged formatting still needs an empty carrier style
                // so that the parent link is kept.
                style = new ResolvedStyle((Style)null);

                style.ParentStyle = styleSheetStyle;
            }

            var p = new System.Windows.Documents.Paragraph();
            foreach (var e in paragraph.Elements())
            {
                W.ParagraphProperties pPr = e as W.ParagraphProperties;

                if (pPr != null)
                {
                    continue;
                }

                var run = e as W.Run;

                if (run != null)
                {
                    DocumentBorders.RunConverter.ConvertRun(run, p.Inlines, style, loader, false);
                    continue;
                }

                var simpleField = e as W.SimpleField;

                if (simpleField != null)
                {
                    App.PictureConversion.SimpleFieldConverter.ConvertSimpleField(simpleField, p.Inlines, style, loader);
                    continue;
                }

                var hyperlink = e as W.Hyperlink;

                if (hyperlink != null)
                {
                    DocumentBorders.HyperlinkConverter.ConvertHyperlink(hyperlink, p.Inlines, style, loader);
                    continue;
                }
            }

            // Only a styled paragraph gets a style, borders and merging; an unstyled one is added
            // as a plain paragraph with no setters at all.
            if (style != null)
            {
                // An empty paragraph with no font size would lay out with the framework default
                // height, so it takes the formatting of the current run style, but only when the
                // style type is paragraph or character.
                if (p.Inlines.Count == 0 && style.FindSetter(System.Windows.Documents.TextElement.FontSizeProperty) == null)
                {
                    switch (style.StyleType)
                    {
                        case W.StyleValues.Paragraph:
                        case W.StyleValues.Character:
                            style = ResolvedStyle.MergeStyles(style, DocumentBorders.RunConverter.GetCurrentStyle(), loader);
                            break;
                    }
                }

                p.Style = style;

                // Borders are merged after the style is assigned, because the merge reads the
                // previous paragraph's style through its Style property and this paragraph is the
                // next one's "previous".
                MergeParagraphBorders(previous, p, style, loader);
            }

            // When the document settings accept the paragraph they are responsible for placing it,
            // so it must not also be added to the blocks here, or it would appear twice.
            if (loader.GetListBuilder().AddParagraph(p, style, blocks, loader))
            {
                return p;
            }

            blocks.Add(p);

            return p;
        }

        #endregion Methods.Public
    }
}
