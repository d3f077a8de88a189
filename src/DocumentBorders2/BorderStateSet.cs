/*
 * Tracks the border of the four outer sides of a table and its two inside lines, and turns those
 * borders into thickness, padding and brush setters on a ResolvedStyle. Each outer side also
 * remembers the value it held before its last assignment. The static ApplyTableBorders parses an
 * OOXML TableBorders element side by side through BorderSpec.Parse and maps the start and end
 * borders onto left or right by flow direction. It then writes setters into the style and stores
 * the filled set as the style's TableBorders. ApplyBorderSetters works from an already filled set
 * and merges its outer thickness into any thickness setter the style already holds, while Copy and
 * Clone give a separate set with the same current and previous values.
 */
using DocumentFormat.OpenXml.Wordprocessing;

using System.Windows;
using System.Windows.Media;
using System.Windows.Documents;

using App.FlowLists;
using App.PictureConversion;
using App.Shapes;

using Table = System.Windows.Documents.Table;

namespace DocumentBorders2
{
	/// <summary>
	/// Holds the border of each side of a table.
	/// Setting a side keeps the value it had before, which can be read back as the previous value.
	/// </summary>
    internal sealed class BorderStateSet : System.ICloneable
	{
        /// <summary>
        /// Each outer side has a current field and a previous field; the property setters below
        /// move the current value into the previous one before storing the new one, so only one
        /// step of history is kept.
        /// </summary>
        private BorderSpec left;
        private BorderSpec previousLeft;
        private BorderSpec top;
        private BorderSpec previousTop;
        private BorderSpec right;
        private BorderSpec previousRight;
        private BorderSpec bottom;
        private BorderSpec previousBottom;
        /// <summary>
        /// The two inside borders keep no previous value and, unlike the outer sides, never feed
        /// thickness, padding or brush in the methods below; they are only stored.
        /// </summary>
        private BorderSpec insideHorizontal;
        private BorderSpec insideVertical;
        /// <summary>
        /// All fields start at their default, so every side and its previous value read as default
        /// until set.
        /// </summary>
        public BorderStateSet()
		{
        }
        public BorderSpec Left
		{
            get { return this.left; }
            // Example: setting Left to A and then to B leaves Left as B and PreviousLeft as A, and
            // the value held before A is gone; assigning the same value twice makes previous equal
            // current.
            set
            {
                this.previousLeft = this.left;
                this.left = value;
            }
        }
        /// <summary>
        /// Read-only: the previous value changes only as a side effect of assigning Left or through
        /// Copy, and the same holds for the other Previous properties.
        /// </summary>
        public BorderSpec PreviousLeft
		{
            get { return this.previousLeft; }
        }



        public BorderSpec Top
		{
            get { return this.top; }
            set
            {
                this.previousTop = this.top;
                this.top = value;
            }
        }
        public BorderSpec PreviousTop
		{
            get { return this.previousTop; }
        }



        public BorderSpec Right
		{
            get { return this.right; }
            set
            {
                this.previousRight = this.right;
                this.right = value;
            }
        }
        public BorderSpec PreviousRight
		{
            get { return this.previousRight; }
        }



        public BorderSpec Bottom
		{
            get { return this.bottom; }
            set
            {
                this.previousBottom = this.bottom;
                this.bottom = value;
            }
        }
        public BorderSpec PreviousBottom
		{
            get { return this.previousBottom; }
        }

        /// <summary>
        /// The setter is private, so only code in this class, such as ApplyTableBorders, can fill
        /// the inside borders.
        /// </summary>
        public BorderSpec InsideHorizontal
		{
            get { return insideHorizontal; }
            private set { insideHorizontal = value; }
        }
         
        public BorderSpec InsideVertical
		{
            get { return this.insideVertical; }
            private set { this.insideVertical = value; }
        }

