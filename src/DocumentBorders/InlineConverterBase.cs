/*
 * Base for converters that turn a shape's style declaration into a WPF element and place it in an
 * inline collection. Subclasses supply the layout and build the element. LayoutInline calls
 * CreateElement, which yields null when there is no layout, and then either adds the element
 * inline or wraps it in a positioned Figure, depending on the position kind. After placement, the
 * context's shape-type registry Zoom is raised to at least the layout width.
 */
namespace DocumentBorders
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Documents;
    using App.PictureConversion;
    using App.Shapes;

    #region Class InlineConverterBase
    internal abstract class InlineConverterBase
    {
        private InlineCollection myInlineCollection;
        private DocxDocumentLoader myContext;

        public InlineConverterBase(InlineCollection inlineCollection, DocxDocumentLoader context)
        {
            this.SetContext(context);
            this.SetInlines(inlineCollection);
        }

        public abstract StyleDeclaration GetLayout();

        protected abstract UIElement CreateUIElement(StyleDeclaration layout);

        public InlineCollection GetInlines()
        {
            return this.myInlineCollection;
        }

        private void SetInlines(InlineCollection value)
        {
            this.myInlineCollection = value;
        }

        public DocxDocumentLoader GetContext()
        {
            return this.myContext;
        }

        private void SetContext(DocxDocumentLoader value)
        {
            this.myContext = value;
        }

        public void LayoutInline()
        {
            UIElement element = CreateElement();
            if (element == null)
            {
                return;
            }

            StyleDeclaration layout = GetLayout();
            InlineUIContainer container = new InlineUIContainer(element);
            Canvas canvas = element as Canvas;
            // Static and relative positions flow inline; every other position kind becomes a
            // Figure positioned from the layout.
            StyleDeclaration.PositionKind position = layout.ReadPositionKind();

            if (position == StyleDeclaration.PositionKind.Static || position == StyleDeclaration.PositionKind.Relative)
            {
                if (canvas != null)
                {
                    // Only a canvas with no usable size (0, or NaN as for an unset Width) takes
                    // the layout's size; an explicit size is kept.
                    if (canvas.Width == 0.0 || double.IsNaN(canvas.Width))
                    {
                        canvas.Width = layout.ReadWidth();
                    }

                    if (canvas.Height == 0.0 || double.IsNaN(canvas.Height))
                    {
                        canvas.Height = layout.ReadHeight();
                    }
                }

                GetInlines().Add(container);
            }
            else
            {
                Paragraph paragraph = new Paragraph(container);
                Figure figure = new Figure(paragraph);
                ShapeUtilities.ApplyFigurePosition(figure, layout);
                // Padding grows with stroke weight. For example, stroke weight 1 gives padding 3
                // on every side, and an unsized canvas gets 30 added to both the layout width and
                // height.
                double padding = 2.0 + layout.ReadStrokeWeight();

                if (canvas != null)
                {
                    if (canvas.Width == 0.0 || double.IsNaN(canvas.Width))
                    {
                        canvas.Width = layout.ReadWidth() + 10.0 * padding;
                    }

                    if (canvas.Height == 0.0 || double.IsNaN(canvas.Height))
                    {
                        canvas.Height = layout.ReadHeight() + 10.0 * padding;
                    }
                }

                figure.Padding = new Thickness(padding, padding, padding, padding);
                GetInlines().Add(figure);
            }

            // Zoom never decreases here, so across calls it tracks the widest layout placed.
            GetContext().GetShapetypeRegistry().Zoom = Math.Max(GetContext().GetShapetypeRegistry().Zoom, layout.ReadWidth());
        }

        public UIElement CreateElement()
        {
            StyleDeclaration layout = GetLayout();
            // A null layout makes LayoutInline add nothing.
            if (layout == null)
            {
                return null;
            }

            return CreateUIElement(layout);
        }
    }
    #endregion
}
