/*
 * Turns a VML oval from a Word document into a WPF element. GetLayout gathers the oval's style
 * string and its coordinate, color and stroke attributes into a StyleDeclaration, and
 * CreateUIElement draws an Ellipse from such a declaration. When the oval holds a VML text box
 * whose content converts to at least one block, the ellipse and a RichTextBox are layered on a
 * Canvas; otherwise the ellipse is returned alone. Unless the oval turns them off, fill and stroke
 * fall back to white, black and a border at least 1 unit thick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using App.FlowLists;
using App.PictureConversion;
using App.Shapes;
using DocumentBorders;
using StringLookup;
using Oval = DocumentFormat.OpenXml.Vml.Oval;
using VmlTextBox = DocumentFormat.OpenXml.Vml.TextBox;
using TextBoxContent = DocumentFormat.OpenXml.Wordprocessing.TextBoxContent;
using WordParagraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using Size = System.Windows.Size;

namespace DocumentBorders2
{
   internal sealed class OvalShapeConverter : InlineConverterBase
   {
      #region Fields
      /// <summary>
      /// The oval being converted; it is read by every method and assigned only in the constructor.
      /// </summary>
      private Oval oval;
      #endregion

      public OvalShapeConverter(Oval oval, InlineCollection inlines, DocxDocumentLoader loader)

         : base(inlines, loader)
      {
         this.oval = oval;
      }

      #region Methods

      public override StyleDeclaration GetLayout()
      {
         var declaration = new StyleDeclaration((string)oval.Style);

         // Adds the oval's own attributes, each cast to string, under keys fetched from the string
         // table.
         declaration.GetValues().Add(StringTable.GetMessage(1420355949), (string)oval.CoordinateSize);
         declaration.GetValues().Add(StringTable.GetMessage(1420355942), (string)oval.CoordinateOrigin);
         declaration.GetValues().Add(StringTable.GetMessage(1420355946), (string)oval.FillColor);
         declaration.GetValues().Add(StringTable.GetMessage(1420355947), (string)oval.StrokeColor);
         declaration.GetValues().Add(StringTable.GetMessage(1420355944), (string)oval.StrokeWeight);

         AddCoordinateDefaults(declaration);

         return declaration;
      }

      protected override UIElement CreateUIElement(StyleDeclaration style)
      {
         Canvas canvas = null;
         var ellipse = new Ellipse();
         var mapper = new ShapeCoordinateMapper(GetContext().GetShapetypeRegistry(), this.oval);
         // The width and height read from the style pass through a mapper built from the context's
         // shapetype registry and this oval. The mapped size then sizes both the ellipse and any
         // text box.
         var size = mapper.MapSize(new Size(style.ReadWidth(), style.ReadHeight()));

         ellipse.Width = size.Width;
         ellipse.Height = size.Height;

         // Null when the oval has no text box content or the content yields no blocks; in that
         // case no canvas is created.
         FrameworkElement textElement = CreateRichTextBox(FindTextBoxContent());

         if (textElement != null)
         {
            canvas = new Canvas();

            var textBox = (RichTextBox)textElement;
            textBox.Width = size.Width;
            textBox.Height = size.Height;
            textBox.BorderThickness = new Thickness(0, 0, 0, 0);
            // A SolidColorBrush created without a color has the zero-alpha default Color, so the
            // text box is see-through and the ellipse shows behind the text.
            textBox.Background = new SolidColorBrush();
            textBox.HorizontalAlignment = HorizontalAlignment.Center;
            textBox.HorizontalContentAlignment = HorizontalAlignment.Center;
            // Keeps text away from the curved edge by a sixth of each dimension; for a 120 by 60
            // oval the padding is 20 left and right and 10 top and bottom.
            textBox.Padding = new Thickness(size.Width / 6, size.Height / 6, size.Width / 6, size.Height / 6);

            canvas.Children.Add(ellipse);
            // Added after the ellipse, so the text box is drawn above it on the canvas.
            canvas.Children.Add(textBox);
         }

         // *** Fill ***
         var fillColor = style.ReadFillColor();
         // A missing fill color falls back to white.
         Color? fill = fillColor.HasValue ? fillColor.GetValueOrDefault() : Colors.White;

         // Fill is applied when Filled is absent or true; an explicit false leaves the ellipse
         // with no Fill brush.
         if (this.oval.Filled == null || this.oval.Filled.Value)
         {
            ellipse.Fill = new SolidColorBrush(fill.Value);
         }

         // *** Border ***
         var strokeColor = style.ReadStrokeColor();
         var strokeWeight = style.ReadStrokeWeight();

         // A stroked oval (Stroked missing or true) always gets a border at least 1 unit thick,
         // and an unstroked one gets none.
         if ((this.oval.Stroked == null || this.oval.Stroked.Value) && strokeWeight < 1)
         {
            // For example, a stroked oval with weight 0.5 is drawn at 1, while a weight of 2 stays
            // 2.
            strokeWeight = 1;
         }
         else if (this.oval.Stroked != null && !this.oval.Stroked.Value)
         {
            strokeWeight = 0;
         }

         // A missing stroke color falls back to black.
         if (strokeColor == null)
         {
            strokeColor = Colors.Black;
         }

         // Only an oval with Stroked set to false has no border.
         if (strokeWeight != 0)
         {
            ellipse.Stroke = new SolidColorBrush(strokeColor.Value);
            ellipse.StrokeThickness = strokeWeight;
         }

         // The canvas exists only when text was found; otherwise the bare ellipse is returned.
         return ((UIElement)canvas) ?? ellipse;
      }

      /// <summary>
      /// Does nothing when the oval sets neither coordinate size nor origin. When only one is set,
      /// the missing one gets a default value from the string resources, and the one present is
      /// added again under a key from a different lookup class.
      /// </summary>
      private void AddCoordinateDefaults(StyleDeclaration declaration)
      {
         if (this.oval.CoordinateSize == null && this.oval.CoordinateOrigin == null)
         {
            return;
         }

         if (this.oval.CoordinateOrigin != null)
         {
            declaration.GetValues().Add(LookupStrings.GetString(1420355944), (string)this.oval.CoordinateOrigin);
         }
         else
         {
            declaration.GetValues().Add(StringTable.GetMessage(1420355942), ResourceStrings.GetString(1420355930));
         }

         if (this.oval.CoordinateSize != null)
         {
            declaration.GetValues().Add(LookupStrings.GetString(1420355961), (string)this.oval.CoordinateSize);
         }
         else
         {
            declaration.GetValues().Add(StringDecoder.DecodeString(1420355938), StringTable.GetMessage(1420355964));
         }
      }

      /// <summary>
      /// Only the first VML TextBox child is examined and its first TextBoxContent child is
      /// returned. If that text box has no content, the search stops with null rather than trying
      /// later text boxes.
      /// </summary>
      private TextBoxContent FindTextBoxContent()
      {
         foreach (var element in this.oval.Elements())
         {
            var textBox = element as VmlTextBox;

            if (textBox != null)
            {
               foreach (var child in textBox.Elements())
               {
                  var content = child as TextBoxContent;

                  if (content != null)
                  {
                     return content;
                  }
               }

               break;
            }
         }

         return null;
      }

      /// <summary>
      /// Converts each Word paragraph in order, passing the previously converted paragraph to the
      /// next conversion, and skips other child elements. Returns null for null content, or when
      /// nothing was added to the document.
      /// </summary>
      private RichTextBox CreateRichTextBox(TextBoxContent content)
      {
         if (content != null)
         {
            var document = new FlowDocument();
            System.Windows.Documents.Paragraph previous = null;

            foreach (var element in content.Elements())
            {
               var paragraph = element as WordParagraph;

               if (paragraph != null)
               {
                  var converter = new ParagraphConverter();
                  previous = converter.ConvertParagraph(paragraph, previous, document.Blocks, null, null, GetContext());
               }
            }

            if (document.Blocks.Count > 0)
            {
               return new RichTextBox(document);
            }
         }

         return null;
      }
      #endregion
   }
}