		/// <summary>
		/// Takes an OOXML TableBorders object and applies it to the style.
		/// </summary>
		/// <param name="tableBorders">The borders of the table.</param>
		/// <param name="style">The style that receives the setters.</param>
		/// <param name="flowDirection">Flow direction used to place the start and end borders.</param> 
		/// <param name="loader">Document loader used to read the borders.</param> 
        public static void ApplyTableBorders(TableBorders tableBorders, ResolvedStyle style, FlowDirection flowDirection, DocxDocumentLoader loader)
		{
            // Thickness is a struct, so the per-side assignments below change these locals only,
            // and sides not set stay at 0. The brush is overwritten by each side that passes the
            // check, so the last such side in the order left, top, right, bottom, start, end
            // decides the single brush used for the whole table.
            Thickness borderThickness = new Thickness(0);
            Thickness padding = new Thickness(0);
            Brush brush = null;
            ElementSetter setter = null;
            // This state is only used to build the setters and to pass to TableBorders; it is not
            // stored.
            BorderStateSet state = new BorderStateSet();

            // A missing side element leaves its state, thickness and padding untouched. Example:
            // LeftBorder with width 1 and space 4 and TopBorder with width 2 and space 0, both
            // passing the check, give thickness (1,2,0,0), padding (4,0,0,0) and the top border's
            // brush.
            if (tableBorders.LeftBorder != null)
            {
                state.Left = BorderSpec.Parse(tableBorders.LeftBorder, loader);
                // The parsed spec is stored in state whatever the check returns; width, space and
                // brush are taken only when IsAbsentOrVisible returns false.
                if (!BorderSpec.IsAbsentOrVisible(state.Left))
                {
                    brush = state.Left.Brush;
                    borderThickness.Left = state.Left.Width;
                    padding.Left = state.Left.Space;
                }
            }

            if (tableBorders.TopBorder != null)
            {
                state.Top = BorderSpec.Parse(tableBorders.TopBorder, loader);
                if (!BorderSpec.IsAbsentOrVisible(state.Top))
                {
                    brush = state.Top.Brush;
                    borderThickness.Top = state.Top.Width;
                    padding.Top = state.Top.Space;
                }
            }

            if (tableBorders.RightBorder != null)
            {
                state.Right = BorderSpec.Parse(tableBorders.RightBorder, loader);
                if (!BorderSpec.IsAbsentOrVisible(state.Right))
                {
                    brush = state.Right.Brush;
                    borderThickness.Right = state.Right.Width;
                    padding.Right = state.Right.Space;
                }
            }

            if (tableBorders.BottomBorder != null)
            {
                state.Bottom = BorderSpec.Parse(tableBorders.BottomBorder, loader);
                if (!BorderSpec.IsAbsentOrVisible(state.Bottom))
                {
                    brush = state.Bottom.Brush;
                    borderThickness.Bottom = state.Bottom.Width;
                    padding.Bottom = state.Bottom.Space;
                }
            }

            // Inside borders are parsed only into state, so they reach the style solely through
            // the TableBorders assignment at the end.
            if (tableBorders.InsideHorizontalBorder != null)
            {
                state.InsideHorizontal = BorderSpec.Parse(tableBorders.InsideHorizontalBorder, loader);
            }

            if (tableBorders.InsideVerticalBorder != null)
            {
                state.InsideVertical = BorderSpec.Parse(tableBorders.InsideVerticalBorder, loader);
            }

            // Start and end are handled after the physical sides, so they replace any Left or
            // Right parsed above, and that earlier spec becomes the previous value. In
            // left-to-right flow start maps to Left and end to Right; any other flow direction
            // maps them the other way round. When a start or end spec fails the check, the
            // thickness and padding taken earlier from the physical side stay in place.
            if (tableBorders.StartBorder != null)
            {
                if (flowDirection == FlowDirection.LeftToRight)
                {
                    state.Left = BorderSpec.Parse(tableBorders.StartBorder, loader);
                    if (!BorderSpec.IsAbsentOrVisible(state.Left))
                    {
                        brush = state.Left.Brush;
                        borderThickness.Left = state.Left.Width;
                        padding.Left = state.Left.Space;
                    }
                }
                else
                {
                    state.Right = BorderSpec.Parse(tableBorders.StartBorder, loader);
                    if (!BorderSpec.IsAbsentOrVisible(state.Right))
                    {
                        brush = state.Right.Brush;
                        borderThickness.Right = state.Right.Width;
                        padding.Right = state.Right.Space;
                    }
                }
            }

            if (tableBorders.EndBorder != null)
            {
                if (flowDirection == FlowDirection.LeftToRight)
                {
                    state.Right = BorderSpec.Parse(tableBorders.EndBorder, loader);
                    if (!BorderSpec.IsAbsentOrVisible(state.Right))
                    {
                        brush = state.Right.Brush;
                        borderThickness.Right = state.Right.Width;
                        padding.Right = state.Right.Space;
                    }
                }
                else
                {
                    state.Left = BorderSpec.Parse(tableBorders.EndBorder, loader);
                    if (!BorderSpec.IsAbsentOrVisible(state.Left))
                    {
                        brush = state.Left.Brush;
                        borderThickness.Left = state.Left.Width;
                        padding.Left = state.Left.Space;
                    }
                }
            }

            // The thickness setter is added without looking for an existing one, whereas padding
            // below is merged into any padding setter already in the style.
            style.Setters.Add(ElementSetter.Create<Table>(Block.BorderThicknessProperty, borderThickness));
            // There are three cases. With no padding setter yet, a new one is created. A sealed
            // setter is removed and replaced by the setter that AddThickness returns. An unsealed
            // setter is updated in place by AddThickness. The second argument is true only when
            // the existing setter's value type is not TableBorders.
            setter = style.FindSetter<Table>(Block.PaddingProperty);
            if (setter == null)
            {
                style.Setters.Add(ElementSetter.Create<Table, TableBorders>(Block.PaddingProperty, padding));
            }
            else if (setter.IsSealed)
            {
                style.Setters.Remove(setter);
                style.Setters.Add(setter.AddThickness(padding, !(setter.ValueType == typeof(TableBorders))));
            }
            else
            {
                setter.AddThickness(padding, !(setter.ValueType == typeof(TableBorders)));
            }
            // The parsed set, previous values included, is stored on the style only after all
            // setters are written.
            style.TableBorders = state;
            // No brush setter is added when no outer side passed the check.
            if (brush != null)
            {
                style.Setters.Add(ElementSetter.Create<Table>(Block.BorderBrushProperty, brush));
            }
        }

