using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using App.Shapes;

namespace App.FlowLists
{
    /// <summary>
    /// The structure in charge to help measuring the text not easy to measure because of interlining, style, default values etc.
    /// </summary>
    internal sealed class TextMeasurer
    {
        /// <summary>
        /// The document in which the text is laid out to be measured.
        /// </summary>
        private FlowDocument measureDocument;

        /// <summary>
        /// Presents the document used for measuring.
        /// </summary>
        private FlowDocumentReader measureReader;

        /// <summary>
        /// Presents the document whose elements are located.
        /// </summary>
        private FlowDocumentReader documentReader;

        /// <summary>
        /// Represents the current area in which the document will be presented to the user.
        /// </summary>
        private Rect viewport;

        /// <summary>
        /// A one-character sample used when no text is given and as the content of the measuring
        /// list item.
        /// </summary>
        private string sampleText;
        private Paragraph measureParagraph;

        /// <summary>
        /// Container of all the Runs already measured and their size.
        /// </summary>
        private List<MeasuredRun> measuredRuns;

        /// <summary>
        /// Container of all the Lists already measured and their width.
        /// </summary>
        private List<MeasuredList> measuredLists;

        /// <summary>
        /// Caches a measured list with its width so lists of the same formatting are laid out only
        /// once.
        /// </summary>
        private class MeasuredList : ListHelpers.Pair<List, double>
        {
            public MeasuredList(List list, double width) : base(list, width)
            {
            }

            public List GetList()
            {
                return First;
            }

            public double GetWidth()
            {
                return Second;
            }
        }

        /// <summary>
        /// Caches a measured run with its size, keyed by the run's font properties and text.
        /// </summary>
        private class MeasuredRun : ListHelpers.Pair<Run, Size>
        {
            public MeasuredRun(Run run, Size size) : base(run, size)
            {
            }

            public Run GetRun()
            {
                return First;
            }

            public Size GetSize()
            {
                return Second;
            }
        }

        public TextMeasurer(Size size)
        {
            measureDocument = new FlowDocument();
            measureReader = new FlowDocumentReader();
            documentReader = new FlowDocumentReader();
            measureReader.Document = measureDocument;
            measureReader.ViewingMode = FlowDocumentReaderViewingMode.Scroll;
            documentReader.ViewingMode = FlowDocumentReaderViewingMode.Scroll;
            viewport = new Rect(size);
            // Sample text is a single '0' character.
            sampleText = new string('0', 1);
            measureParagraph = new Paragraph();
            measuredRuns = new List<MeasuredRun>();
            measuredLists = new List<MeasuredList>();
        }

        /// <summary>
        /// Sets the size of the area where the document will be presented.
        /// </summary>
        public void SetViewport(Size size)
        {
            // An empty size is ignored so the last valid viewport stays in use.
            if (size.IsEmpty == false)
            {
                viewport = new Rect(size);
            }
        }

        /// <summary>
        /// Retrieves the size of a string formatted like the given Run once laid out in a document.
        /// </summary>
        /// <param name="run">
        /// The Run whose formatting is used.
        /// </param>
        /// <param name="text">
        /// The string to measure, or <c>null</c> to measure a sample character.
        /// </param>
        /// <returns>
        /// The size where the string will be represented by the Run.
        /// </returns>
        public Size MeasureRun(Run run, string text)
        {
            foreach (MeasuredRun measured in measuredRuns)
            {
                // A null text matches only a cached sample character with the same font
                // properties.
                if (run.FontFamily.Source == measured.GetRun().FontFamily.Source && run.FontSize == measured.GetRun().FontSize &&
                    run.FontStretch == measured.GetRun().FontStretch && run.FontStyle == measured.GetRun().FontStyle && run.FontWeight == measured.GetRun().FontWeight &&
                    (text ?? sampleText) == measured.GetRun().Text)
                {
                    return measured.GetSize();
                }
            }

            Run sample = new Run(text ?? sampleText);
            ResolvedStyle style = run.Style as ResolvedStyle;
            if (style != null)
            {
                // A resolved style is cloned so the sample does not share the original run's style
                // object.
                sample.Style = style.CloneStyle();
            }
            else
            {
                sample.FontFamily = run.FontFamily;
                sample.FontSize = run.FontSize;
                sample.FontStretch = run.FontStretch;
                sample.FontStyle = run.FontStyle;
                sample.FontWeight = run.FontWeight;
            }

            // The measuring document holds only the element being measured, so earlier samples
            // cannot affect its layout.
            measureDocument.Blocks.Clear();
            measureParagraph.Inlines.Clear();
            measureParagraph.Inlines.Add(sample);
            measureDocument.Blocks.Add(measureParagraph);

            // Fix the area where the document will be placed.
            measureReader.Arrange(viewport);

            // Ensure the document's body is measured precisely.
            measureReader.UpdateLayout();

            Rect start = sample.ContentStart.GetCharacterRect(LogicalDirection.Forward);
            Rect end = sample.ContentEnd.GetCharacterRect(LogicalDirection.Backward);
            // An empty rectangle means the text was not laid out, and a zero size is returned
            // without being cached.
            if (start.IsEmpty == true || end.IsEmpty == true)
            {
                return default(Size);
            }

            // Width runs from the left edge of the first character to the right edge of the last;
            // height is that of the first character.
            Size size = new Size(end.Right - start.Left, start.Height);
            measuredRuns.Add(new MeasuredRun(sample, size));
            return size;
        }

