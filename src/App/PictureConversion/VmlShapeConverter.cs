/*
 * Converts a VML shape that has an image-data child into WPF elements for an inline collection.
 * The constructor looks up the shape's shapetype once, and later steps fall back to it for edge
 * path, formulas, adjustments, coordinate space and stroke flag. GetLayout gathers the shape's
 * attributes into a StyleDeclaration. CreateUIElement parses the edge path into a polyline Path
 * and places images, text boxes and arrowheads on a Canvas. Rotation and flip are then applied to
 * the canvas children and to the path. Parsing failures of three exception types make the shape
 * produce no element.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using App.Documents;
using App.FlowLists;
using App.Shapes;
using DocumentBorders;
using DocumentBorders2;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Vml;
using StringLookup;
using Color = System.Windows.Media.Color;
using Colors = System.Windows.Media.Colors;
using Image = System.Windows.Controls.Image;
using Path = System.Windows.Shapes.Path;
using Shape = DocumentFormat.OpenXml.Vml.Shape;
using Stroke = DocumentFormat.OpenXml.Vml.Stroke;
using TextBox = DocumentFormat.OpenXml.Vml.TextBox;

namespace App.PictureConversion
{
	internal sealed class VmlShapeConverter : InlineConverterBase
	{
		/// <summary>
		/// The VML element being converted; every member reads its attributes from here.
		/// </summary>
		private Shape shape;
		/// <summary>
		/// The shape's template from the loader's registry, or null when none matches; each use
		/// checks for null first.
		/// </summary>
		private Shapetype shapetype;

		public VmlShapeConverter(Shape shape, InlineCollection inlines, DocxDocumentLoader loader) : base(inlines, loader)
		{
			this.shape = shape;
			shapetype = loader.GetShapetypeRegistry().FindShapetype((string)shape.Type);
		}

		/// <summary>
		/// Shapes without an ImageData child are never laid out through this entry point, even if
		/// they carry a path or a text box.
		/// </summary>
		public static void ConvertShape(Shape shape, InlineCollection inlines, DocxDocumentLoader loader)
		{
			VmlShapeConverter converter = new VmlShapeConverter(shape, inlines, loader);
			if (shape == null)
			{
				return;
			}
			if (!HasImageData(shape))
			{
				return;
			}
			converter.LayoutInline();
		}

		/// <summary>
		/// Scans only the direct children and returns on the first ImageData found, so nested image
		/// data is not seen.
		/// </summary>
		public static bool HasImageData(Shape shape)
		{
			foreach (OpenXmlElement element in ((OpenXmlElement)shape).Elements())
			{
				ImageData imageData = element as ImageData;
				if (imageData != null)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Starts from the inline style attribute, then adds fill colour, stroke colour and stroke
		/// weight under lookup keys. Adjustments come from the shape, with the shapetype's list as
		/// the second argument, and coordinate space comes from ApplyCoordinates.
		/// </summary>
		public override StyleDeclaration GetLayout()
		{
			StyleDeclaration style = new StyleDeclaration((string)shape.Style);
			style.GetValues().Add(LookupStrings.GetString(1420355942), (string)shape.FillColor);
			style.GetValues().Add(LookupStrings.GetString(1420355943), (string)shape.StrokeColor);
			style.GetValues().Add(LookupStrings.GetString(1420355940), (string)shape.StrokeWeight);
			style.StoreNumericList((string)shape.Adjustment, shapetype == null ? null : (string)shapetype.Adjustment);
			ApplyCoordinates(style);
			return style;
		}

		/// <summary>
		/// Returns null for a hidden style or when parsing throws. Otherwise it returns the canvas
		/// when any child was created, or the bare path when none was.
		/// </summary>
		protected override UIElement CreateUIElement(StyleDeclaration style)
		{
			Path path = null;
			if (!style.IsVisible())
			{
				return null;
			}
			try
			{
				string edgePath = GetEdgePath();
				if (!string.IsNullOrEmpty(edgePath))
				{
					path = CreatePath(edgePath, style);
					if (path != null)
					{
						Color? strokeColor = style.ReadStrokeColor();
						double strokeWeight = style.ReadStrokeWeight();
						// A stroked outline is never drawn thinner than one unit, so a weight of
						// 0.25 becomes 1.0. An unstroked shape gets weight zero, which skips the
						// stroke below.
						if (IsStroked() && strokeWeight < 1.0)
						{
							strokeWeight = 1.0;
						}
						else if (!IsStroked())
						{
							strokeWeight = 0.0;
						}
						if (!strokeColor.HasValue)
						{
							strokeColor = Colors.Black;
						}
						if (strokeWeight != 0.0)
						{
							path.Stroke = new SolidColorBrush(strokeColor.Value);
							path.StrokeThickness = strokeWeight;
						}
						// An explicit fill colour wins. Without one, a filled style gets white
						// only when the first figure is closed, so an open polyline stays
						// unfilled. The PathGeometry cast holds because BuildPath builds every
						// path on one.
						Color? fillColor = style.ReadFillColor();
						if (fillColor.HasValue)
						{
							path.Fill = new SolidColorBrush(fillColor.Value);
						}
						else if (style.IsFilled())
						{
							PathFigureCollection figures = ((PathGeometry)path.Data).Figures;
							if (figures != null && figures.Count > 0 && figures[0].IsClosed)
							{
								path.Fill = new SolidColorBrush(Colors.White);
							}
						}
					}
				}
				// The canvas is built before RotatePath runs, so arrowheads are derived from the
				// unrotated geometry.
				Canvas canvas = CreateCanvas(path, style);
				if (canvas != null)
				{
					// This mapper is built from the shape's parent element, while CreatePath
					// builds its mapper from the shape itself.
					ShapeCoordinateMapper mapper = new ShapeCoordinateMapper(GetContext().GetShapetypeRegistry(), ((OpenXmlElement)shape).Parent);
					foreach (UIElement child in canvas.Children)
					{
						// Rotation is appended before flip, so each child's transform group
						// applies them in that order.
						AddRotateTransform(child, style, mapper);
						AddFlipTransform(child, style, mapper);
					}
				}
				if (path != null)
				{
					ShapeCoordinateMapper pathMapper = new ShapeCoordinateMapper(GetContext().GetShapetypeRegistry(), ((OpenXmlElement)shape).Parent);
					// Rotation rewrites the path's points in place, while flip is set as the
					// RenderTransform and replaces any transform the path had.
					RotatePath(path, style, pathMapper);
					ApplyFlip(path, style, pathMapper);
					if (canvas != null)
					{
						// The canvas takes the size of the rotated path's bounds. A canvas with no
						// path keeps no explicit size.
						Rect bounds = path.Data.Bounds;
						canvas.Width = bounds.Width;
						canvas.Height = bounds.Height;
						// Inserting at index 0 draws the outline beneath images, text and
						// arrowheads.
						canvas.Children.Insert(0, path);
					}
				}
				return (UIElement)canvas ?? path;
			}
			catch (FormatException)
			{
			}
			catch (NotSupportedException)
			{
			}
			catch (NotImplementedException)
			{
			}
			return null;
		}

		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
		private static Path BuildPath(PathParser parser, ShapeCoordinateMapper mapper)
		{
			parser.ResetPosition();
			PathGeometry geometry = new PathGeometry();
			PathFigure figure = null;
			PolyLineSegment segment = null;
			PathParser.PathOperation? lastOperation = null;
			bool tokenPending = false;
			Point? currentPoint = null;
			PathParser.PathToken token = PathParser.PathToken.Error;
			bool parsing = true;
			while (parsing)
			{
				// When a lone X number was followed by another token, that token was already read
				// and is handled in this pass.
				if (!tokenPending)
				{
					token = parser.ParsePath();
				}
				tokenPending = false;
				switch (token)
				{
					case PathParser.PathToken.Error:
					case PathParser.PathToken.UnknownCommand:
						return null;
					case PathParser.PathToken.EndOfPath:
						parsing = false;
						lastOperation = null;
						break;
					case PathParser.PathToken.Number:
					{
						// Numbers before any move have no figure to go in, so the path is
						// rejected.
						if (figure == null)
						{
							return null;
						}
						// A single number gives a point with Y zero, and the non-number token read
						// after it is kept for the next pass.
						Point point = new Point(parser.Number(), 0.0);
						token = parser.ParsePath();
						if (token == PathParser.PathToken.Number)
						{
							point.Y = parser.Number();
						}
						else
						{
							tokenPending = true;
						}
						// The operation equal to the enum's default value is the one that starts
						// figures, so a pair right after it moves the figure start instead of
						// adding a line point.
						if (lastOperation == default(PathParser.PathOperation))
						{
							figure.StartPoint = mapper.MapPoint(point);
							currentPoint = point;
						}
						else
						{
							// Only the pair immediately after the relative-line command is offset
							// from the current point. Example: from (10,20), "r 5,5" gives
							// (15,25), while a second pair "5,5" is taken as absolute (5,5).
							if (lastOperation == PathParser.PathOperation.RlineTo)
							{
								Point origin = currentPoint ?? new Point(0.0, 0.0);
								point.X += origin.X;
								point.Y += origin.Y;
							}
							currentPoint = point;
							// Pairs that follow a move without an explicit line command still get
							// a segment, created lazily here.
							if (segment == null)
							{
								segment = new PolyLineSegment();
								figure.Segments.Add(segment);
							}
							segment.Points.Add(mapper.MapPoint(point));
						}
						lastOperation = null;
						break;
					}
					case PathParser.PathToken.Command:
					{
						PathParser.PathOperation operation = parser.Operation();
						// Each new figure pushes the previous one into the geometry and restarts
						// at the origin, with no open segment.
						if (operation == default(PathParser.PathOperation))
						{
							if (figure != null)
							{
								geometry.Figures.Add(figure);
							}
							currentPoint = new Point(0.0, 0.0);
							figure = new PathFigure();
							figure.StartPoint = mapper.MapPoint(currentPoint.Value);
							segment = null;
						}
						else if (operation == PathParser.PathOperation.LineTo)
						{
							if (figure == null)
							{
								return null;
							}
							segment = new PolyLineSegment();
							figure.Segments.Add(segment);
						}
						else if (operation == PathParser.PathOperation.Close)
						{
							figure.IsClosed = true;
						}
						else if (operation == PathParser.PathOperation.End)
						{
							parsing = false;
						}
						else if (operation != PathParser.PathOperation.RlineTo && operation != PathParser.PathOperation.NoFill && operation != PathParser.PathOperation.NoStroke)
						{
							return null;
						}
						lastOperation = operation;
						break;
					}
					default:
						lastOperation = null;
						break;
				}
			}
			// After the end command, the only tokens accepted are end-of-path and the token enum's
			// default value, so anything trailing the end rejects the path.
			token = parser.ParsePath();
			if (token != PathParser.PathToken.EndOfPath && token != default(PathParser.PathToken))
			{
				return null;
			}
			// The figure still open when parsing stops is added here, since only a new move pushes
			// figures earlier.
			if (figure != null)
			{
				geometry.Figures.Add(figure);
			}
			Path path = new Path();
			path.Data = geometry;
			return path;
		}

		private static void ApplyFlip(Path path, StyleDeclaration style, ShapeCoordinateMapper mapper)
		{
			ScaleTransform transform = CreateFlipTransform(style, mapper);
			if (transform != null)
			{
				path.RenderTransform = transform;
			}
		}

		/// <summary>
		/// The flip centre is the midpoint of the style's box after mapping both corners. Example:
		/// with an identity mapping, left 0, top 0, width 100 and height 50 give (50,25). Three
		/// recognised flip values give horizontal, vertical or both mirrors, and an unmatched value
		/// returns null.
		/// </summary>
		private static ScaleTransform CreateFlipTransform(StyleDeclaration style, ShapeCoordinateMapper mapper)
		{
			ScaleTransform transform = null;
			string flip = style.Flip;
			if (flip == null)
			{
				return null;
			}
			Point topLeft = new Point(style.ReadLeft(), style.ReadTop());
			Point bottomRight = new Point(topLeft.X + style.ReadWidth(), topLeft.Y + style.ReadHeight());
			topLeft = mapper.MapPoint(topLeft);
			bottomRight = mapper.MapPoint(bottomRight);
			Point center = new Point((topLeft.X + bottomRight.X) / 2.0, (topLeft.Y + bottomRight.Y) / 2.0);
			if (flip == ResourceStrings.GetString(1420355937))
			{
				transform = new ScaleTransform(-1.0, 1.0, center.X, center.Y);
			}
			else if (flip == StringDecoder.DecodeString(1420355936))
			{
				transform = new ScaleTransform(1.0, -1.0, center.X, center.Y);
			}
			else if (flip == ResourceStrings.GetString(1420355966) || flip == StringDecoder.DecodeString(1420355937))
			{
				transform = new ScaleTransform(-1.0, -1.0, center.X, center.Y);
			}
			return transform;
		}

		/// <summary>
		/// Non-path children are placed by Canvas.Left and Top, so the centre is shifted into their
		/// own coordinates. Example: centre (50,25) with an image at (10,5) becomes (40,20).
		/// </summary>
		private static void AddFlipTransform(UIElement element, StyleDeclaration style, ShapeCoordinateMapper mapper)
		{
			ScaleTransform transform = CreateFlipTransform(style, mapper);
			if (transform == null)
			{
				return;
			}
			if (!(element is Path))
			{
				double left = Canvas.GetLeft(element);
				double top = Canvas.GetTop(element);
				transform.CenterX -= left;
				transform.CenterY -= top;
			}
			// A single existing transform is wrapped in a group so it is kept and the new one is
			// appended after it.
			if (element.RenderTransform != null && !(element.RenderTransform is TransformGroup))
			{
				TransformGroup group = new TransformGroup();
				group.Children.Add(element.RenderTransform);
				element.RenderTransform = group;
			}
			(element.RenderTransform as TransformGroup).Children.Add(transform);
		}

		/// <summary>
		/// Angles within 0.1 of zero are ignored. Otherwise every start point and polyline point is
		/// rotated about the box centre, then all points are shifted so the bounds do not go
		/// negative. Example: if the rotated bounds start at x = -10, every X gains 10.
		/// </summary>
		private static void RotatePath(Path path, StyleDeclaration style, ShapeCoordinateMapper mapper)
		{
			double angle = style.ReadRotation();
			if (!(Math.Abs(angle) > 0.1))
			{
				return;
			}
			PathFigureCollection figures = ((PathGeometry)path.Data).Figures;
			foreach (PathFigure figure in figures)
			{
				Point topLeft = new Point(style.ReadLeft(), style.ReadTop());
				Point bottomRight = new Point(topLeft.X + style.ReadWidth(), topLeft.Y + style.ReadHeight());
				topLeft = mapper.MapPoint(topLeft);
				bottomRight = mapper.MapPoint(bottomRight);
				Point center = new Point((topLeft.X + bottomRight.X) / 2.0, (topLeft.Y + bottomRight.Y) / 2.0);
				RotateTransform rotation = new RotateTransform(angle, center.X, center.Y);
				Point rotated;
				if (rotation.TryTransform(figure.StartPoint, out rotated))
				{
					figure.StartPoint = rotated;
				}
				foreach (PathSegment segment in figure.Segments)
				{
					PolyLineSegment polyLine = segment as PolyLineSegment;
					if (polyLine == null)
					{
						continue;
					}
					for (int i = 0; i < polyLine.Points.Count; i++)
					{
						if (rotation.TryTransform(polyLine.Points[i], out rotated))
						{
							polyLine.Points[i] = rotated;
						}
					}
				}
			}
			Rect bounds = path.Data.Bounds;
			// Only negative bounds are shifted; positive offsets stay as they are.
			Point offset = new Point(bounds.X < 0.0 ? -bounds.X : 0.0, bounds.Y < 0.0 ? -bounds.Y : 0.0);
			foreach (PathFigure figure in figures)
			{
				figure.StartPoint = new Point(figure.StartPoint.X + offset.X, figure.StartPoint.Y + offset.Y);
				foreach (PathSegment segment in figure.Segments)
				{
					PolyLineSegment polyLine = segment as PolyLineSegment;
					if (polyLine == null)
					{
						continue;
					}
					for (int j = 0; j < polyLine.Points.Count; j++)
					{
						polyLine.Points[j] = new Point(polyLine.Points[j].X + offset.X, polyLine.Points[j].Y + offset.Y);
					}
				}
			}
		}

		/// <summary>
		/// Uses the same threshold and centre as RotatePath, but as a render transform instead of
		/// rewritten points. Non-path children get the same centre shift as in AddFlipTransform.
		/// </summary>
		private static void AddRotateTransform(UIElement element, StyleDeclaration style, ShapeCoordinateMapper mapper)
		{
			double angle = style.ReadRotation();
			if (!(Math.Abs(angle) > 0.1))
			{
				return;
			}
			Point topLeft = new Point(style.ReadLeft(), style.ReadTop());
			Point bottomRight = new Point(topLeft.X + style.ReadWidth(), topLeft.Y + style.ReadHeight());
			topLeft = mapper.MapPoint(topLeft);
			bottomRight = mapper.MapPoint(bottomRight);
			Point center = new Point((topLeft.X + bottomRight.X) / 2.0, (topLeft.Y + bottomRight.Y) / 2.0);
			RotateTransform rotation = new RotateTransform(angle, center.X, center.Y);
			if (!(element is Path))
			{
				double left = Canvas.GetLeft(element);
				double top = Canvas.GetTop(element);
				rotation.CenterX -= left;
				rotation.CenterY -= top;
			}
			if (element.RenderTransform != null && !(element.RenderTransform is TransformGroup))
			{
				TransformGroup group = new TransformGroup();
				group.Children.Add(element.RenderTransform);
				element.RenderTransform = group;
			}
			(element.RenderTransform as TransformGroup).Children.Add(rotation);
		}

		/// <summary>
		/// Walks the direct children in document order and creates the canvas only when something
		/// is added, so it returns null when nothing renders. A stroke child yields arrowheads only
		/// when a path exists.
		/// </summary>
		private Canvas CreateCanvas(Path path, StyleDeclaration style)
		{
			Canvas canvas = null;
			foreach (OpenXmlElement element in ((OpenXmlElement)shape).Elements())
			{
				ImageData imageData = element as ImageData;
				if (imageData != null)
				{
					Image image = PictureConverter.CreateImage(imageData, style, GetContext());
					if (canvas == null)
					{
						canvas = new Canvas();
					}
					canvas.Children.Add(image);
					continue;
				}
				TextBox textBox = element as TextBox;
				if (textBox != null)
				{
					// A text box that builds no RichTextBox adds nothing and does not create the
					// canvas.
					TextBoxBuilder builder = new TextBoxBuilder(GetContext(), textBox, style);
					RichTextBox richTextBox = builder.BuildRichTextBox();
					if (richTextBox != null)
					{
						if (canvas == null)
						{
							canvas = new Canvas();
						}
						canvas.Children.Add(richTextBox);
					}
					continue;
				}
				Stroke stroke = element as Stroke;
				if (stroke != null && path != null)
				{
					ArrowheadRenderer renderer = new ArrowheadRenderer(stroke, path);
					UIElement startArrow = renderer.CreateStartArrow();
					UIElement endArrow = renderer.CreateEndArrow();
					if (canvas == null)
					{
						canvas = new Canvas();
					}
					if (startArrow != null)
					{
						canvas.Children.Add(startArrow);
					}
					if (endArrow != null)
					{
						canvas.Children.Add(endArrow);
					}
				}
			}
			return canvas;
		}

		/// <summary>
		/// The shape's own origin and size are taken as a pair. If either is present, the
		/// shapetype's values are ignored, and the missing one gets a fixed default. Only when the
		/// shape has neither does the shapetype supply them, with the same defaults.
		/// </summary>
		private void ApplyCoordinates(StyleDeclaration style)
		{
			if (shape.CoordinateOrigin != null || shape.CoordinateSize != null)
			{
				if (shape.CoordinateOrigin != null)
				{
					style.GetValues().Add(StringDecoder.DecodeString(1420355939), (string)shape.CoordinateOrigin);
				}
				else
				{
					style.GetValues().Add(ResourceStrings.GetString(1420355938), LookupStrings.GetString(1420355947));
				}
				if (shape.CoordinateSize != null)
				{
					style.GetValues().Add(StringDecoder.DecodeString(1420355938), (string)shape.CoordinateSize);
				}
				else
				{
					style.GetValues().Add(StringTable.GetMessage(1420355949), ResourceStrings.GetString(1420355967));
				}
				return;
			}
			if (shapetype == null)
			{
				return;
			}
			if (shapetype.CoordinateOrigin == null && shapetype.CoordinateSize == null)
			{
				return;
			}
			if (shapetype.CoordinateOrigin != null)
			{
				style.GetValues().Add(StringDecoder.DecodeString(1420355939), (string)shapetype.CoordinateOrigin);
			}
			else
			{
				style.GetValues().Add(ResourceStrings.GetString(1420355938), LookupStrings.GetString(1420355947));
			}
			if (shapetype.CoordinateSize != null)
			{
				style.GetValues().Add(StringDecoder.DecodeString(1420355938), (string)shapetype.CoordinateSize);
			}
			else
			{
				style.GetValues().Add(StringTable.GetMessage(1420355949), ResourceStrings.GetString(1420355967));
			}
		}

		/// <summary>
		/// A non-empty path on the shape wins. Otherwise the shapetype's path is returned, which
		/// may be null or empty, and CreateUIElement then builds no outline.
		/// </summary>
		private string GetEdgePath()
		{
			if (!string.IsNullOrEmpty((string)shape.EdgePath))
			{
				return (string)shape.EdgePath;
			}
			if (shapetype != null)
			{
				return (string)shapetype.EdgePath;
			}
			return null;
		}

		/// <summary>
		/// Formulas come from the shape first. Only when the shapetype supplies them is the named
		/// value set to 1.0. The mapper is built from the shape itself.
		/// </summary>
		private Path CreatePath(string edgePath, StyleDeclaration style)
		{
			FormulaEvaluator formulas = ShapeUtilities.CreateFormulas(shape, style);
			if (formulas == null && shapetype != null)
			{
				formulas = ShapeUtilities.CreateFormulas(shapetype, style);
				if (formulas != null)
				{
					formulas.SetNamedValue(LookupStrings.GetString(1420355941), 1.0);
				}
			}
			PathParser parser = new PathParser(edgePath, formulas);
			ShapeCoordinateMapper mapper = new ShapeCoordinateMapper(GetContext().GetShapetypeRegistry(), shape);
			return BuildPath(parser, mapper);
		}

		/// <summary>
		/// The shape's attribute wins, then the shapetype's. With neither, the shape counts as
		/// stroked.
		/// </summary>
		private bool IsStroked()
		{
			if (shape.Stroked != null)
			{
				return (bool)shape.Stroked;
			}
			if (shapetype != null && shapetype.Stroked != null)
			{
				return (bool)shapetype.Stroked;
			}
			return true;
		}
	}
}
