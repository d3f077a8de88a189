/*
 * Defines a text run that carries the source Open XML element as an attached payload, plus an enum
 * of field kinds that a run may stand for.
 */
namespace DocumentBorders2
{
    using System.Windows;
    using System.Windows.Documents;

    internal class FieldRun : Run
    {
        public FieldRun(string text, App.Shapes.ResolvedStyle textProperties, DocumentFormat.OpenXml.OpenXmlElement tag) : base(text)
        {
            // With null text properties the run keeps its default style; otherwise it takes the
            // style returned by CloneStyle.
            if (textProperties != null)
            {
                Style = (Style) textProperties.CloneStyle();
            }
            DocumentBorders.ConversionTag.AttachPayload(this, new App.Documents.ElementWrapper(tag));
        }
    }
}

namespace DocumentBorders
{
    internal enum FieldKind
    {
        None,
        Hyperlink,
        Date,
        Time,
        FileSize,
        FormCheckBox,
        FormDropDown,
        FormText
    }
}
