/*
 * Converts a VML rounded rectangle into a WPF ClippingBorder for inline placement, optionally
 * holding the shape's text box content as a RichTextBox. GetLayout gathers the shape's style
 * attribute plus its coordinate, fill, stroke and arc attributes into a StyleDeclaration.
 * CreateUIElement reads that declaration back to size the shape through a ShapeCoordinateMapper,
 * round its corners, and apply fill and stroke. Coordinate values come from the rectangle itself
 * or, failing that, from its shape type. Text is taken from the first VML text box child and
 * converted paragraph by paragraph.
 */
using System;
using System.Linq;
using ImageGear.Formats.Office.Wordprocessing.Vml;
using System.Windows.Documents;
using App.PictureConversion;
using StringLookup;
using System.Windows;
using App.Shapes;
using System.Windows.Media;
using App.FlowLists;
using System.Windows.Controls;


namespace DocumentBorders
{
   internal sealed class RoundRectangleRenderer : InlineConverterBase
   {
      DocumentFormat.OpenXml.Vml.RoundRectangle roundRectangle;
      DocumentFormat.OpenXml.Vml.Shapetype shapeType;

      public RoundRectangleRenderer (
         DocumentFormat.OpenXml.Vml.RoundRectangle roundRectangle, DocumentFormat.OpenXml.Vml.Shapetype shapeType,
         InlineCollection inlines, DocxDocumentLoader loader)
         : base(inlines, loader)
      {
         this.roundRectangle = roundRectangle;
         this.shapeType = shapeType;
      }

      public override StyleDeclaration GetLayout ()
      {
         // Each added entry pairs a key looked up by number with the attribute's text; the
         // coordinate entries follow from AddCoordinateValues.
         StyleDeclaration style = new StyleDeclaration ((string)this.roundRectangle.Style);
         style.GetValues ().Add (StringTable.GetMessage (1420355949), (string)this.roundRectangle.CoordinateSize);
         style.GetValues ().Add (StringTable.GetMessage (1420355946), (string)this.roundRectangle.FillColor);
         style.GetValues ().Add (StringTable.GetMessage (1420355947), (string)this.roundRectangle.StrokeColor);
         style.GetValues ().Add (StringTable.GetMessage (1420355944), (string)this.roundRectangle.StrokeWeight);
         style.GetValues ().Add (StringTable.GetMessage (1420355945), (string)this.roundRectangle.ArcSize);

         AddCoordinateValues (style);

         return style;
      }

      protected override UIElement CreateUIElement (StyleDeclaration style)
      {
         // The text box is null when the shape has no text box content or the content converts to
         // no blocks. content tracks whichever element gets the size and the fill.
         RichTextBox textBox = ConvertTextBoxContent (FindTextBoxContent ());
         FrameworkElement content = textBox;

         ClippingBorder border = new ClippingBorder ();
         ShapeCoordinateMapper mapper = new ShapeCoordinateMapper (GetContext ().GetShapetypeRegistry (), this.roundRectangle);
         Size size = mapper.MapSize (new Size (style.ReadWidth (), style.ReadHeight ()));

         // With text, the rich text box takes the mapped size and the border wraps it; without
         // text, the border itself carries the size and becomes the fill target.
         if (content != null)
         {
            textBox.Width = size.Width;
            textBox.Height = size.Height;
            textBox.BorderThickness = new Thickness (0, 0, 0, 0);
            textBox.HorizontalAlignment = HorizontalAlignment.Center;
            textBox.HorizontalContentAlignment = HorizontalAlignment.Center;
            border.Child = content;
         }
         else
         {
            border.Width = size.Width;
            border.Height = size.Height;
            content = border;
         }

         // Corner radius is the arc size as a fraction of half the shorter side: a 100 by 60 shape
         // with arc size 0.3 gets 60/2·0.3 = 9.
         border.CornerRadius = new CornerRadius (
            Math.Min (size.Width, size.Height) / 2.0 * style.ReadArcSize ());

         Color fillColor = style.ReadFillColor () ?? Colors.White;
         // Fill applies unless Filled is explicitly false, with white when no fill colour is set.
         // The border is filled when it is the content; otherwise the text box background is set.
         if (this.roundRectangle.Filled == null || this.roundRectangle.Filled.Value)
         {
            Border contentBorder = content as Border;
            if (contentBorder != null)
            {
               contentBorder.Background = new SolidColorBrush (fillColor);
            }
            else if (textBox != null)
            {
               textBox.Background = new SolidColorBrush (fillColor);
            }
         }

         Color? strokeColor = style.ReadStrokeColor ();
         double thickness = style.ReadStrokeWeight ();
         // A stroked shape (again the default when the attribute is absent) never draws thinner
         // than 1; only an explicit Stroked of false skips the border.
         if ((this.roundRectangle.Stroked == null || this.roundRectangle.Stroked.Value) && thickness < 1.0)
         {
            thickness = 1.0;
         }
         else if (this.roundRectangle.Stroked != null && !this.roundRectangle.Stroked.Value)
         {
            thickness = 0.0;
         }

         // Thickness is 0 only when Stroked is explicitly false, and then the shape is returned
         // with no border brush.
         if (thickness == 0.0)
            return border;

         // Stroke colour defaults to black.
         border.BorderBrush = new SolidColorBrush (strokeColor ?? Colors.Black);
         border.BorderThickness = new Thickness (thickness, thickness, thickness, thickness);

         // The border draws inside its size, so the text box shrinks by the border on both sides,
         // stopping at zero: a 100-wide box with thickness 2 becomes 96. A border without text
         // instead grows by one thickness in each dimension.
         if (textBox != null)
         {
            textBox.Width = textBox.Width > 2 * thickness ? textBox.Width - 2 * thickness : 0.0;
            textBox.Height = textBox.Height > 2 * thickness ? textBox.Height - 2 * thickness : 0.0;
         }
         else
         {
            border.Width += thickness;
            border.Height += thickness;
         }

         return border;
      }

