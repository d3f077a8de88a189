namespace DocumentBorders
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Documents;
    using System.Windows.Media;
    using App.FlowLists;
    using App.PictureConversion;
    using App.Shapes;
    using DocumentBorders2;
    using DocumentFormat.OpenXml;

    /// <summary>
    /// Holds the paragraph borders of a style together with the spacing between the borders and the text.
    /// </summary>
    internal sealed class ParagraphBorderLayer
    {
        /// <summary>
        /// The paragraph borders of the source document.
        /// </summary>
        private DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders borders;

        /// <summary>
        /// The spacing given when the layer was created.
        /// </summary>
        private System.Windows.Thickness outerSpacing;
        /// <summary>
        /// Stays at zero thickness until SetInnerSpacing is called; the constructor does not set
        /// it.
        /// </summary>
        private System.Windows.Thickness innerSpacing;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParagraphBorderLayer"/> class.
        /// </summary>
        /// <param name="borders">The paragraph borders.</param>
        /// <param name="outerSpacing">The spacing of the borders.</param>
        public ParagraphBorderLayer(DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders borders, System.Windows.Thickness outerSpacing)
        {
            this.borders = borders;
            // This is the per-side border spacing gathered in CollectBorderSetters, not a margin
            // of the paragraph.
            this.outerSpacing = outerSpacing;
        }

        /// <summary>
        /// Gets the paragraph borders.
        /// </summary>
        public DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders GetBorders()
        {
            return borders;
        }

        /// <summary>
        /// Gets the spacing given when the layer was created.
        /// </summary>
        public System.Windows.Thickness GetOuterSpacing()
        {
            return outerSpacing;
        }

        /// <summary>
        /// Gets the inner spacing.
        /// </summary>
        public System.Windows.Thickness GetInnerSpacing()
        {
            return innerSpacing;
        }

        /// <summary>
        /// Sets the inner spacing.
        /// </summary>
        /// <param name="spacing">The new inner spacing.</param>
        public void SetInnerSpacing(System.Windows.Thickness spacing)
        {
            this.innerSpacing = spacing;
        }

        /// <summary>
        /// Converts the paragraph borders to border setters of the style.
        /// </summary>
        public static void CollectBorderSetters(DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders borders, ResolvedStyle style, DocxDocumentLoader loader)
        {
            double width, space;
            System.Windows.Media.Brush brush = null;
            System.Windows.Media.Brush candidate = null;
            // Sides without a border keep width and spacing 0, so a paragraph that defines only a
            // bottom border gets a thickness of (0,0,0,W).
            System.Windows.Thickness thickness = new System.Windows.Thickness(0), spacing = new System.Windows.Thickness(0);
            if (borders.LeftBorder != null)
            {
                brush = BorderSpec.ResolveColorBrush(borders.LeftBorder, loader, out width, out space);
                thickness.Left = width;
                spacing.Left = space;
            }

            if (borders.TopBorder != null)
            {
                candidate = BorderSpec.ResolveColorBrush(borders.TopBorder, loader, out width, out space);
                thickness.Top = width;
                spacing.Top = space;
                // Only one brush can be set on the block, so the first side that has a border wins
                // in the order left, top, right, bottom; colours on later sides are ignored.
                if (brush == null)
                {
                    brush = candidate;
                }
            }

            if (borders.RightBorder != null)
            {
                candidate = BorderSpec.ResolveColorBrush(borders.RightBorder, loader, out width, out space);
                thickness.Right = width;
                spacing.Right = space;
                if (brush == null)
                {
                    brush = candidate;
                }
            }

            if (borders.BottomBorder != null)
            {
                candidate = BorderSpec.ResolveColorBrush(borders.BottomBorder, loader, out width, out space);
                thickness.Bottom = width;
                spacing.Bottom = space;
                if (brush == null)
                {
                    brush = candidate;
                }
            }

            style.Setters.Add((System.Windows.SetterBase)ElementSetter.Create(System.Windows.Documents.Block.BorderThicknessProperty, thickness));
            // The layer keeps the raw borders and the per-side spacing, so borders can later be
            // compared between styles and the spacing can be applied.
            style.ParagraphBorders = new ParagraphBorderLayer(borders, spacing);
            // No brush setter is added when no side has a border, but the zero border thickness is
            // still set.
            if (brush != null)
            {
                style.Setters.Add((System.Windows.SetterBase)ElementSetter.Create(System.Windows.Documents.Block.BorderBrushProperty, brush));
            }
        }

        /// <summary>
        /// Tests whether the paragraph borders of two styles are equal.
        /// </summary>
        /// <param name="first">The first <see cref="ResolvedStyle"/> to compare.</param>
        /// <param name="second">The second <see cref="ResolvedStyle"/> to compare.</param>
        /// <returns><c>true</c> if both styles have paragraph borders and they are equal; otherwise, <c>false</c>.</returns>
        public static bool AreParagraphBordersEqual(ResolvedStyle first, ResolvedStyle second)
        {
            // A style without a border layer never counts as equal, not even to another style
            // without one, so paragraphs without borders are never treated as sharing a border.
            if (first.ParagraphBorders == null || second.ParagraphBorders == null)
            {
                return false;
            }

            DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders firstBorders = first.ParagraphBorders.GetBorders();
            DocumentFormat.OpenXml.Wordprocessing.ParagraphBorders secondBorders = second.ParagraphBorders.GetBorders();
            // The between border is compared too, even though the setters are built from the four
            // outer sides only.
            return AreOptionalBordersEqual(firstBorders.LeftBorder, secondBorders.LeftBorder)
                && AreOptionalBordersEqual(firstBorders.TopBorder, secondBorders.TopBorder)
                && AreOptionalBordersEqual(firstBorders.RightBorder, secondBorders.RightBorder)
                && AreOptionalBordersEqual(firstBorders.BottomBorder, secondBorders.BottomBorder)
                && AreOptionalBordersEqual(firstBorders.BetweenBorder, secondBorders.BetweenBorder);
        }

        private static bool AreOptionalBordersEqual(DocumentFormat.OpenXml.Wordprocessing.BorderType first, DocumentFormat.OpenXml.Wordprocessing.BorderType second)
        {
            if (first != null)
            {
                return second != null && AreBordersEqual(first, second);
            }

            return second == null;
        }

        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        private static bool AreBordersEqual(DocumentFormat.OpenXml.Wordprocessing.BorderType first, DocumentFormat.OpenXml.Wordprocessing.BorderType second)
        {
            // Two borders match only if style, size, space, theme colour, shade, tint and colour
            // all agree; a value set on one side and left out on the other counts as different.
            return AreValuesEqual(first.Val, second.Val, () => first.Val.Value == second.Val.Value)
                && AreValuesEqual(first.Size, second.Size, () => first.Size.Value == second.Size.Value)
                && AreValuesEqual(first.Space, second.Space, () => first.Space.Value == second.Space.Value)
                && AreValuesEqual(first.ThemeColor, second.ThemeColor, () => first.ThemeColor.Value == second.ThemeColor.Value)
                && AreValuesEqual(first.ThemeShade, second.ThemeShade, () => first.ThemeShade.Value == second.ThemeShade.Value)
                && AreValuesEqual(first.ThemeTint, second.ThemeTint, () => first.ThemeTint.Value == second.ThemeTint.Value)
                && AreValuesEqual(first.Color, second.Color, () => first.Color.Value == second.Color.Value);
        }

        private static bool AreValuesEqual(OpenXmlSimpleType first, OpenXmlSimpleType second, Func<bool> valuesEqual)
        {
            // An absent value and a value object without a value both count as unset on the first
            // side. On the second side only null counts as unset, so a second value without a
            // value does not match an unset first value.
            if (first != null && first.HasValue)
            {
                return second != null && second.HasValue && valuesEqual();
            }

            return second == null;
        }
    }
}
