/*
 * Turns a VML group into a WPF Canvas whose children are the elements built by per-shape
 * converters. The static Convert wraps the group, the inline collection and the loader in a
 * converter and calls LayoutInline on it. GetLayout builds a style declaration from the group's
 * style and adds the group's coordinate size and origin to it. CreateUIElement first registers the
 * group's shapetypes in the context's registry. It then converts each rectangle, round-rectangle,
 * oval and shape child, and places the first three on the canvas by mapping their style offsets
 * through ShapeCoordinateMapper.
 */
using System;
using System.Windows.Documents;
using App.Documents;
using App.Shapes;
using DocumentBorders;
using DocumentFormat.OpenXml;
using DocumentBorders2;
using StringLookup;

namespace App.PictureConversion
{
    /// <summary>
    /// Converts a VML group into a canvas holding its shapes.
    /// </summary>
    internal sealed class GroupConverter : InlineConverterBase
    {
        #region Private Fields

        /// <summary>
        /// The group handed to the constructor; GetLayout and CreateUIElement read it, and nothing
        /// changes it after construction.
        /// </summary>
        private DocumentFormat.OpenXml.Vml.Group group;

        #endregion

        #region Private Properties

        private DocumentFormat.OpenXml.Vml.Group VmlGroup
        {
            get
            {
                return this.group;
            }

            set
            {
                this.group = value;
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the GroupConverter class.
        /// </summary>
        /// <param name="group">The VML group to convert.</param>
        /// <param name="inlines">Inline elements.</param>
        /// <param name="loader">The document loader.</param>
        public GroupConverter(DocumentFormat.OpenXml.Vml.Group group, InlineCollection inlines, DocxDocumentLoader loader)
            : base(inlines, loader)
        {
            this.VmlGroup = group;
        }

        #endregion

        #region Public static

        /// <summary>
        /// Static entry point: the converter instance lives only for this one LayoutInline call.
        /// </summary>
        public static void Convert(DocumentFormat.OpenXml.Vml.Group group, InlineCollection inlines, DocxDocumentLoader loader)
        {
            GroupConverter converter = new GroupConverter(group, inlines, loader);

            converter.LayoutInline();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the layout style of the group, including its coordinate size and origin.
        /// </summary>
        public override StyleDeclaration GetLayout()
        {
            // Starts from the group's own style text, then adds the raw CoordinateSize and
            // CoordinateOrigin attribute strings under two looked-up keys, so the layout carries
            // the group's internal coordinate space along with its placement.
            StyleDeclaration layout = new StyleDeclaration((String)VmlGroup.Style);

            layout.GetValues().Add(StringDecoder.DecodeString(1420355938), (String)VmlGroup.CoordinateSize);
            layout.GetValues().Add(StringDecoder.DecodeString(1420355939), (String)VmlGroup.CoordinateOrigin);

            return layout;
        }

        protected override System.Windows.UIElement CreateUIElement(StyleDeclaration layout)
        {
            System.Windows.Controls.Canvas canvas = new System.Windows.Controls.Canvas();
            // Registration has to come before any child is converted, because
            // ShapeCoordinateMapper looks in this same registry for a referenced shapetype when an
            // element has no origin or coordinate size of its own.
            ShapetypeRegistry.RegisterShapetypes(this.VmlGroup, GetContext().GetShapetypeRegistry());

            // Only direct children are visited. Each is tested in turn as Rectangle,
            // RoundRectangle, Oval and Shape, and children of any other type add nothing to the
            // canvas.
            foreach (OpenXmlElement child in this.VmlGroup.Elements())
            {
                DocumentFormat.OpenXml.Vml.Rectangle rectangle = child as DocumentFormat.OpenXml.Vml.Rectangle;

                if (rectangle != null)
                {
                    VmlRectangleConverter rectangleConverter = new VmlRectangleConverter(rectangle, this.GetInlines(), this.GetContext());

                    System.Windows.UIElement rectangleElement = rectangleConverter.CreateElement();

                    // A null result from the child converter leaves the child out entirely, so no
                    // mapper is built for it.
                    if (rectangleElement != null)
                    {
                        canvas.Children.Add(rectangleElement);

                        // The mapper starts at the rectangle and walks up through the group, so
                        // the left/top read from the rectangle's style are turned into canvas
                        // coordinates. For example, left 500 and top 250, inside a group with
                        // origin 0,0, coordinate size 1000x1000 and bounds at 10,20 sized 200x100,
                        // land at (110, 45).
                        ShapeCoordinateMapper rectangleMapper = new ShapeCoordinateMapper(GetContext().GetShapetypeRegistry(), rectangle);
                        StyleDeclaration rectangleStyle = new StyleDeclaration((String)rectangle.Style);
                        System.Windows.Point pt = rectangleMapper.MapPoint(new System.Windows.Point(rectangleStyle.ReadLeft(), rectangleStyle.ReadTop()));

                        System.Windows.Controls.Canvas.SetLeft(rectangleElement, pt.X);
                        System.Windows.Controls.Canvas.SetTop(rectangleElement, pt.Y);
                    }
                }
                else
                {
                    DocumentFormat.OpenXml.Vml.RoundRectangle roundRectangle = child as DocumentFormat.OpenXml.Vml.RoundRectangle;

                    if (roundRectangle != null)
                    {
                        // Same pattern as the rectangle branch: build the element, add it, then
                        // set Canvas.Left/Top from the mapped style offsets.
                        RoundRectangleRenderer roundRectangleRenderer = new RoundRectangleRenderer(roundRectangle, null, this.GetInlines(), this.GetContext());
                        System.Windows.UIElement roundRectangleElement = roundRectangleRenderer.CreateElement();

                        if (roundRectangleElement != null)
                        {
                            canvas.Children.Add(roundRectangleElement);

                            ShapeCoordinateMapper roundRectangleMapper = new ShapeCoordinateMapper(GetContext().GetShapetypeRegistry(), roundRectangle);
                            StyleDeclaration roundRectangleStyle = new StyleDeclaration((String)roundRectangle.Style);
                            System.Windows.Point pt = roundRectangleMapper.MapPoint(new System.Windows.Point(roundRectangleStyle.ReadLeft(), roundRectangleStyle.ReadTop()));

                            System.Windows.Controls.Canvas.SetLeft(roundRectangleElement, pt.X);
                            System.Windows.Controls.Canvas.SetTop(roundRectangleElement, pt.Y);
                        }
                    }
                    else
                    {
                        DocumentFormat.OpenXml.Vml.Oval oval = child as DocumentFormat.OpenXml.Vml.Oval;

                        if (oval != null)
                        {
                            // Ovals are converted and positioned exactly as rectangles and round
                            // rectangles are.
                            OvalShapeConverter ovalConverter = new OvalShapeConverter(oval, this.GetInlines(), this.GetContext());
                            System.Windows.UIElement ovalElement = ovalConverter.CreateElement();

                            if (ovalElement != null)
                            {
                                canvas.Children.Add(ovalElement);

                                ShapeCoordinateMapper ovalMapper = new ShapeCoordinateMapper(GetContext().GetShapetypeRegistry(), oval);
                                StyleDeclaration ovalStyle = new StyleDeclaration((String)oval.Style);
                                System.Windows.Point pt = ovalMapper.MapPoint(new System.Windows.Point(ovalStyle.ReadLeft(), ovalStyle.ReadTop()));

                                System.Windows.Controls.Canvas.SetLeft(ovalElement, pt.X);
                                System.Windows.Controls.Canvas.SetTop(ovalElement, pt.Y);
                            }
                        }

                        // This check runs after the oval check whatever that check found.
                        DocumentFormat.OpenXml.Vml.Shape shape = child as DocumentFormat.OpenXml.Vml.Shape;

                        if (shape != null)
                        {
                            VmlShapeConverter shapeConverter = new VmlShapeConverter(shape, this.GetInlines(), this.GetContext());
                            System.Windows.UIElement shapeElement = shapeConverter.CreateElement();

                            if (shapeElement != null)
                            {
                                // Canvas.Left and Canvas.Top are not set here, so the canvas lays
                                // the element out at its origin unless the element already carries
                                // those values.
                                canvas.Children.Add(shapeElement);
                            }
                        }
                    }
                }
            }
            // The canvas is empty when no child produced an element.
            return canvas;
        }

        #endregion
    }
}
