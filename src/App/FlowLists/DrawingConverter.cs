/*
 * Turns a WordprocessingML drawing into WPF inline elements that show its embedded images.
 * AppendDrawings finds each picture whose blip points at an image part in the main document part
 * and passes it to CreateImageInline. CreateImageInline decodes that part's stream into a bitmap.
 * It wraps the bitmap as a floating Figure for anchored drawings and as an InlineUIContainer
 * otherwise.
 */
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
	internal static class DrawingConverter
	{
		/// <summary>
		/// The drawing is read in either of its forms, inline or anchored; each picture in its
		/// graphic data whose blip references an image part adds one element to inlines.
		/// </summary>
		public static void AppendDrawings(DocumentFormat.OpenXml.Wordprocessing.Drawing drawing, InlineCollection inlines, DocxDocumentLoader loader)
		{
			// A drawing holds either an inline or an anchor frame, and the cast lets both share
			// one variable so the graphic lookup works for either; a drawing with neither adds
			// nothing.
			OpenXmlCompositeElement frame = (OpenXmlCompositeElement)drawing.Inline ?? drawing.Anchor;
			DocumentFormat.OpenXml.Drawing.Graphic graphic = (frame == null) ? null : frame.GetFirstChild<DocumentFormat.OpenXml.Drawing.Graphic>();
			if (graphic != null && graphic.GraphicData != null)
			{
				Inline inline = null;
				foreach (OpenXmlElement item in graphic.GraphicData)
				{
					Picture picture = item as Picture;
					if (picture != null && picture.BlipFill != null && picture.BlipFill.Blip != null && picture.BlipFill.Blip.Embed != null)
					{
						OpenXmlPart found;
						// The embed id is resolved against the main document part only; an id with
						// no part, or one naming a part that is not an ImagePart, is skipped
						// rather than thrown on.
						ImagePart part = loader.GetWordDocument().MainDocumentPart.TryGetPartById(picture.BlipFill.Blip.Embed, out found) ? found as ImagePart : null;
						if (part != null)
						{
							// Images that fail to decode come back as null and are left out, so
							// inlines can gain fewer elements than there are pictures.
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

		private static Inline CreateImageInline(DocumentFormat.OpenXml.Wordprocessing.Drawing drawing, OpenXmlPart part, Picture picture)
		{
			BitmapImage bitmapImage = new BitmapImage();
			System.IO.Stream stream = part.GetStream();
			try
			{
				bitmapImage.BeginInit();
				// OnLoad makes the bitmap read all its data during EndInit, which is what allows
				// the stream to be disposed in the finally block straight afterwards.
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.StreamSource = stream;
				bitmapImage.EndInit();
			}
			catch (System.NotSupportedException)
			{
				// An unsupported image format drops only this picture; the finally block still
				// closes the stream.
				return null;
			}
			finally
			{
				stream.Dispose();
			}
			System.Windows.Controls.Image image = new System.Windows.Controls.Image();
			image.Source = bitmapImage;
			Inline result = null;
			DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent extent = ((OpenXmlCompositeElement)drawing.Inline ?? drawing.Anchor).GetFirstChild<DocumentFormat.OpenXml.Drawing.Wordprocessing.Extent>();
			if (drawing.Anchor != null)
			{
				BlockUIContainer element = new BlockUIContainer(image);
				Figure figure = new Figure(element);
				if (extent != null)
				{
					// Extents are in EMUs, 9525 per 1/96-inch WPF unit, so a cx of 914400 gives a
					// width of 96.
					figure.Width = new FigureLength(ColorHelper.ParseDouble((string)(OpenXmlSimpleType)extent.Cx) / 9525.0);
					figure.Height = new FigureLength(ColorHelper.ParseDouble((string)(OpenXmlSimpleType)extent.Cy) / 9525.0);
				}
				result = figure;
			}
			else
			{
				if (extent != null)
				{
					image.Width = ColorHelper.ParseDouble((string)(OpenXmlSimpleType)extent.Cx) / 9525.0;
					image.Height = ColorHelper.ParseDouble((string)(OpenXmlSimpleType)extent.Cy) / 9525.0;
				}
				InlineUIContainer container = new InlineUIContainer(image);
				result = container;
			}
			return result;
		}
	}
}
