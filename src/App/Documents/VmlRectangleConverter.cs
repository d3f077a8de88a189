/*
 * Converts a VML rectangle element into a WPF element placed in an inline collection. GetLayout
 * gathers the rectangle's style string and its coordinate, fill and stroke attributes into a
 * StyleDeclaration. CreateUIElement receives a StyleDeclaration and maps the width and height
 * through ShapeCoordinateMapper. It builds a RichTextBox from the rectangle's text box content, if
 * there is any, and places it inside a ClippingBorder. It then applies the fill to the inner
 * element and the stroke to the border. Paragraph conversion runs through ParagraphConverter with
 * the loader context supplied by the base class.
 */
namespace App.Documents
{
    #pragma warning disable 1591 // Missing XML Documentation

    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Documents;
    using System.Linq;

    using DocumentFormat.OpenXml;

    // Drawing
    using A = DocumentFormat.OpenXml.Drawing;
    using DW = DocumentFormat.OpenXml.Drawing.Wordprocessing;
    using PIC = DocumentFormat.OpenXml.Drawing.Pictures;

    // Vml
    using V = DocumentFormat.OpenXml.Vml;
    using W10 = DocumentFormat.OpenXml.Vml.Office;

    // Word Processing
    using W = DocumentFormat.OpenXml.Wordprocessing;

    using ImageGear.Formats.Office.Wordprocessing.Vml;

    using App.FlowLists;
    using App.PictureConversion;
    using App.Shapes;
    using DocumentBorders;
    using StringLookup;

    internal sealed class VmlRectangleConverter : InlineConverterBase
    {
        /// <summary>
        /// Source element, set once by the constructor and read by every conversion step.
        /// </summary>
        private V.Rectangle rectVml;

        // Constructor
        public VmlRectangleConverter(V.Rectangle rectVml, InlineCollection shapeInlines, DocxDocumentLoader loader)
            : base(shapeInlines, loader)
        {
            this.rectVml = rectVml;
        }

        /// <summary>
        /// The style string is parsed first, then the five attributes are added under fixed keys,
        /// and finally addNotExistingProp completes the coordinate pair.
        /// </summary>
        public override StyleDeclaration GetLayout()
        {
            StyleDeclaration props = new StyleDeclaration((string)rectVml.Style);

            props.GetValues().Add("coordorigin", (string)rectVml.CoordinateOrigin);
            props.GetValues().Add("coordsize", (string)rectVml.CoordinateSize);
            props.GetValues().Add("fillcolor", (string)rectVml.FillColor);
            props.GetValues().Add("strokecolor", (string)rectVml.StrokeColor);
            props.GetValues().Add("strokeweight", (string)rectVml.StrokeWeight);
            addNotExistingProp(props);

            return props;
        }

        #region Private Methods

        /// <summary>
        /// Leaves props untouched when both coordinate attributes are missing. If only one of the
        /// pair is present, the missing one gets a looked-up default value and the present one is
        /// added again under a looked-up key. For example, a rectangle with a coordinate size but
        /// no origin gets the default origin plus its own size.
        /// </summary>
        private void addNotExistingProp(StyleDeclaration props)
        {
            // nothing to complete if neither coordinate attribute is present
            if (this.rectVml.CoordinateSize == null && this.rectVml.CoordinateOrigin == null)
            {
                return;
            }

            if (this.rectVml.CoordinateOrigin == null)
            {
                props.GetValues().Add("coordorigin", ResourceStrings.GetString(1420355930));
            }
            else
            {
                props.GetValues().Add(LookupStrings.GetString(1420355944), (string)this.rectVml.CoordinateOrigin);
            }

            if (this.rectVml.CoordinateSize == null)
            {
                props.GetValues().Add(StringDecoder.DecodeString(1420355938), StringTable.GetMessage(1420355964));
            }
            else
            {
                props.GetValues().Add(LookupStrings.GetString(1420355961), (string)this.rectVml.CoordinateSize);
            }
        }

