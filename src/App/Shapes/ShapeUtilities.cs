/*
 * Helpers for turning VML shape markup into WPF flow content. They anchor a Figure from a parsed
 * style declaration and read an attribute of any OpenXml element by property name through
 * reflection. They also find the shapetype a shape refers to among its siblings and build a
 * FormulaEvaluator from a shape's formulas child. The lookups return null when the element,
 * property or match is absent.
 */
#pragma warning disable 1591
using DocumentBorders2;
using StringLookup;

namespace App.Shapes
{
    /// <summary>
    /// Helper methods for VML shapes
    /// </summary>
    internal static class ShapeUtilities
    {
        public static void ApplyFigurePosition(System.Windows.Documents.Figure figure, StyleDeclaration declaration)
        {
            // Static and relative positions only set anchors; an unlisted position kind leaves the
            // figure unchanged.
            switch (declaration.ReadPositionKind())
            {
                case StyleDeclaration.PositionKind.Static:
                    figure.HorizontalAnchor = System.Windows.FigureHorizontalAnchor.ContentLeft;
                    break;
                case StyleDeclaration.PositionKind.Relative:
                    figure.HorizontalAnchor = System.Windows.FigureHorizontalAnchor.ContentLeft;
                    figure.VerticalAnchor = System.Windows.FigureVerticalAnchor.ParagraphTop;
                    break;
                case StyleDeclaration.PositionKind.Absolute:
                    figure.HorizontalAnchor = System.Windows.FigureHorizontalAnchor.ContentLeft;
                    figure.VerticalAnchor = System.Windows.FigureVerticalAnchor.ParagraphTop;
                    // Only absolute positioning uses the margins, as offsets from the content's
                    // left edge and the paragraph top; negative margins clamp to 0.
                    figure.HorizontalOffset = declaration.ReadMarginLeft() > 0 ? declaration.ReadMarginLeft() : 0;
                    figure.VerticalOffset = declaration.ReadMarginTop() > 0 ? declaration.ReadMarginTop() : 0;
                    break;
            }
        }

        /// <summary>
        /// Returns a simple type from an element attribute
        /// </summary>
        /// <param name="element">First parameter</param>
        /// <param name="propertyName">Second parameter</param>
        /// <returns>Simple type value, or null</returns>
        public static DocumentFormat.OpenXml.OpenXmlSimpleType GetSimpleTypeProperty(DocumentFormat.OpenXml.OpenXmlElement element, string propertyName)
        {
            if (element == null)
                return null;

            // The attribute is found as a public property of the element's runtime type; a missing
            // or write-only property gives null.
            System.Reflection.PropertyInfo property = element.GetType().GetProperty(propertyName);
            if (property == null)
                return null;

            if (!property.CanRead)
                return null;

            object value = property.GetValue(element, null);
            // Values that are not OpenXml simple types, including null, also give null.
            return value as DocumentFormat.OpenXml.OpenXmlSimpleType;
        }

        /// <summary>
        /// Returns the shape type for a shape
        /// </summary>
        /// <param name="element">First parameter</param>
        /// <returns>Shape type</returns>
        public static DocumentFormat.OpenXml.Vml.Shapetype ResolveShapetype(DocumentFormat.OpenXml.OpenXmlElement element)
        {
            // The reference attribute is read through a decoded property name; a shape without a
            // parent has no siblings to search, so it resolves to null.
            DocumentFormat.OpenXml.OpenXmlSimpleType reference = GetSimpleTypeProperty(element, StringDecoder.DecodeString(1420355933));
            string id;
            DocumentFormat.OpenXml.Vml.Shapetype shapetype;

            if (reference != null && element.Parent != null)
            {
                id = reference.InnerText;

                if (!string.IsNullOrEmpty(id))
                {
                    // A leading '#' is stripped, as in FindShapetype, so "#t75" and "t75" match
                    // the same id.
                    if (id[0] == '#')
                        id = id.Substring(1);

                    // Only direct children of the shape's parent are searched, and the first
                    // shapetype with a matching id wins; a shapetype placed elsewhere in the
                    // document is not found here.
                    foreach (DocumentFormat.OpenXml.OpenXmlElement sibling in element.Parent.ChildElements)
                    {
                        shapetype = sibling as DocumentFormat.OpenXml.Vml.Shapetype;
                        if (shapetype != null && shapetype.Id == id)
                            return shapetype;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a valid formula for a shape
        /// </summary>
        /// <param name="element">First parameter</param>
        /// <param name="declaration">Second parameter</param>
        /// <returns>Shape formula object</returns>
        public static FormulaEvaluator CreateFormulas(DocumentFormat.OpenXml.OpenXmlElement element, StyleDeclaration declaration)
        {
            DocumentFormat.OpenXml.Vml.Formulas formulas;

            if (element != null)
            {
                // Only the first Formulas child is used; without one, or without an element, no
                // evaluator is created and null is returned.
                foreach (DocumentFormat.OpenXml.OpenXmlElement child in element.Elements())
                {
                    formulas = child as DocumentFormat.OpenXml.Vml.Formulas;
                    if (formulas != null)
                        return new FormulaEvaluator(formulas, declaration);
                }
            }

            return null;
        }
    }
}
