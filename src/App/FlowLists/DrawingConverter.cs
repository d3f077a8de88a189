using App.Documents;
using App.PictureConversion;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Drawing.Pictures;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media.Imaging;

namespace App.FlowLists
{
	/// <summary>
	/// Converts Word drawings holding embedded pictures into WPF inline elements.
	/// </summary>
	internal static class DrawingConverter
	{
		/// <summary>
		/// Only the inline form of a drawing is read; each picture in its graphic data whose blip
		/// references an image part adds one element to inlines.
		/// </summary>
		public static void AppendDrawings(DocumentFormat.OpenXml.Wordprocessing.Drawing drawing, InlineCollection inlines, DocxDocumentLoader loader)
		{
			if (drawing.Inline != null && drawing.Inline.Graphic != null && drawing.Inline.Graphic.GraphicData != null)
			{
				Inline inline = null;
				foreach (OpenXmlElement item in drawing.Inline.Graphic.GraphicData)
				{
					Picture picture = item as Picture;
					if (picture != null && picture.BlipFill != null && picture.BlipFill.Blip != null && picture.BlipFill.Blip.Embed != null)
					{
						ImagePart part = loader.GetWordDocument().MainDocumentPart.GetPartById(picture.BlipFill.Blip.Embed) as ImagePart;
						if (part != null)
						{
							inline = CreateImageInline(drawing, part, picture);
							if (inline != null)
							{
								inlines.Add(inline);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns null when the image stream cannot be decoded, so the caller skips that picture.
		/// </summary>
		private static Inline CreateImageInline(DocumentFormat.OpenXml.Wordprocessing.Drawing drawing, OpenXmlPart part, Picture picture)
		{
			BitmapImage bitmapImage = new BitmapImage();
			try
			{
				bitmapImage.BeginInit();
				bitmapImage.StreamSource = part.GetStream();
				bitmapImage.EndInit();
			}
			catch (System.NotSupportedException)
			{
				return null;
			}
			System.Windows.Controls.Image image = new System.Windows.Controls.Image();
			image.Source = bitmapImage;
			Inline result = null;
			// An anchored drawing becomes a floating Figure; otherwise the image flows inline with
			// the text.
			if (drawing.Anchor != null)
			{
				BlockUIContainer element = new BlockUIContainer(image);
				Figure figure = new Figure(element);
				if (drawing.Inline.Extent != null)
				{
					// Extents are in EMUs; 9525 EMUs make one WPF device-independent pixel, so
					// 952500 EMUs give 100 pixels.
					figure.Width = new FigureLength(ColorHelper.ParseDouble((string)(OpenXmlSimpleType)drawing.Inline.Extent.Cx) / 9525.0);
					figure.Height = new FigureLength(ColorHelper.ParseDouble((string)(OpenXmlSimpleType)drawing.Inline.Extent.Cy) / 9525.0);
				}
				result = figure;
			}
			else
			{
				if (drawing.Inline.Extent != null)
				{
					image.Width = ColorHelper.ParseDouble((string)(OpenXmlSimpleType)drawing.Inline.Extent.Cx) / 9525.0;
					image.Height = ColorHelper.ParseDouble((string)(OpenXmlSimpleType)drawing.Inline.Extent.Cy) / 9525.0;
				}
				InlineUIContainer container = new InlineUIContainer(image);
				result = container;
			}
			return result;
		}
	}
}
