/*
 * Builds WPF arrowhead shapes for the ends of a converted line path, following the start and end
 * arrow kinds of a VML stroke. The line's geometry must be a PathGeometry with a single figure
 * holding one PolyLineSegment. The first or last pair of points gives a segment whose second point
 * is the arrow tip. CreateArrow picks a shape by kind: nothing, a filled ellipse centred on the
 * tip, or a triangle from GetTrianglePoints drawn as an open or closed path. Size, stroke and
 * brush all come from the line path, so the head scales with the line's thickness.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Controls;
using App.FlowLists;
using App.Shapes;
using StringLookup;


namespace App.PictureConversion
{
   internal sealed class ArrowheadRenderer
   {
      DocumentFormat.OpenXml.Vml.Stroke stroke;
      Path linePath;
      double arrowSize = 14;

      public ArrowheadRenderer (DocumentFormat.OpenXml.Vml.Stroke stroke, Path linePath)
      {
         this.stroke = stroke;
         this.linePath = linePath;
         // Arrow size grows with the line width: a thickness of 2 gives 3·2+2 = 8, and a thickness
         // of 0 still gives 2.
         arrowSize = linePath.StrokeThickness * 3 + 2;
      }

      public UIElement CreateStartArrow ()
      {
         // Null when the path has no usable first segment, so callers must accept a missing arrow.
         ListHelpers.Pair<Point, Point> segment = GetStartSegment ();
         if (segment == null) return null;

         // The pair runs from the first polyline point to the figure's start point, so the tip
         // lands on the line's start.
         return CreateArrow (segment, (string)stroke.StartArrow);
      }

      public UIElement CreateEndArrow ()
      {
         ListHelpers.Pair<Point, Point> segment = GetEndSegment ();
         if (segment == null) return null;

         return CreateArrow (segment, (string)stroke.EndArrow);
      }

      /// <summary>
      /// Builds a three-point polyline, and any other count returns null. When closed, WPF joins
      /// the last point back to the first, forming the triangle outline.
      /// </summary>
      static Path CreatePath (Point[] points, bool closed)
      {
         if (points.Length != 3)
            return null;

         PolyLineSegment polyLine = new PolyLineSegment ();
         PathFigure figure = new PathFigure ();
         PathGeometry geometry = new PathGeometry ();

         figure.StartPoint = points[0];
         polyLine.Points.Add (points[1]);
         polyLine.Points.Add (points[2]);

         figure.Segments.Add (polyLine);
         geometry.Figures.Add (figure);
         figure.IsClosed = closed;

         Path path = new Path () { Data = geometry };
         return path;
      }

      UIElement CreateArrow (ListHelpers.Pair<Point, Point> segment, string kind)
      {
         // A null or empty kind means no arrowhead.
         if (string.IsNullOrEmpty (kind))
            return null;

         // One kind value explicitly asks for no arrow; every comparison here ignores case.
         if (string.Compare (kind, StringDecoder.DecodeString (1420355943), StringComparison.OrdinalIgnoreCase) == 0)
            return null;

         // Two kinds are drawn as a filled circle of diameter arrowSize centred on the tip, so it
         // is placed by its top-left corner, half a size up and left of the tip.
         if (string.Compare (kind, StringDecoder.DecodeString (1420355940), StringComparison.OrdinalIgnoreCase) == 0
            || string.Compare (kind, ResourceStrings.GetString (1420355939), StringComparison.OrdinalIgnoreCase) == 0)
         {
            Ellipse ellipse = new Ellipse ();
            ellipse.Stroke = linePath.Stroke;
            ellipse.StrokeThickness = linePath.StrokeThickness;
            ellipse.Fill = linePath.Stroke;
            ellipse.Width = arrowSize;
            ellipse.Height = arrowSize;

            Canvas.SetLeft (ellipse, segment.Second.X - arrowSize / 2);
            Canvas.SetTop (ellipse, segment.Second.Y - arrowSize / 2);
            return ellipse;
         }

         // Exactly one kind gives an open head (two strokes meeting at the tip, no fill); every
         // other remaining kind gives a closed, filled triangle.
         bool closed = string.Compare (kind, StringDecoder.DecodeString (1420355941), StringComparison.OrdinalIgnoreCase) != 0;

         Point[] points = GetTrianglePoints (segment);
         Path arrow = CreatePath (points, closed);

         if (arrow == null)
            return null;

         arrow.StrokeThickness = linePath.StrokeThickness;
         arrow.Stroke = linePath.Stroke;
         // Round caps soften the stroke ends of the open head at the tip and the wings.
         arrow.StrokeStartLineCap = arrow.StrokeEndLineCap = PenLineCap.Round;

         if (closed)
            arrow.Fill = linePath.Stroke;

         return arrow;
      }

      /// <summary>
      /// Places an equilateral triangle of side arrowSize whose apex is the segment's end point:
      /// the base centre lies cos(30°)·arrowSize back along the line and the corners lie
      /// arrowSize/2 either side of it along the normal. With arrowSize 8 and a horizontal line
      /// ending at (100, 50), the base centre is about (93.07, 50) and the corners are (93.07, 54)
      /// and (93.07, 46).
      /// </summary>
      Point[] GetTrianglePoints (ListHelpers.Pair<Point, Point> segment)
      {
         // we have start point O and end point A

         segment = AdjustSegment (segment);

         double[] start = VectorMath.ToVector (segment.First);
         double[] end = VectorMath.ToVector (segment.Second);

         // U = OA = A - O - vector that represents the line
         double[] direction = VectorMath.Subtract (end, start);

         // we need normalze U in order to compute unit vector N and abscissa point B on the line that represents center of bases of triangle
         double length = VectorMath.Length (direction);

         // Dividing by length turns the direction into a unit vector before scaling; a zero-length
         // segment has already been moved apart by AdjustSegment.
         double[] baseCenter = VectorMath.Subtract (end, VectorMath.Scale (direction, Math.Cos (Math.PI / 6) * arrowSize / length));

         // compute normal vector (unit)
         double[] normal = VectorMath.GetUnitNormal (direction);

         // compute vector that represents normal but whit opsite directiion
         double[] oppositeNormal = VectorMath.Scale (normal, -1.0);

         double[] leftPoint = VectorMath.Add (baseCenter, VectorMath.Scale (normal, arrowSize / 2));
         double[] rightPoint = VectorMath.Add (baseCenter, VectorMath.Scale (oppositeNormal, arrowSize / 2));

         return new Point[]
            {
               VectorMath.ToPoint (leftPoint), // return left point

               segment.Second, // return middle point (arrow top)

               VectorMath.ToPoint (rightPoint) // return right point
            };
      }

      /// <summary>
      /// Requires the path data to be a PathGeometry, since the cast throws otherwise. Several
      /// figures or segments, a non-polyline segment, or no points all yield null.
      /// </summary>
      ListHelpers.Pair<Point, Point> GetStartSegment ()
      {
         PathFigureCollection figures = ((PathGeometry)linePath.Data).Figures;
         if (figures == null || figures.Count != 1)
            return null;

         PathFigure figure = figures[0];
         if (figure.Segments == null || figure.Segments.Count != 1)
            return null;

         PolyLineSegment polyLine = figure.Segments[0] as PolyLineSegment;
         if (polyLine == null)
            return null;

         if (polyLine.Points == null || polyLine.Points.Count <= 0)
            return null;

         return new ListHelpers.Pair<Point, Point> (polyLine.Points[0], figure.StartPoint);
      }

      /// <summary>
      /// Uses the last two polyline points, or the figure start and the only point when the
      /// polyline has one, so the tip is the path's final point.
      /// </summary>
      ListHelpers.Pair<Point, Point> GetEndSegment ()
      {
         PathFigureCollection figures = ((PathGeometry)linePath.Data).Figures;
         if (figures == null || figures.Count != 1)
            return null;

         PathFigure figure = figures[0];
         if (figure.Segments == null || figure.Segments.Count != 1)
            return null;

         PolyLineSegment polyLine = figure.Segments[0] as PolyLineSegment;
         if (polyLine == null)
            return null;

         if (polyLine.Points == null || polyLine.Points.Count <= 0)
            return null;

         int count = polyLine.Points.Count;
         if (count == 1)
            return new ListHelpers.Pair<Point, Point> (figure.StartPoint, polyLine.Points[0]);

         return new ListHelpers.Pair<Point, Point> (polyLine.Points[count - 2], polyLine.Points[count - 1]);
      }

      /// <summary>
      /// Only the segment's direction matters to the triangle, because the tip stays at Second, so
      /// short segments get a new start. Below arrowSize/2, a zero length included, the start is
      /// set up-left of the tip by 4·arrowSize on each axis, discarding the original direction.
      /// </summary>
      ListHelpers.Pair<Point, Point> AdjustSegment (ListHelpers.Pair<Point, Point> segment)
      {
         // O
         double[] start = VectorMath.ToVector (segment.First);

         // A
         double[] end = VectorMath.ToVector (segment.Second);

         // U = OA
         double[] direction = VectorMath.Subtract (end, start);

         // || U || = || A - O ||
         double length = VectorMath.Length (direction);
         if (length < arrowSize / 2)
         {
            double[] offset = new double[] { 4 * arrowSize, 4 * arrowSize };
            segment.First = VectorMath.ToPoint (VectorMath.Subtract (end, offset));
         }
         else if (length < 2 * arrowSize)
         {
            // Between arrowSize/2 and 2·arrowSize, the start is pushed back by the direction
            // vector scaled by 4·arrowSize, keeping the direction. With arrowSize 8 and length 10,
            // the new length is 10 + 320 = 330. Lengths of 2·arrowSize or more are left as they
            // are.
            double[] movedStart = VectorMath.Subtract (start, VectorMath.Scale (direction, 4 * arrowSize));
            segment.First = VectorMath.ToPoint (movedStart);
         }

         return segment;
      }

      /// <summary>
      /// Two-component vector helpers working on double arrays of x and y.
      /// </summary>
      static class VectorMath
      {
         /// <summary>
         /// For a general (x, y) it takes (1, -x/y), whose dot product with (x, y) is zero, then
         /// normalises it: (3, 4) gives (1, -0.75), length 1.25, so (0.8, -0.6). Axis-aligned
         /// inputs get the other axis directly, and a near-zero vector gives (0, 0).
         /// </summary>
         public static double[] GetUnitNormal (double[] vector)
         {
            if (NearlyEqual (vector[0], 0) && NearlyEqual (vector[1], 0))
               return new double[] { 0, 0 };

            if (NearlyEqual (vector[0], 0))
               return new double[] { 1, 0 };

            if (NearlyEqual (vector[1], 0))
               return new double[] { 0, 1 };

            double x = 1;
            double y = -(vector[0] / vector[1]);

            double length = Math.Sqrt (x * x + y * y);

            return new double[] { x / length, y / length };
         }

         public static bool NearlyEqual (double first, double second)
         {
            // Uses an absolute tolerance of 1e-6, independent of the magnitude of the values.
            return Math.Abs (first - second) <= 1E-6;
         }

         public static double Length (double[] vector)
         {
            return Math.Sqrt (vector[0] * vector[0] + vector[1] * vector[1]);
         }

         public static double[] Add (double[] first, double[] second)
         {
            return new double[] { first[0] + second[0], first[1] + second[1] };
         }

         public static double[] Subtract (double[] first, double[] second)
         {
            return new double[] { first[0] - second[0], first[1] - second[1] };
         }

         public static double[] Scale (double[] vector, double factor)
         {
            return new double[] { factor * vector[0], factor * vector[1] };
         }

         public static double[] ToVector (Point point)
         {
            return new double[]{ point.X, point.Y };
         }

         public static Point ToPoint (double[] vector)
         {
            return new Point (vector[0], vector[1]);
         }
      }
   }
}
