/*
 * Turns the border elements of a Word table cell into WPF style setters for border thickness,
 * brush and padding, and keeps the parsed sides in a BorderSet for later adjustment.
 * ApplyBorderStyle parses each side through BorderSpec.Parse and attaches the resulting BorderSet
 * to the ResolvedStyle. MergeBorders, ApplySideSetters and ApplyBanding later change sides on such
 * a set and then call AddBorderSetters to push the new thickness and brush into the style.
 * SectionProperties2 is a separate holder for a page size, a page margin and a list of theme color
 * pairs, all of which Reset clears to null.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Math;
using DocumentFormat.OpenXml.Office2010.PowerPoint;
using DocumentFormat.OpenXml.Office2013.Word;
using DocumentFormat.OpenXml.Wordprocessing;
using App.FlowLists;
using App.PictureConversion;
using DocumentBorders2;
using TableCell = System.Windows.Documents.TableCell;
using WordTable = DocumentFormat.OpenXml.Wordprocessing.Table;
using WordTableProperties = DocumentFormat.OpenXml.Wordprocessing.TableProperties;
using WordTableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using WordTableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;

namespace App.Shapes
{
	internal sealed class SectionProperties2
	{
		private PageSize pageSize;
		private PageMargin pageMargin;
		/// <summary>
		/// Stays null until SetColorPairs is called, and Reset returns it to null.
		/// </summary>
		private List<ListHelpers.Pair<ThemeColorValues, ThemeColorValues>> colorPairs;

		public PageSize GetPageSize()
		{
			return pageSize;
		}

		public void SetPageSize(PageSize value)
		{
			pageSize = value;
		}

		public PageMargin GetPageMargin()
		{
			return pageMargin;
		}

		public void SetPageMargin(PageMargin value)
		{
			pageMargin = value;
		}

		public List<ListHelpers.Pair<ThemeColorValues, ThemeColorValues>> GetColorPairs()
		{
			return colorPairs;
		}

		public void SetColorPairs(List<ListHelpers.Pair<ThemeColorValues, ThemeColorValues>> value)
		{
			colorPairs = value;
		}

		/// <summary>
		/// Nulls all three fields, so each getter returns null until its setter runs again.
		/// </summary>
		public void Reset()
		{
			pageSize = null;
			pageMargin = null;
			colorPairs = null;
		}
	} //end of SectionProperties2

	/// <summary>
	/// Holds the four outer sides and the two inside borders of a cell. Every outer-side setter
	/// keeps the value it replaces in the matching previous field.
	/// </summary>
	internal sealed class BorderSet : ICloneable
	{
		private BorderSpec left;
		/// <summary>
		/// Written only by SetLeft and by Copy; the other previous fields follow the same pattern
		/// for their sides.
		/// </summary>
		private BorderSpec previousLeft;
		private BorderSpec top;
		private BorderSpec previousTop;
		private BorderSpec right;
		private BorderSpec previousRight;
		private BorderSpec bottom;
		private BorderSpec previousBottom;
		private BorderSpec insideHorizontal;
		private BorderSpec insideVertical;

		public BorderSpec GetLeft()
		{
			return left;
		}

		public void SetLeft(BorderSpec value)
		{
			// The old value is saved before the overwrite, so after SetLeft(a) and then
			// SetLeft(b), previousLeft holds a.
			previousLeft = left;
			left = value;
		}

		public BorderSpec GetTop()
		{
			return top;
		}

		public void SetTop(BorderSpec value)
		{
			previousTop = top;
			top = value;
		}

		public BorderSpec GetRight()
		{
			return right;
		}

		public void SetRight(BorderSpec value)
		{
			previousRight = right;
			right = value;
		}

		public BorderSpec GetBottom()
		{
			return bottom;
		}

		public void SetBottom(BorderSpec value)
		{
			previousBottom = bottom;
			bottom = value;
		}

		/// <summary>
		/// Fills a fresh BorderSet from the cell's border elements and records thickness and
		/// padding for each side where BorderSpec.IsAbsentOrVisible returns false. It then adds or
		/// merges setters on cellStyle and stores the set as its CellBorders.
		/// </summary>
		public static void ApplyBorderStyle(TableCellBorders cellBorders, ResolvedStyle cellStyle, FlowDirection flowDirection, DocxDocumentLoader loader)
		{
			// Only one brush reaches the style, taken from the last qualifying side in the order
			// left, top, right, bottom, start, end.
			Brush brush = null;
			Thickness thickness = new Thickness(0);
			Thickness padding = new Thickness(0);
			BorderSet borders = new BorderSet();
			if (cellBorders.LeftBorder != null)
			{
				borders.SetLeft(BorderSpec.Parse(cellBorders.LeftBorder, loader));
				if (!BorderSpec.IsAbsentOrVisible(borders.GetLeft()))
				{
					brush = borders.GetLeft().Brush;
					thickness.Left = borders.GetLeft().Width;
					padding.Left = borders.GetLeft().Space;
				}
			}
			if (cellBorders.TopBorder != null)
			{
				borders.SetTop(BorderSpec.Parse(cellBorders.TopBorder, loader));
				if (!BorderSpec.IsAbsentOrVisible(borders.GetTop()))
				{
					brush = borders.GetTop().Brush;
					thickness.Top = borders.GetTop().Width;
					padding.Top = borders.GetTop().Space;
				}
			}
			if (cellBorders.RightBorder != null)
			{
				borders.SetRight(BorderSpec.Parse(cellBorders.RightBorder, loader));
				if (!BorderSpec.IsAbsentOrVisible(borders.GetRight()))
				{
					brush = borders.GetRight().Brush;
					thickness.Right = borders.GetRight().Width;
					padding.Right = borders.GetRight().Space;
				}
			}
			if (cellBorders.BottomBorder != null)
			{
				borders.SetBottom(BorderSpec.Parse(cellBorders.BottomBorder, loader));
				if (!BorderSpec.IsAbsentOrVisible(borders.GetBottom()))
				{
					brush = borders.GetBottom().Brush;
					thickness.Bottom = borders.GetBottom().Width;
					padding.Bottom = borders.GetBottom().Space;
				}
			}
			// Inside borders are only stored on the set here and add nothing to thickness or
			// padding; ApplySideSetters can later copy them onto an outer side.
			if (cellBorders.InsideHorizontalBorder != null)
			{
				borders.insideHorizontal = BorderSpec.Parse(cellBorders.InsideHorizontalBorder, loader);
			}
			if (cellBorders.InsideVerticalBorder != null)
			{
				borders.insideVertical = BorderSpec.Parse(cellBorders.InsideVerticalBorder, loader);
			}
			// Start and end run after left and right, so they override them. In left-to-right
			// flow, start maps to left and end maps to right. In any other flow the mapping is
			// reversed.
			if (cellBorders.StartBorder != null)
			{
				if (flowDirection == FlowDirection.LeftToRight)
				{
					borders.SetLeft(BorderSpec.Parse(cellBorders.StartBorder, loader));
					if (!BorderSpec.IsAbsentOrVisible(borders.GetLeft()))
					{
						brush = borders.GetLeft().Brush;
						thickness.Left = borders.GetLeft().Width;
						padding.Left = borders.GetLeft().Space;
					}
				}
				else
				{
					borders.SetRight(BorderSpec.Parse(cellBorders.StartBorder, loader));
					if (!BorderSpec.IsAbsentOrVisible(borders.GetRight()))
					{
						brush = borders.GetRight().Brush;
						thickness.Right = borders.GetRight().Width;
						padding.Right = borders.GetRight().Space;
					}
				}
			}
			if (cellBorders.EndBorder != null)
			{
				if (flowDirection == FlowDirection.LeftToRight)
				{
					borders.SetRight(BorderSpec.Parse(cellBorders.EndBorder, loader));
					if (!BorderSpec.IsAbsentOrVisible(borders.GetRight()))
					{
						brush = borders.GetRight().Brush;
						thickness.Right = borders.GetRight().Width;
						padding.Right = borders.GetRight().Space;
					}
				}
				else
				{
					borders.SetLeft(BorderSpec.Parse(cellBorders.EndBorder, loader));
					if (!BorderSpec.IsAbsentOrVisible(borders.GetLeft()))
					{
						brush = borders.GetLeft().Brush;
						thickness.Left = borders.GetLeft().Width;
						padding.Left = borders.GetLeft().Space;
					}
				}
			}
			// A thickness setter is added on every call, even when every side stays 0.
			cellStyle.Setters.Add(ElementSetter.Create<TableCell, TableCellBorders>(Block.BorderThicknessProperty, thickness));
			// An existing padding setter is merged with the border spacing rather than replaced.
			// The second argument is true only when that setter did not come from
			// TableCellBorders.
			ElementSetter paddingSetter = cellStyle.FindSetter<TableCell>(TableCell.PaddingProperty);
			if (paddingSetter != null)
			{
				if (!paddingSetter.IsSealed)
				{
					// An unsealed setter is changed in place, so the value AddThickness returns is
					// not used here.
					paddingSetter.AddThickness(padding, paddingSetter.ValueType != typeof(TableCellBorders));
				}
				else
				{
					// A sealed setter is removed, and the setter that AddThickness returns is
					// added in its place.
					cellStyle.Setters.Remove(paddingSetter);
					cellStyle.Setters.Add(paddingSetter.AddThickness(padding, paddingSetter.ValueType != typeof(TableCellBorders)));
				}
			}
			else
			{
				cellStyle.Setters.Add(ElementSetter.Create<TableCell, TableCellBorders>(TableCell.PaddingProperty, padding));
			}
			// The set is stored even when no side qualified, so later merges can still read its
			// parsed sides and inside borders.
			cellStyle.CellBorders = borders;
			if (brush != null)
			{
				cellStyle.Setters.Add(ElementSetter.Create<TableCell, TableCellBorders>(Block.BorderBrushProperty, brush));
			}
		} //end of ApplyBorderStyle

		/// <summary>
		/// Returns the other argument when one is null. Otherwise it starts from a copy of second
		/// and fills each slot that fails the check from first. For example, if second's left fails
		/// the check and first's left passes, the merged left comes from first. Neither input is
		/// changed.
		/// </summary>
		public static BorderSet MergeBorders(BorderSet first, BorderSet second, ResolvedStyle style)
		{
			if (first == null)
				return second;
			if (second == null)
				return first;
			// Only the four outer sides set this flag, so a merge that takes over just the inside
			// borders adds no setters.
			bool changed = false;
			BorderSet merged = second.Copy();
			if (BorderSpec.IsAbsentOrVisible(merged.GetLeft()) && !BorderSpec.IsAbsentOrVisible(first.GetLeft()))
			{
				merged.SetLeft(first.GetLeft());
				changed = true;
			}
			if (BorderSpec.IsAbsentOrVisible(merged.GetTop()) && !BorderSpec.IsAbsentOrVisible(first.GetTop()))
			{
				merged.SetTop(first.GetTop());
				changed = true;
			}
			if (BorderSpec.IsAbsentOrVisible(merged.GetRight()) && !BorderSpec.IsAbsentOrVisible(first.GetRight()))
			{
				merged.SetRight(first.GetRight());
				changed = true;
			}
			if (BorderSpec.IsAbsentOrVisible(merged.GetBottom()) && !BorderSpec.IsAbsentOrVisible(first.GetBottom()))
			{
				merged.SetBottom(first.GetBottom());
				changed = true;
			}
			if (BorderSpec.IsAbsentOrVisible(merged.insideHorizontal) && !BorderSpec.IsAbsentOrVisible(first.insideHorizontal))
				merged.insideHorizontal = first.insideHorizontal;
			if (BorderSpec.IsAbsentOrVisible(merged.insideVertical) && !BorderSpec.IsAbsentOrVisible(first.insideVertical))
				merged.insideVertical = first.insideVertical;
			if (changed)
				merged.AddBorderSetters(style);
			return merged;
		} //end of MergeBorders

		/// <summary>
		/// Builds a thickness from the four qualifying sides, with 0 elsewhere, and adds or merges
		/// it into the style. The brush is taken from the last qualifying side, with bottom taking
		/// precedence over right, top and left.
		/// </summary>
		public void AddBorderSetters(ResolvedStyle style)
		{
			Thickness thickness = new Thickness(0);
			Brush brush = null;
			if (!BorderSpec.IsAbsentOrVisible(GetLeft()))
			{
				thickness.Left = GetLeft().Width;
				brush = GetLeft().Brush;
			}
			if (!BorderSpec.IsAbsentOrVisible(GetTop()))
			{
				thickness.Top = GetTop().Width;
				brush = GetTop().Brush;
			}
			if (!BorderSpec.IsAbsentOrVisible(GetRight()))
			{
				thickness.Right = GetRight().Width;
				brush = GetRight().Brush;
			}
			if (!BorderSpec.IsAbsentOrVisible(GetBottom()))
			{
				thickness.Bottom = GetBottom().Width;
				brush = GetBottom().Brush;
			}
			// Follows the same add, merge-in-place or replace-if-sealed rule as the padding setter
			// in ApplyBorderStyle, passing false as the second argument.
			ElementSetter thicknessSetter = style.FindSetter<TableCell>(Block.BorderThicknessProperty);
			if (thicknessSetter == null)
			{
				style.Setters.Add(ElementSetter.Create<TableCell, TableCellBorders>(Block.BorderThicknessProperty, thickness));
			}
			else if (!thicknessSetter.IsSealed)
			{
				thicknessSetter.AddThickness(thickness, false);
			}
			else
			{
				style.Setters.Remove(thicknessSetter);
				style.Setters.Add(thicknessSetter.AddThickness(thickness, false));
			}
			// An existing brush setter is never replaced, so the first brush added to the style is
			// kept.
			if (brush != null && style.FindSetter<TableCell>(Block.BorderBrushProperty) == null)
			{
				style.Setters.Add(ElementSetter.Create<TableCell, TableCellBorders>(Block.BorderBrushProperty, brush));
			}
		} //end of AddBorderSetters

		/// <summary>
		/// Copies the inside vertical border onto the left or right side, or the inside horizontal
		/// border onto the top or bottom side. Setters are refreshed only when the inside border
		/// passes the check; any other side value leaves the set and the style unchanged.
		/// </summary>
		public void ApplySideSetters(ResolvedStyle style, Side side)
		{
			bool changed = false;
			switch (side)
			{
				case Side.Left:
					if (!BorderSpec.IsAbsentOrVisible(insideVertical))
					{
						SetLeft(insideVertical);
						changed = true;
					}
					break;
				case Side.Top:
					if (!BorderSpec.IsAbsentOrVisible(insideHorizontal))
					{
						SetTop(insideHorizontal);
						changed = true;
					}
					break;
				case Side.Right:
					if (!BorderSpec.IsAbsentOrVisible(insideVertical))
					{
						SetRight(insideVertical);
						changed = true;
					}
					break;
				case Side.Bottom:
					if (!BorderSpec.IsAbsentOrVisible(insideHorizontal))
					{
						SetBottom(insideHorizontal);
						changed = true;
					}
					break;
			}
			if (changed)
				AddBorderSetters(style);
		} //end of ApplySideSetters

		/// <summary>
		/// When true is passed, left and right are cleared; otherwise top and bottom are cleared.
		/// Setters are always refreshed afterwards, so the style gets a thickness with 0 on the
		/// cleared sides.
		/// </summary>
		public void ApplyBanding(bool clearLeftAndRight, ResolvedStyle style)
		{
			if (clearLeftAndRight)
			{
				// Setting null still saves the old side in the previous field.
				SetLeft(null);
				SetRight(null);
			}
			else
			{
				SetTop(null);
				SetBottom(null);
			}
			AddBorderSetters(style);
		} //end of ApplyBanding

		/// <summary>
		/// Assigns all ten fields, including the previous values, to a new set, and returns it
		/// without touching the original set.
		/// </summary>
		public BorderSet Copy()
		{
			BorderSet copy = new BorderSet();
			copy.left = left;
			copy.previousLeft = previousLeft;
			copy.top = top;
			copy.previousTop = previousTop;
			copy.right = right;
			copy.previousRight = previousRight;
			copy.bottom = bottom;
			copy.previousBottom = previousBottom;
			copy.insideHorizontal = insideHorizontal;
			copy.insideVertical = insideVertical;
			return copy;
		} //end of Copy

		object ICloneable.Clone() => Copy();
	} //end of BorderSet
}
