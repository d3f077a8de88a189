/*
 * A Border that clips its child to the border's rounded inner corner. When a child is set, the
 * child's own local Clip value is saved and later restored if that child is replaced. On every
 * render, the child's Clip is set to a rounded rectangle sized to the child.
 */
namespace ImageGear.Formats.Office.Wordprocessing.Vml
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    #region Class ClippingBorder

    internal sealed class ClippingBorder : Border
    {
        Object clipObject;
        RectangleGeometry clipGeometry = new RectangleGeometry();

        public ClippingBorder()
        {
        }

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                if (Child != value)
                {
                    if (Child != null)
                    {
                        // The outgoing child gets back the clip it had before it was attached.
                        Child.SetValue(UIElement.ClipProperty, clipObject);
                    }

                    if (value == null)
                    {
                        clipObject = null;
                    }
                    else
                    {
                        clipObject = value.ReadLocalValue(UIElement.ClipProperty);
                    }
                    base.Child = value;
                }
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            ApplyClip();
            base.OnRender(dc);
        }

        private void ApplyClip()
        {
            if (Child != null)
            {
                // Only the top-left corner radius is used, reduced by half the left border
                // thickness so the clip follows the inner edge. For example, radius 10 with
                // thickness 4 gives 8, and the result never drops below 0.
                clipGeometry.RadiusY = clipGeometry.RadiusX = Math.Max(0.0, CornerRadius.TopLeft - this.BorderThickness.Left * 0.5);
                clipGeometry.Rect = new Rect(this.Child.RenderSize);
                Child.Clip = clipGeometry;
            }
        }
    }
    #endregion
}
