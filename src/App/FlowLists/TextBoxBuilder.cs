/*
 * Builds a WPF RichTextBox from a VML textbox's content and places it on a canvas. Paragraphs
 * inside the content element are converted into a FlowDocument. Position and size are read first
 * from the textbox rectangle of the shape's shapetype path, evaluated with shapetype formulas and
 * mapped through a ShapeCoordinateMapper. If that rectangle is missing or does not parse, they
 * fall back to the left, top, width and height in the shape's style attribute. Any failure along
 * the way returns null instead of a partly built box.
 */
using App.Documents;
using App.PictureConversion;
using App.Shapes;
using DocumentBorders2;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace App.FlowLists
{
	internal sealed class TextBoxBuilder
	{
		private DocxDocumentLoader loader;

		private DocumentFormat.OpenXml.Vml.TextBox textBox;

		/// <summary>
		/// Handed to the formula evaluator so that references inside the textbox rectangle can be
		/// resolved.
		/// </summary>
		private StyleDeclaration style;

		public TextBoxBuilder(DocxDocumentLoader loader, DocumentFormat.OpenXml.Vml.TextBox textBox, StyleDeclaration style)
		{
			this.loader = loader;
			this.textBox = textBox;
			this.style = style;
		}

		public RichTextBox BuildRichTextBox()
		{
			// A textbox with no content element, or whose content converts to no blocks, yields
			// null before any styling is applied.
			RichTextBox result = CreateRichTextBox(FindTextBoxContent());
			if (result == null)
			{
				return null;
			}
			result.BorderThickness = new Thickness(0.0, 0.0, 0.0, 0.0);
			// A brush with the default colour, which is transparent, so whatever lies behind the
			// textbox shows through.
			result.Background = new SolidColorBrush();
			result.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
			result.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Left;
			result.Padding = new Thickness(0.0, 0.0, 0.0, 0.0);
			// The textbox's parent is the shape element; without it, or without the style
			// attribute looked up on it, no position is known and the built box is discarded.
			OpenXmlElement parent = ((OpenXmlElement)textBox).Parent;
			if (parent == null)
			{
				return null;
			}
			OpenXmlSimpleType styleValue = ShapeUtilities.GetSimpleTypeProperty(parent, ResourceStrings.GetString(1420355964));
			if (styleValue == null)
			{
				return null;
			}
			DocumentFormat.OpenXml.Vml.Shapetype shapetype = ShapeUtilities.ResolveShapetype(parent);
			// Placement from the shapetype's textbox rectangle wins; only when there is no
			// shapetype, no path or no usable rectangle does the code fall to the style values
			// below.
			if (shapetype != null)
			{
				DocumentFormat.OpenXml.Vml.Path path = FindPath(shapetype);
				if (path != null)
				{
					ShapeCoordinateMapper mapper = new ShapeCoordinateMapper(this.loader.GetShapetypeRegistry(), parent);
					System.Nullable<System.Windows.Rect> rect = GetTextBoxRectangle(path, mapper);
					if (rect.HasValue)
					{
						result.Width = rect.Value.Width;
						result.Height = rect.Value.Height;
						System.Windows.Controls.Canvas.SetLeft(result, rect.Value.Left);
						System.Windows.Controls.Canvas.SetTop(result, rect.Value.Top);
						return result;
					}
				}
			}
			StyleDeclaration declaration = new StyleDeclaration((string)styleValue);
			System.Windows.Size size = new System.Windows.Size(declaration.ReadWidth(), declaration.ReadHeight());
			System.Windows.Point point = new System.Windows.Point(declaration.ReadLeft(), declaration.ReadTop());
			// Unless the flag read from the style is set, size and position are mapped through a
			// mapper built for the shape's parent element; a shape with no parent element keeps
			// the raw style values.
			if (!declaration.ReadFlag() && parent.Parent != null)
			{
				ShapeCoordinateMapper parentMapper = new ShapeCoordinateMapper(this.loader.GetShapetypeRegistry(), parent.Parent);
				size = parentMapper.MapSize(size);
				point = parentMapper.MapPoint(point);
			}
			result.Width = size.Width;
			result.Height = size.Height;
			System.Windows.Controls.Canvas.SetLeft(result, point.X);
			System.Windows.Controls.Canvas.SetTop(result, point.Y);
			return result;
		}

		private static DocumentFormat.OpenXml.Vml.Path FindPath(OpenXmlElement element)
		{
			foreach (OpenXmlElement item in element.ChildElements)
			{
				DocumentFormat.OpenXml.Vml.Path path = item as DocumentFormat.OpenXml.Vml.Path;
				if (path != null)
				{
					return path;
				}
			}
			return null;
		}

		private static double[] ParseRectangleValues(string text, FormulaEvaluator evaluator)
		{
			PathParser parser = new PathParser(text, evaluator);
			double[] array = new double[4];
			parser.ResetPosition();
			// Exactly four numbers are read; the first two become one corner and the last two the
			// opposite corner in GetTextBoxRectangle, and any token that is not a number returns
			// null.
			for (int i = 0; i < array.Length; i++)
			{
				if (parser.ParsePath() != PathParser.PathToken.Number)
				{
					return null;
				}
				array[i] = parser.Number();
			}
			return array;
		}

		private TextBoxContent FindTextBoxContent()
		{
			if (this.textBox != null)
			{
				foreach (OpenXmlElement item in ((OpenXmlElement)this.textBox).Elements())
				{
					TextBoxContent textBoxContent = item as TextBoxContent;
					if (textBoxContent != null)
					{
						return textBoxContent;
					}
				}
			}
			return null;
		}

		private RichTextBox CreateRichTextBox(TextBoxContent content)
		{
			if (content != null)
			{
				FlowDocument flowDocument = new FlowDocument();
				System.Windows.Documents.Paragraph paragraph = null;
				foreach (OpenXmlElement item in ((OpenXmlElement)content).Elements())
				{
					DocumentFormat.OpenXml.Wordprocessing.Paragraph wordParagraph = item as DocumentFormat.OpenXml.Wordprocessing.Paragraph;
					if (wordParagraph != null)
					{
						ParagraphConverter converter = new ParagraphConverter();
						// The converter receives the paragraph returned by the previous call and
						// adds its blocks to flowDocument.Blocks itself; content elements other
						// than paragraphs are ignored.
						paragraph = converter.ConvertParagraph(wordParagraph, paragraph, flowDocument.Blocks, null, null, this.loader);
					}
				}
				if (flowDocument.Blocks.Count > 0)
				{
					return new RichTextBox(flowDocument);
				}
			}
			return null;
		}

		private System.Nullable<System.Windows.Rect> GetTextBoxRectangle(DocumentFormat.OpenXml.Vml.Path path, ShapeCoordinateMapper mapper)
		{
			if (path == null || path.TextboxRectangle == null)
			{
				return null;
			}
			// The formulas come from the shapetype that holds the path, with this builder's style
			// passed in.
			FormulaEvaluator evaluator = ShapeUtilities.CreateFormulas(((OpenXmlElement)path).Parent, this.style);
			string[] array = path.TextboxRectangle.Value.Split(new char[1] { ';' });
			string text = string.Empty;
			if (array == null || array.Length == 0)
			{
				return null;
			}
			// With two or more semicolon-separated entries only the second is used, so
			// "0,0,21600,21600;100,100,21500,21500" reads "100,100,21500,21500"; a single entry is
			// used as is.
			if (array.Length == 1)
			{
				text = array[0];
			}
			else
			{
				text = array[1];
			}
			double[] values = ParseRectangleValues(text, evaluator);
			if (values == null)
			{
				return null;
			}
			// The two corners are mapped into canvas coordinates separately; a Rect built from two
			// points orders them itself, so reversed corners still give a non-negative size.
			return new System.Nullable<System.Windows.Rect>(new System.Windows.Rect(mapper.MapPoint(new System.Windows.Point(values[0], values[1])), mapper.MapPoint(new System.Windows.Point(values[2], values[3]))));
		}
	}
}
