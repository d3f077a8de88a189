/*
 * Builds a text run made only of spaces, as many as fit in the shared SpaceWidth, using the
 * document's text measurer to size one space.
 */
using App.Documents;
using App.PictureConversion;
using App.Shapes;

namespace DocumentBorders2
{
    internal sealed class PaddedText : FieldRun
    {
        /// <summary>
        /// Shared by every instance; until SetSpaceWidth is called it is zero and the run ends up
        /// empty.
        /// </summary>
        private static double spaceWidth;

        public PaddedText(ResolvedStyle style, DocumentFormat.OpenXml.OpenXmlElement element, DocxDocumentLoader document)
            : base(string.Empty, style, element)
        {
            // The base text starts empty, so this measures a single space.
            base.Text = base.Text + ' ';
            var size = document.GetTextMeasurer().MeasureRun(this, null);
            // If one space measures below the point factor, the run keeps that single space.
            if (!(size.Width >= ColorHelper.GetPointFactor()))
                return;

            // Truncates: with SpaceWidth 10 and a space 3 wide, three spaces result.
            var count = (int)(PaddedText.SpaceWidth / size.Width);
            base.Text = string.Empty;
            var index = 0;

            while (true)
            {
                if (index >= count)
                {
                    break;
                }

                base.Text = base.Text + ' ';
                index++;
            }
        }

        public static double SpaceWidth
        {
            get { return spaceWidth; }
        }

        public static void SetSpaceWidth(double value)
        {
            spaceWidth = value;
        }
    }
}
