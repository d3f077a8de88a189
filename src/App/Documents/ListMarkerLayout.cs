/*
 * Numbers Word list paragraphs in a WPF flow document. LayoutMarker reads the paragraph's
 * numbering level and keeps a running counter for each list level. It builds the marker text from
 * the level text pattern and inserts it as a run at the start of the paragraph. The counters and
 * the last level used persist between calls, so paragraphs must arrive in document order, and
 * Reset clears them so numbering starts again. FormatLevelText and ParseLevelReference turn a
 * pattern such as "%1.%2." into text built from the current counters.
 */
#define CODE_ANALYSIS
#pragma warning disable 1591
using App.FlowLists;
using App.PictureConversion;
using App.Shapes;
using DocumentBorders2;

namespace App.Documents
{
    /// <summary>
    /// This class is used as a list to handle ListItems in Word (In Office OpenXml)
    /// </summary>
    internal sealed class ListMarkerLayout
    {
        /// <summary>
        /// One counter per list level index, holding the last number issued at that level; the list
        /// grows when a deeper level first appears.
        /// </summary>
        private System.Collections.Generic.List<int> counters = new System.Collections.Generic.List<int>();
        /// <summary>
        /// Level index of the last paragraph that got a marker; -1 means none yet, so the first
        /// call resets no deeper counters.
        /// </summary>
        private int lastLevel = -1;

        public ListMarkerLayout()
        {
        }

        /// <summary>
        /// Clears the listpart
        /// </summary>
        public void Reset()
        {
            // Both fields return to their initial state, so the next LayoutMarker call starts
            // every level again from its start value.
            this.counters.Clear();
            this.lastLevel = -1;
        }

        /// <summary>
        /// Processes a paragraph with a list item builder
        /// </summary>
        /// <param name="paragraph">First parameter</param>
        /// <param name="runStyle">Second parameter</param>
        /// <param name="paragraphStyle">Third parameter</param>
        /// <param name="loader">Fourth parameter</param>
        /// <returns>Always false</returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public bool LayoutMarker(System.Windows.Documents.Paragraph paragraph, ResolvedStyle runStyle, ResolvedStyle paragraphStyle, DocxDocumentLoader loader)
        {
            // Paragraphs with no inlines get no marker; every exit returns false, including the
            // successful one at the end.
            if (paragraph.Inlines.Count == 0)
                return false;

            DocumentFormat.OpenXml.Wordprocessing.Level level = paragraphStyle.Numbering.CurrentLevel;

            if (level == null)
                return false;

            DocumentFormat.OpenXml.Wordprocessing.Level overrideLevel = paragraphStyle.Numbering.LevelOverride;

            // The level text, and below it the numbering format, come from the override level when
            // it supplies them, otherwise from the base level.
            DocumentFormat.OpenXml.Wordprocessing.LevelText levelText = overrideLevel != null && overrideLevel.LevelText != null ? overrideLevel.LevelText : level.LevelText;

            if (levelText == null)
                return false;

            if (levelText.Val == null)
                return false;

            if (!levelText.Val.HasValue)
                return false;

            DocumentFormat.OpenXml.Wordprocessing.NumberingFormat numberingFormat = overrideLevel != null && overrideLevel.NumberingFormat != null ? overrideLevel.NumberingFormat : level.NumberingFormat;

            System.Windows.TextMarkerStyle markerKind = NumberingConverter.GetMarkerStyle(numberingFormat, levelText);

            // Only the Latin, Roman and decimal styles are kept; None means the level shows no
            // number, so nothing is inserted, and any other style is numbered as decimal.
            switch (markerKind)
            {
                case System.Windows.TextMarkerStyle.LowerLatin:
                case System.Windows.TextMarkerStyle.UpperLatin:
                case System.Windows.TextMarkerStyle.LowerRoman:
                case System.Windows.TextMarkerStyle.UpperRoman:
                case System.Windows.TextMarkerStyle.Decimal:
                    break;
                case System.Windows.TextMarkerStyle.None:
                    return false;

                default:
                    markerKind = System.Windows.TextMarkerStyle.Decimal;
                    break;
            }

            // One less than the level's start value, so the increment below yields the start value
            // itself: start 1 gives counter 0, then 1 for the first item. Without a start value
            // the first item is 1.
            int startValue = 0;

            if (level.StartNumberingValue != null)
            {
                if (level.StartNumberingValue.Val != null)
                {
                    if (level.StartNumberingValue.Val.HasValue)
                        startValue = level.StartNumberingValue.Val.Value - 1;
                }
            }

            // Adds slots up to the current level index, each seeded with this level's start value;
            // a jump from level 0 to level 2 seeds levels 1 and 2 alike.
            for (; paragraphStyle.Numbering.LevelIndex >= this.counters.Count;)
                this.counters.Add(startValue);

            // Moving back to a shallower level resets every deeper counter, so a sublist after a
            // new level-0 item starts over; the reset uses the current level's start value, not
            // each deeper level's own.
            if (paragraphStyle.Numbering.LevelIndex < this.lastLevel)
            {
                for (int index = paragraphStyle.Numbering.LevelIndex + 1; index < this.counters.Count; index++)
                    this.counters[index] = startValue;
            }

            this.counters[paragraphStyle.Numbering.LevelIndex]++;

            string marker = FormatLevelText(levelText, markerKind);

            // An empty marker undoes the increment so the paragraph does not consume a number, and
            // lastLevel stays unchanged.
            if (marker.Length == 0)
            {
                this.counters[paragraphStyle.Numbering.LevelIndex]--;
                return false;
            }

            this.lastLevel = paragraphStyle.Numbering.LevelIndex;

            FieldRun run = new FieldRun(marker, runStyle, level);

            // Spacing after the marker is only computed when the paragraph style sets a padding;
            // otherwise the run holds the bare marker.
            ElementSetter padding = paragraphStyle.FindSetter(System.Windows.Documents.Block.PaddingProperty);

            if (padding != null)
            {
                System.Windows.Size size = loader.GetTextMeasurer().MeasureRun(run, marker);

                if (size.Width > 0)
                {
                    System.Windows.Thickness thickness = (System.Windows.Thickness)padding.Value;
                    double indent;
                    // The padding on the start side depends on flow direction: right padding for
                    // right-to-left text, left padding otherwise.
                    if (paragraph.FlowDirection == System.Windows.FlowDirection.RightToLeft)
                        indent = thickness.Right;
                    else
                        indent = thickness.Left;

                    // Steps the indent forward by whole space widths until it passes the marker
                    // width, then keeps the leftover gap: padding 36 and marker width 10 leave a
                    // gap of 26, while padding 8 first grows by space widths until it is above 10.
                    for (; indent <= size.Width;)
                        indent += PaddedText.SpaceWidth;

                    indent -= size.Width;

                    // Measures a single space in the run's style so the gap can be turned into a
                    // count of spaces.
                    run.Text = string.Empty;
                    run.Text += ' ';
                    size = loader.GetTextMeasurer().MeasureRun(run, run.Text);

                    if (size.Width > 0)
                    {
                        run.Text = string.Empty;

                        // A gap of 26 with a space width of 4 gives 6 spaces; a gap narrower than
                        // one space still gets one, so the marker never touches the text.
                        int spaces = (int)(indent / size.Width);
                        if (spaces == 0)
                            spaces = 1;

                        for (; spaces-- > 0;)
                            run.Text += ' ';

                        run.Text = marker + run.Text;
                    }
                    else
                        run.Text = marker;
                }
            }

            // The marker run goes before the first existing inline, then the paragraph takes the
            // merged run and paragraph style.
            if (paragraph.Inlines.Count == 0)
                paragraph.Inlines.Add(run);
            else
                paragraph.Inlines.InsertBefore(paragraph.Inlines.FirstInline, run);

            paragraph.Style = (System.Windows.Style)ResolvedStyle.MergeStyles(runStyle, paragraphStyle, loader);
            return false;
        }