        /// <summary>
        /// Builds thickness and brush from the current outer sides only; previous values and inside
        /// borders play no part. The thickness is merged into the style even when every side is
        /// zero. The brush is added only when the style has no brush setter yet, so an existing one
        /// is kept.
        /// </summary>
        public void ApplyBorderSetters(ResolvedStyle style)
		{
            //Put the border brush in the style if there is any border set.

            Thickness borderThickness = new Thickness(0);
            Brush brush = null;
            // As in ApplyTableBorders, a side contributes only when IsAbsentOrVisible returns
            // false, and the last contributing side in the order left, top, right, bottom sets the
            // brush. Example: only Right and Bottom pass, with widths 1 and 3, giving thickness
            // (0,0,1,3) and the bottom border's brush.
            if (!BorderSpec.IsAbsentOrVisible(Left))
            {
                borderThickness.Left = Left.Width;
                brush = Left.Brush;
            }
            if (!BorderSpec.IsAbsentOrVisible(Top))
            {
                borderThickness.Top = Top.Width;
                brush = Top.Brush;
            }
            if (!BorderSpec.IsAbsentOrVisible(Right))
            {
                borderThickness.Right = Right.Width;
                brush = Right.Brush;
            }
            if (!BorderSpec.IsAbsentOrVisible(Bottom))
            {
                borderThickness.Bottom = Bottom.Width;
                brush = Bottom.Brush;
            }

            //Find matching setters
            ElementSetter setter = style.FindSetter<Table>(Block.BorderThicknessProperty);
            // This is the same three-way merge as for padding in ApplyTableBorders, except that
            // the second AddThickness argument is always false here.
            if (setter == null)
            {
                style.Setters.Add(ElementSetter.Create<Table, TableBorders>(Block.BorderThicknessProperty, borderThickness));
            }
            else if (setter.IsSealed)
            {
                style.Setters.Remove(setter);
                style.Setters.Add(setter.AddThickness(borderThickness, false));
            }
            else
            {
                setter.AddThickness(borderThickness, false);
            }

            if (brush != null)
            {
                setter = style.FindSetter<Table>(Block.BorderBrushProperty);
                if (setter == null)
                {
                    style.Setters.Add(ElementSetter.Create<Table, TableBorders>(Block.BorderBrushProperty, brush));
                }
            }
        }

		/// <summary>
		/// Fields are assigned directly instead of through the properties, because each property
		/// setter would move the copy's default current value into its previous field and overwrite
		/// the previous values being copied.
		/// </summary>
		public BorderStateSet Copy()
		{
			BorderStateSet result = new BorderStateSet();
            result.left = this.left;
            result.previousLeft = this.previousLeft;
            result.top = this.top;
            result.previousTop = this.previousTop;
            result.right = this.right;
            result.previousRight = this.previousRight;
            result.bottom = this.bottom;
            result.previousBottom = this.previousBottom;
            result.insideHorizontal = insideHorizontal;
            result.insideVertical = this.insideVertical;
			return result;
		}

        /// <summary>
        /// Explicit interface implementation: callers holding the concrete type use Copy and get a
        /// typed result, while Clone returns the same result typed as object.
        /// </summary>
        object System.ICloneable.Clone()
        {
            return Copy();
        }
	}
}
