/*
 * Converts a point or size given in a VML element's local coordinates into outer coordinates by
 * chaining one transform per element. The constructor walks from the element up through its
 * parents and records, for each one, a triple of coordinate origin, coordinate size and bounds.
 * These values come from the element itself or, failing that, from a shapetype found through the
 * shared registry. The walk stops after the first element that has bounds and whose flag property
 * is set. MapPoint and MapSize then apply the stored triples innermost first, so the registry must
 * already hold the document's shapetypes when a mapper is built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using App.Documents;
using App.FlowLists;
using App.Shapes;
using DocumentFormat.OpenXml;
using StringLookup;

namespace App.PictureConversion
{
    /// <summary>
    /// Maps the coordinates of a VML element through the coordinate spaces of the element and its ancestors.
    /// </summary>
    internal sealed class ShapeCoordinateMapper
    {
        #region Private Fields

        /// <summary>
        /// One (origin, coordinate size, bounds) triple for each element that contributes a
        /// transform, ordered from the mapped element outward; the constructor fills it once.
        /// </summary>
        private List<ListHelpers.Triple<Nullable<Point>, Nullable<Size>, Nullable<Rect>>> transforms;
        /// <summary>
        /// Consulted only to find a referenced shapetype when an element lacks its own values.
        /// </summary>
        private ShapetypeRegistry shapetypes;

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the ShapeCoordinateMapper class.
        /// </summary>
        /// <param name="shapetypes">The registry of the document's shape types.</param>
        /// <param name="element">The element whose coordinates are mapped.</param>
        public ShapeCoordinateMapper(ShapetypeRegistry shapetypes, DocumentFormat.OpenXml.OpenXmlElement element)
        {
            this.shapetypes = shapetypes;
            this.transforms = new List<ListHelpers.Triple<Nullable<Point>, Nullable<Size>, Nullable<Rect>>>();
            CollectTransforms(element);
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Subtracts the origin, scales by bounds size over coordinate size, and then adds the
        /// bounds' top-left corner. If any of the three is missing, the point comes back unchanged.
        /// Example: point (500,250) with origin (0,0), size 1000x1000 and bounds 10,20,200,100
        /// gives (500*200/1000+10, 250*100/1000+20) = (110,45).
        /// </summary>
        public static Point TransformPoint(Point point, Nullable<Point> origin, Nullable<Size> coordinateSize, Nullable<Rect> bounds)
        {
            Point pt = new Point(point.X, point.Y);

            if (!origin.HasValue || !coordinateSize.HasValue)
            {
                return pt;
            }

            if (!bounds.HasValue)
            {
                return pt;
            }

            pt.X = pt.X - origin.Value.X;
            pt.Y = pt.Y - origin.Value.Y;

            // A zero coordinate-size component makes this double division yield infinity or NaN.
            pt.X = pt.X * (bounds.Value.Width / coordinateSize.Value.Width);
            pt.Y = pt.Y * (bounds.Value.Height / coordinateSize.Value.Height);

            pt.X = pt.X + bounds.Value.Left;
            pt.Y = pt.Y + bounds.Value.Top;

            return pt;
        }

        /// <summary>
        /// Only scales, with no origin or offset, because a size is a span rather than a position.
        /// Example: 500x500 with size 1000x1000 and bounds 200x100 becomes 100x50; it is returned
        /// unchanged without both a coordinate size and bounds.
        /// </summary>
        public static Size TransformSize(Size source, Nullable<Size> coordinateSize, Nullable<Rect> bounds)
        {
            Size size = new Size(source.Width, source.Height);

            if (!coordinateSize.HasValue || !bounds.HasValue)
            {
                return size;
            }

            Rect rect = (Rect)bounds;
            size.Width = rect.Width * size.Width / coordinateSize.Value.Width;
            size.Height = ((Rect)bounds).Height * size.Height / coordinateSize.Value.Height;

            return size;
        }

        /// <summary>
        /// Feeds each transform's output into the next, from the element outward; with an empty
        /// list the point is returned as given.
        /// </summary>
        public Point MapPoint(Point point)
        {
            Point pt = point;

            foreach (ListHelpers.Triple<Nullable<Point>, Nullable<Size>, Nullable<Rect>> item in this.transforms)
            {
                pt = TransformPoint(pt, item.First, item.Second, item.Third);
            }

            return pt;
        }

        /// <summary>
        /// Applies the same chain in the same order as MapPoint, using only the scale part of each
        /// transform.
        /// </summary>
        public Size MapSize(Size source)
        {
            Size size = new Size(source.Width, source.Height);

            foreach (ListHelpers.Triple<Nullable<Point>, Nullable<Size>, Nullable<Rect>> item in this.transforms)
            {
                size = TransformSize(size, item.Second, item.Third);
            }

            return size;
        }

        /// <summary>
        /// Parses the property, read by a looked-up name, as a style declaration. It yields null
        /// when the property is absent or empty, or when neither width nor height is positive.
        /// </summary>
        private static Nullable<Rect> ReadBounds(DocumentFormat.OpenXml.OpenXmlElement element)
        {
            String str = (String)ShapeUtilities.GetSimpleTypeProperty(element, ResourceStrings.GetString(1420355964));

            if (!string.IsNullOrEmpty(str))
            {
                StyleDeclaration style = new StyleDeclaration(str);
                double left = style.ReadLeft();
                double top = style.ReadTop();
                double width = style.ReadWidth();
                double height = style.ReadHeight();

                if (width > 0 || height > 0)
                {
                    return new Nullable<Rect>(new Rect(left, top, width, height));
                }
            }

            return default;
        }

        /// <summary>
        /// Wraps the raw attribute in an otherwise empty declaration under a key, so that
        /// ReadCoordOrigin can parse it; it yields null when the attribute is absent or empty.
        /// </summary>
        private static Nullable<Point> ReadOrigin(DocumentFormat.OpenXml.OpenXmlElement element)
        {
            String str = (String)ShapeUtilities.GetSimpleTypeProperty(element, LookupStrings.GetString(1420355938));

            if (!string.IsNullOrEmpty(str))
            {
                StyleDeclaration style = new StyleDeclaration(null);

                style.GetValues().Add(LookupStrings.GetString(1420355944), str);

                return style.ReadCoordOrigin();
            }

            return default;
        }

        /// <summary>
        /// Same wrapping approach as ReadOrigin, parsed with ReadCoordSize.
        /// </summary>
        private static Nullable<Size> ReadCoordinateSize(DocumentFormat.OpenXml.OpenXmlElement element)
        {
            String str = (String)ShapeUtilities.GetSimpleTypeProperty(element, StringDecoder.DecodeString(1420355966));

            if (!string.IsNullOrEmpty(str))
            {
                StyleDeclaration style = new StyleDeclaration(null);

                style.GetValues().Add(StringDecoder.DecodeString(1420355938), str);
                return style.ReadCoordSize();
            }

            return default;
        }

        /// <summary>
        /// Parses the value as a style declaration and reports its flag reading.
        /// </summary>
        private static bool IsFlagSet(string value)
        {
            return new StyleDeclaration(value).ReadFlag();
        }

        /// <summary>
        /// GetTransform fills in both origin and size whenever either one exists, so a skipped
        /// element is one that has neither. A triple with null bounds is still added, and
        /// TransformPoint then passes points through it unchanged.
        /// </summary>
        private void CollectTransforms(DocumentFormat.OpenXml.OpenXmlElement element)
        {
            for (DocumentFormat.OpenXml.OpenXmlElement current = element; current != null; current = current.Parent)
            {
                ListHelpers.Triple<Nullable<Point>, Nullable<Size>, Nullable<Rect>> transform = GetTransform(current);
                Nullable<Point> origin = transform.First;
                Nullable<Size> coordinateSize = transform.Second;
                Nullable<Rect> bounds = transform.Third;

                if (!coordinateSize.HasValue && !origin.HasValue)
                {
                    continue;
                }

                // An element with bounds and the flag set is the last one added; its ancestors add
                // no transforms.
                if (bounds.HasValue && IsFlagSet((String)ShapeUtilities.GetSimpleTypeProperty(current, StringDecoder.DecodeString(1420355967))))
                {
                    this.transforms.Add(transform);
                    return;
                }

                this.transforms.Add(transform);
            }
        }

        /// <summary>
        /// Collects bounds, origin and coordinate size for one element, falling back to its
        /// referenced shapetype for whichever values the element itself lacks.
        /// </summary>
        private ListHelpers.Triple<Nullable<Point>, Nullable<Size>, Nullable<Rect>> GetTransform(DocumentFormat.OpenXml.OpenXmlElement element)
        {
            DocumentFormat.OpenXml.Vml.Shapetype shapetype = null;

            Nullable<Rect> bounds = ReadBounds(element);
            Nullable<Point> origin = ReadOrigin(element);
            Nullable<Size> coordinateSize = ReadCoordinateSize(element);

            // The shapetype's origin and size are used only when the element has neither; they are
            // never merged with a single value the element does set.
            if (!origin.HasValue && !coordinateSize.HasValue)
            {
                shapetype = this.shapetypes.FindReferencedShapetype(element);

                if (shapetype != null)
                {
                    origin = ReadOrigin(shapetype);
                    coordinateSize = ReadCoordinateSize(shapetype);
                }
            }

            // Fills in the missing half. An origin alone gets a coordinate size of 1000x1000, and
            // a size alone gets origin (0,0); for example, size 2000x1000 with no origin maps a
            // point x through x*boundsWidth/2000 + left.
            if (origin.HasValue || coordinateSize.HasValue)
            {
                if (!origin.HasValue)
                {
                    origin = new Nullable<Point>(new Point(0, 0));
                }

                if (!coordinateSize.HasValue)
                {
                    coordinateSize = new Nullable<Size>(new Size(1000, 1000));
                }
            }

            // Bounds fall back to the shapetype independently of origin and size, and a shapetype
            // already found above is reused.
            if (!bounds.HasValue)
            {
                if (shapetype == null)
                {
                    shapetype = this.shapetypes.FindReferencedShapetype(element);
                }

                if (shapetype != null)
                {
                    bounds = ReadBounds(shapetype);
                }
            }

            // Any of the three entries can still be null here; the caller decides whether the
            // triple counts.
            ListHelpers.Triple<Nullable<Point>, Nullable<Size>, Nullable<Rect>> transform = new ListHelpers.Triple<Nullable<Point>, Nullable<Size>, Nullable<Rect>>();
            transform.First = origin;
            transform.Second = coordinateSize;
            transform.Third = bounds;

            return transform;
        }

        #endregion
    }
}