        /// <summary>
        /// Measures the width of a list item laid out with the given list style.
        /// </summary>
        /// <param name="style">
        /// The formatting structure of the list to be processed.
        /// </param>
        /// <returns>
        /// The width of a list with the same formatting structure taking into account its numbers.
        /// </returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
        public double MeasureListIndent(ResolvedStyle style)
        {
            // Get a new instance of the List to actually measure it.
            List list = new List();

            // Get a new instance of the Style so that the original one is left untouched.
            ResolvedStyle listStyle = style.CloneStyle();

            // Remove the text indent from the copied style.
            foreach (ElementSetter setter in listStyle.Setters)
            {
                // Removing the text indent keeps the measured width to the marker and content, not
                // the first-line offset; enumeration stops right after the removal so the changed
                // collection is not enumerated again.
                if (setter.Property.Name == Paragraph.TextIndentProperty.Name)
                {
                    listStyle.Setters.Remove(setter);
                    break;
                }
            }

            list.Style = listStyle;

            // Generates a numbering point.
            ListItem item = new ListItem(new Paragraph(new Run(sampleText)));
            list.ListItems.Add(item);

            // Reuse the measurement of a list with the same formatting.
            foreach (MeasuredList measured in measuredLists)
            {
                // Lists match on font properties, marker style, padding and marker offset; any
                // other property differences do not affect cache reuse.
                if (list.FontFamily.Source == measured.GetList().FontFamily.Source && list.FontSize == measured.GetList().FontSize &&
                    list.FontStretch == measured.GetList().FontStretch && list.FontStyle == measured.GetList().FontStyle && list.FontWeight == measured.GetList().FontWeight &&
                    list.MarkerStyle == measured.GetList().MarkerStyle && list.Padding == measured.GetList().Padding && list.MarkerOffset.Equals(measured.GetList().MarkerOffset))
                {
                    return measured.GetWidth();
                }
            }

            // Clear and add a new block to reflect all the changes in the list.
            measureDocument.Blocks.Clear();
            measureDocument.Blocks.Add(list);

            // Fix the area where the document will be placed.
            measureReader.Arrange(viewport);

            // Ensure the document is arranged precisely.
            measureReader.UpdateLayout();

            Rect start = list.ContentStart.GetCharacterRect(LogicalDirection.Forward);
            Rect end = list.ContentEnd.GetCharacterRect(LogicalDirection.Backward);
            if (start.IsEmpty == true || end.IsEmpty == true)
            {
                // A list that could not be laid out measures 0 and is not cached, so it is
                // measured again next time.
                return 0;
            }

            // Abs keeps the width positive if the end lies left of the start.
            Size size = new Size(System.Math.Abs(end.Right - start.Left), start.Height);
            measuredLists.Add(new MeasuredList(list, size.Width));
            return size.Width;
        }

        /// <summary>
        /// Gets the coordinates where the element is started and finished.
        /// </summary>
        public ListHelpers.Pair<Rect, Rect> GetElementBounds(FlowDocument document, TextElement element, bool contentOnly)
        {
            if (document != null)
            {
                // A null document reuses the one already set, without laying it out again.
                SetDocument(document);
            }

            Rect start;
            if (contentOnly == true)
            {
                start = element.ContentStart.GetCharacterRect(LogicalDirection.Forward);
            }
            else
            {
                start = element.ElementStart.GetCharacterRect(LogicalDirection.Forward);
            }

            Rect end;
            if (contentOnly == true)
            {
                end = element.ContentEnd.GetCharacterRect(LogicalDirection.Backward);
            }
            else
            {
                end = element.ElementEnd.GetCharacterRect(LogicalDirection.Backward);
            }

            return new ListHelpers.Pair<Rect, Rect>(start, end);
        }

        /// <summary>
        /// Sets the FlowDocument whose elements are located.
        /// </summary>
        /// <param name="document">
        /// The document to be measured.
        /// </param>
        public void SetDocument(FlowDocument document)
        {
            // The document is reassigned only when it changes, but it is always laid out again so
            // positions reflect later edits.
            if (documentReader.Document != document)
            {
                documentReader.Document = document;
            }

            // Fix the area where the document will be placed.
            documentReader.Arrange(viewport);

            // Make sure the body is rearranged before getting information of it.
            documentReader.UpdateLayout();
        }

        /// <summary>
        /// Releases the document being measured.
        /// </summary>
        public void Clear()
        {
            measuredRuns.Clear();
            measuredLists.Clear();
            // Detaching the document frees it from the reader; the viewport and the measuring
            // document are kept.
            documentReader.Document = null;
        }
    }
}