        /// <summary>
        /// Returns the order to look up for a LevelText
        /// </summary>
        /// <param name="text">First parameter</param>
        /// <returns>Order, -1 on error</returns>
        private static int ParseLevelReference(string text)
        {
            // Reads the run of leading digits: "2)" gives "2" and returns 1, the zero-based level
            // index; text that does not start with a digit returns -1.
            int lastDigit = -1;
            int position;

            for (position = 0; position < text.Length; position++)
            {
                if (!char.IsDigit(text[position]))
                    break;

                lastDigit = position;
            }

            if (lastDigit == -1)
                return -1;

            string digits = text.Substring(0, lastDigit + 1);

            // Parse failures or numbers too large for an int give -1, which the caller treats as
            // no level reference.
            try
            {
                return ColorHelper.ParseInt(digits) - 1;
            }
            catch (System.FormatException)
            {
                return -1;
            }
            catch (System.OverflowException)
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns the string that represents a LevelText
        /// </summary>
        /// <param name="levelText">First parameter</param>
        /// <param name="markerKind">Second parameter</param>
        /// <returns>String</returns>
        private string FormatLevelText(DocumentFormat.OpenXml.Wordprocessing.LevelText levelText, System.Windows.TextMarkerStyle markerKind)
        {
            // Splits the pattern at each '%': every piece runs from after one '%' up to the next,
            // so "%1.%2." yields "1." and "2.".
            string text = levelText.Val.Value;
            string result = string.Empty;
            string part = string.Empty;

            int next = 0;

            int start = text.IndexOf('%', next);

            // The text before the first level reference, such as "(" in "(%1)", is kept as it is.
            if (start > 0)
                result = text.Substring(0, start);

            while (start != -1)
            {
                next = text.IndexOf('%', start + 1);
                part = text.Substring(start + 1, next != -1 ? next - start - 1 : text.Length - start - 1);

                int levelIndex = ParseLevelReference(part);

                // Pieces that have no leading number, or whose level has no counter yet, are
                // dropped from the result together with their trailing text.
                if (levelIndex >= 0 && levelIndex < this.counters.Count)
                {
                    // The level number inside the piece is replaced by a looked-up string, and the
                    // piece then serves as a format pattern for the counter rendered in the chosen
                    // marker style.
                    part = part.Replace(System.Convert.ToString(levelIndex + 1, System.Globalization.CultureInfo.InvariantCulture), LookupStrings.GetString(1420355956));

                    // A counter of zero or below is shown as 1.
                    int count = this.counters[levelIndex];

                    result += string.Format(System.Globalization.CultureInfo.InvariantCulture, part, NumberingConverter.FormatNumber(count > 0 ? count : 1, markerKind));
                }

                start = text.IndexOf('%', start + 1);
            }

            return result;
        }
    }
}