      /// <summary>
      /// The rectangle's own CoordinateSize wins and is paired with a fixed companion value.
      /// Otherwise the shape type supplies the origin and the size, each replaced by a looked-up
      /// default when missing. Nothing is added when neither the rectangle nor its shape type has
      /// coordinate attributes.
      /// </summary>
      void AddCoordinateValues (StyleDeclaration style)
      {
         if (this.roundRectangle.CoordinateSize != null)
         {
            style.GetValues ().Add (ResourceStrings.GetString (1420355941), (string)this.roundRectangle.CoordinateSize);
            style.GetValues ().Add (ResourceStrings.GetString (1420355938), LookupStrings.GetString (1420355947));
            return;
         }

         if (shapeType == null)
            return;

         if (shapeType.CoordinateOrigin == null && shapeType.CoordinateSize == null)
            return;

         if (shapeType.CoordinateOrigin != null)
            style.GetValues ().Add (StringTable.GetMessage (1420355942), (string)shapeType.CoordinateOrigin);
         else
            style.GetValues ().Add (LookupStrings.GetString (1420355944), StringDecoder.DecodeString (1420355942));

         if (shapeType.CoordinateSize != null)
            style.GetValues ().Add (StringTable.GetMessage (1420355949), (string)shapeType.CoordinateSize);
         else
            style.GetValues ().Add (ResourceStrings.GetString (1420355941), LookupStrings.GetString (1420355945));
      }

      /// <summary>
      /// Only the first VML text box child is searched; the loop stops after it even if it holds no
      /// TextBoxContent.
      /// </summary>
      DocumentFormat.OpenXml.Wordprocessing.TextBoxContent FindTextBoxContent ()
      {
         foreach (DocumentFormat.OpenXml.OpenXmlElement element in this.roundRectangle.Elements ())
         {
            DocumentFormat.OpenXml.Vml.TextBox textBox = element as DocumentFormat.OpenXml.Vml.TextBox;
            if (textBox != null)
            {
               foreach (DocumentFormat.OpenXml.OpenXmlElement child in textBox.Elements ())
               {
                  DocumentFormat.OpenXml.Wordprocessing.TextBoxContent content = child as DocumentFormat.OpenXml.Wordprocessing.TextBoxContent;
                  if (content != null)
                     return content;
               }

               break;
            }
         }

         return null;
      }

      /// <summary>
      /// Each converted paragraph is passed as the previous one to the next conversion, so
      /// consecutive paragraphs are handled in document order. Non-paragraph elements are skipped,
      /// and null is returned when no block was added.
      /// </summary>
      RichTextBox ConvertTextBoxContent (DocumentFormat.OpenXml.Wordprocessing.TextBoxContent content)
      {

         if (content == null) return null;

         FlowDocument document = new FlowDocument ();

         Paragraph previous = null;
         foreach (DocumentFormat.OpenXml.OpenXmlElement element in content.Elements ())
         {
            DocumentFormat.OpenXml.Wordprocessing.Paragraph paragraph = element as DocumentFormat.OpenXml.Wordprocessing.Paragraph;
            if (paragraph != null)
            {
               previous = new ParagraphConverter ().ConvertParagraph (paragraph, previous, document.Blocks, null, null, GetContext ());
            }
         }

         if (document.Blocks.Count > 0)
            return new RichTextBox (document);

         return null;
      }      
   }
}