        // create WPF shape
        protected override UIElement CreateUIElement(StyleDeclaration prop)
        {
            // The border is always created and returned; the rich text box only exists when the
            // rectangle carries text.
            RichTextBox container = null;
            FrameworkElement child = null;
            ClippingBorder border = new ClippingBorder();

            // The mapper receives the shapetype registry and the rectangle, and converts the style
            // width and height into the size given to the visible element.
            ShapeCoordinateMapper mapper = new ShapeCoordinateMapper(GetContext().GetShapetypeRegistry(), this.rectVml);
            Size converetdSize = mapper.MapSize(new Size(prop.ReadWidth(), prop.ReadHeight()));

            W.TextBoxContent textBoxContent = GetVmlGroupTextBoxContent();
            // Null here means there was no text box content or no paragraph produced a block, and
            // that decides which branch below sizes which element.
            container = CreateRichTextBox(textBoxContent);
            child = container;

            // from style
            if (child == null)
            {
                // Without text the border itself takes the mapped size and stands as the child.
                border.Width = converetdSize.Width;
                border.Height = converetdSize.Height;
                child = border;
            }
            else
            {
                // With text the rich text box takes the mapped size and is centred, and the border
                // wraps it without its own explicit size.
                container.Width = converetdSize.Width;
                container.Height = converetdSize.Height;
                container.BorderThickness = new Thickness(0, 0, 0, 0); // border width will be added separately
                container.HorizontalContentAlignment = HorizontalAlignment.Center;
                container.HorizontalAlignment = HorizontalAlignment.Center;
                border.Child = child;
            }

            // the shape fill color
            Color? backColor = prop.ReadFillColor();

            // A rectangle with no readable fill colour is painted white.
            if (backColor == null)
            {
                backColor = Colors.White;
            }

            //############### "FILL" color part
            // OpenXml shape is filled it has array of fill properties
            if (this.rectVml.Filled != null)
            {
                // An explicit Filled of false leaves both elements without a background. When
                // Filled is absent the fill is applied anyway, in the else branch below.
                if ((bool)this.rectVml.Filled) // is filled
                {
                    // The background goes to whichever element is the child: the border when there
                    // is no text, otherwise the rich text box.
                    if (child is Border)
                    {
                        (child as Border).Background = new SolidColorBrush((Color)backColor);
                    }
                    else
                        if (container != null)
                        {
                            container.Background = new SolidColorBrush((Color)backColor);
                        }
                }
            }
            else // color is set in style and may be not presented in attribute list
            {
                if (child is Border)
                {
                    (child as Border).Background = new SolidColorBrush((Color)backColor);
                }
                else
                    if (container != null)
                    {
                        container.Background = new SolidColorBrush((Color)backColor);
                    }
            }

            //############### "STROKE" color part
            Color? borderColor = prop.ReadStrokeColor();

            // A stroke thickness below 1 is raised to 1 unless stroked is explicitly false, so a
            // shape not marked as unstroked always gets a visible edge; an unstroked one gets
            // none.
            double borderThickness = prop.ReadStrokeWeight();

            // OpenXml shape is stroked it has array of Stroke properties
            if (this.rectVml.Stroked != null)
            {
                if ((bool)this.rectVml.Stroked) // is stroked
                {
                    // For instance, a read weight of 0.25 becomes 1, while 2.5 is kept unchanged.
                    if (borderThickness < 1)
                    {
                        borderThickness = 1;
                    }
                }
                else
                {
                    // An explicit Stroked of false sets the weight to 0, which skips the brush and
                    // thickness assignment below.
                    borderThickness = 0;
                }
            }
            else // thickness has set in style
            {
                if (borderThickness < 1)
                {
                    borderThickness = 1;
                }
            }

            if (borderColor == null) // no color was set, black will be default, by OpenXML documnetation
            {
                borderColor = Colors.Black;
            }

            // The stroke is applied evenly to all four sides of the outer border only; the inner
            // text box keeps the zero thickness set above.
            if (borderThickness != 0)
            {
                border.BorderBrush = new SolidColorBrush((Color)borderColor);
                border.BorderThickness = new Thickness((double)borderThickness, (double)borderThickness, (double)borderThickness, (double)borderThickness);
            }

            // The border is returned in both cases, with or without text inside it.
            return border;
        }

        // get text from vml body
        private W.TextBoxContent GetVmlGroupTextBoxContent()
        {
            // extract text body part from vml shape
            foreach (OpenXmlElement el in this.rectVml.Elements())
            {
                // Only the first VML text box child is examined; the break below stops the search
                // even when that text box holds no content element.
                V.TextBox vmlTextBox = el as V.TextBox;

                if (vmlTextBox != null)
                {
                    foreach (OpenXmlElement el1 in vmlTextBox.Elements())
                    {
                        W.TextBoxContent textBoxContent = el1 as W.TextBoxContent;
                        if (textBoxContent != null)
                        {
                            // The first TextBoxContent inside that text box wins, and any later
                            // ones are ignored.
                            return textBoxContent;
                        }
                    }
                    break;
                }
            }
            return null;
        }

        //create RichTextBox and add shape content to RichTextBox.Document
        private RichTextBox CreateRichTextBox(W.TextBoxContent textBoxContent)
        {
            if (textBoxContent != null)
            {
                FlowDocument flDoc = new FlowDocument();

                // Each ConvertParagraph call receives the WPF paragraph returned by the previous
                // call, so the converter can continue or replace it while adding blocks to the
                // flow document.
                Paragraph wpfParagraph = null;

                // put content add
                foreach (OpenXmlElement childEl in textBoxContent.Elements())
                {
                    // Children that are not paragraphs, such as tables, are skipped and produce no
                    // blocks.
                    W.Paragraph paragraph = (childEl as W.Paragraph);

                    if (paragraph != null)
                    {
                        // convert paragraph
                        ParagraphConverter convert = new ParagraphConverter();
                        wpfParagraph = convert.ConvertParagraph(paragraph, wpfParagraph, flDoc.Blocks, null, null, GetContext());
                    }
                }
                // A text box whose paragraphs produced no blocks yields null, so the caller treats
                // it like a rectangle without text.
                if (flDoc.Blocks.Count > 0)
                { return new RichTextBox(flDoc); }
            }

            return null;
        }

        #endregion
    }
}
