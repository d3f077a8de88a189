namespace App.PictureConversion
{
    using DocumentFormat.OpenXml;
    using DocumentFormat.OpenXml.Packaging;
    using DocumentFormat.OpenXml.Vml;
    using DocumentFormat.OpenXml.Wordprocessing;
    using App.Documents;
    using System;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using System.Windows.Media.Imaging;
    
    internal static class PictureConverter
    {
        
        /// <summary>
        /// Draws the VML groups and shapes of a picture object
        /// </summary>
        /// <param name="picture">A picture element object</param>
        /// <param name="inlines">Inline collection to draw the image</param>
        /// <param name="loader">The base extension object</param>
        public static void ConvertPicture(Picture picture, InlineCollection inlines, DocxDocumentLoader loader)
        {
            // Shapetypes are registered before any child is converted so that shapes referring to
            // them can be resolved.
            ShapetypeRegistry.RegisterShapetypes(picture, loader.GetShapetypeRegistry());
            foreach (OpenXmlElement element in picture.Elements())
            {
                Group group = element as Group;
                if ((group != null))
                {
                    GroupConverter.Convert(group, inlines, loader);
                }
                // An element that is neither a group nor a shape is skipped.
                Shape shape = element as Shape;
                if ((shape != null))
                {
                    VmlShapeConverter.ConvertShape(shape, inlines, loader);
                }
            }
        }
        
        /// <summary>
        /// Draws an VML image object
        /// </summary>
        /// <param name="imageData">A VML ImageData element object</param>
        /// <param name="style">The style declaration giving the image size</param>
        /// <param name="loader">The base extension object</param>
        /// <returns>The control object drawn</returns>
        public static Image CreateImage(ImageData imageData, App.Shapes.StyleDeclaration style, DocxDocumentLoader loader)
        {
            // Without a style there is no size to give the image, so nothing is drawn.
            if ((style == null))
            {
                return null;
            }
            // The part is looked up by the relationship id on the main document part only; an id
            // that resolves to no part, or to one that is not an image, falls through to a null
            // result.
            OpenXmlPart part;
            ImagePart imagePart = loader.GetWordDocument().MainDocumentPart.TryGetPartById(imageData.RelationshipId, out part) ? part as ImagePart : null;
            if ((imagePart != null))
            {
                Image image = new Image();
                image.Width = style.ReadWidth();
                image.Height = style.ReadHeight();
                BitmapImage bitmap = new BitmapImage();
                System.IO.Stream stream = imagePart.GetStream();
                try
                {
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    // BitmapImage decodes from the stream when EndInit runs, so a format with no
                    // decoder throws NotSupportedException here rather than later.
                    bitmap.StreamSource = stream;
                    bitmap.EndInit();
                }
                catch (System.NotSupportedException)
                {
                    // An image that cannot be decoded yields no element at all instead of an empty
                    // image.
                    return null;
                }
                finally
                {
                    // The image is decoded and cached on EndInit, so the part stream is no longer
                    // needed.
                    stream.Dispose();
                }
                image.Source = bitmap;
                return image;
            }
            return null;
        }
    }
}
