/*
 * Converts an OpenXML Word table cell into a WPF TableCell and turns Word cell properties into
 * ResolvedStyle setters. ConvertCell merges the cell's own properties over the row style and folds
 * any margin setter into padding. It then resolves borders against the table's borders and the
 * already converted left or right neighbour and cell above, and converts the cell's paragraphs and
 * nested tables into its Blocks. Border resolution writes to shared state: it can zero sides on
 * earlier TableCells and clear sides of the table's BorderStateSet. So cells must be converted in
 * document order, with previousRow and previousCell being the ones already built. The other Build
 * methods make the same kind of style from table-style and conditional-format properties, without
 * the per-cell extras.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

using App.Documents;
using App.FlowLists;
using App.PictureConversion;
using App.Shapes;
using DocumentBorders;

using Paragraph = System.Windows.Documents.Paragraph;
using Table = System.Windows.Documents.Table;
using TableCell = System.Windows.Documents.TableCell;
using TableRow = System.Windows.Documents.TableRow;
using WordParagraph = DocumentFormat.OpenXml.Wordprocessing.Paragraph;
using WordTable = DocumentFormat.OpenXml.Wordprocessing.Table;
using WordTableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using WordTableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;

#endregion

namespace DocumentBorders2
{
	/// <summary>
	/// Static helpers called by the table and row conversion; holds no state of its own, and all
	/// shared state lives on the loader, the styles and the cells passed in.
	/// </summary>
	internal static class TableCellConverter
	{
		/// <summary>
		/// Builds one WPF cell, adds it to cells and returns it; the returned cell is what the
		/// caller should pass as previousCell for the next cell, and the row holding these cells as
		/// previousRow for the next row.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
		[SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
		public static TableCell ConvertCell(int columnIndex, WordTableCell openXmlCell, TableRow previousRow, TableCell previousCell, TableCellCollection cells, ResolvedStyle rowStyle, ResolvedStyle tableStyle, TableStyleOptions styleOptions, DocxDocumentLoader loader)
		{
			// With no TableCellProperties, cellStyle is the row style object itself, so the setter
			// removals and additions below act on that shared object.
			ResolvedStyle cellStyle = rowStyle;

			// The as-casts yield null when no sibling of the right element type follows, so a cell
			// counts as last in its row, or in the last row, when the next sibling is anything
			// other than a cell or row.
			var nextRow = (openXmlCell.Parent == null) ? null : openXmlCell.Parent.NextSibling() as WordTableRow;
			var nextCell = openXmlCell.NextSibling() as WordTableCell;

			if (null != openXmlCell.TableCellProperties)
			{
				// The table style id and the row's conditional flags are passed so that a
				// conditional format named on the cell can be resolved against the table style.
				cellStyle = ResolvedStyle.MergeStyles(cellStyle, BuildCellStyle(openXmlCell.TableCellProperties, (tableStyle != null) ? tableStyle.StyleId : null, styleOptions, (rowStyle != null) ? rowStyle.ConditionalFormat : null, loader), loader);
			}

			// Page direction is the default; a FlowDirection setter in the cell style, such as the
			// one BuildCellStyle adds for bottom-to-top text, overrides it for border sides.
			FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();
			ElementSetter setter, paddingSetter;
			if (cellStyle != null)
			{
				setter = cellStyle.FindSetter(Block.FlowDirectionProperty);
				if (setter != null)
					flowDirection = (FlowDirection)setter.Value;
				// A TableCell Margin setter (from ApplyCellMargin) is turned into Padding: an
				// existing Padding setter is removed, and its copy gets the margin added and is
				// added back; otherwise a new Padding setter keeps the margin's value type. The
				// margin setter is then removed, so only Padding remains.
				setter = cellStyle.FindSetter<TableCell>(Block.MarginProperty);
				if (setter != null)
				{
					paddingSetter = cellStyle.FindSetter<TableCell>(TableCell.PaddingProperty);
					if (paddingSetter != null)
					{
						cellStyle.Setters.Remove(paddingSetter);
						paddingSetter = paddingSetter.Copy();
						// The second argument is true when one setter is TableCellMargin and the
						// other TableCellMarginDefault.
						paddingSetter.AddThickness((Thickness)setter.Value, paddingSetter.ValueType != setter.ValueType);
					}
					else
					{
						paddingSetter = (setter.ValueType == typeof(TableCellMargin)) ? ElementSetter.Create<TableCell, TableCellMargin>(TableCell.PaddingProperty, setter.Value) : ElementSetter.Create<TableCell, TableCellMarginDefault>(TableCell.PaddingProperty, setter.Value);
					}
					cellStyle.Setters.Add(paddingSetter);
					cellStyle.Setters.Remove(setter);
				}
			}

			// Borders are resolved before any content is converted; this call can change setters
			// on cellStyle, rowStyle or tableStyle and the border thickness of earlier cells.
			TableCell cell = new TableCell();
			ApplyCellBorders(columnIndex, (nextRow == null), (nextCell == null), cell, cellStyle, previousRow, previousCell, tableStyle, flowDirection);
			Paragraph lastParagraph = null;

			if (cellStyle == null)
			{
				// An empty style is made so the parent link and the lookups made while converting
				// paragraphs never meet a null style.
				cellStyle = new ResolvedStyle((System.Windows.Style)null);
			}

			// Links the cell style to the row style, so that lookups made while converting
			// paragraphs can reach row and table values. A cell that uses the row style itself
			// keeps that style's own parent.
			if (cellStyle != rowStyle)
				cellStyle.ParentStyle = rowStyle;
			// Paragraphs are chained through lastParagraph; any other element resets it so the
			// next paragraph starts fresh. Nested tables go into the cell's Blocks with no parent
			// style, and elements of any other type add nothing.
			foreach (var element in openXmlCell.Elements())
			{
				if (element is TableCellProperties)
					continue;

				var paragraph = element as WordParagraph;
				if (paragraph != null)
				{
					lastParagraph = loader.GetParagraphConverter().ConvertParagraph(paragraph, lastParagraph, cell.Blocks, cellStyle.FindAncestorOfType<TableCell>(true), cellStyle, loader);
				}
				else
				{
					lastParagraph = null;

					var table = element as WordTable;
					if (table != null)
					{
						loader.GetTableConverter().ConvertTable(table, cell.Blocks, null, loader);
					}
				}
			}

			// The style is assigned only after the content is built, and the cell is added to the
			// caller's collection so later cells and rows can find it by position.
			cell.Style = cellStyle;
			cells.Add(cell);
			return cell;
		}

		/// <summary>
		/// Used for a table style's cell properties: only shading, margin and vertical alignment
		/// are read here, with no borders, span or text direction.
		/// </summary>
		public static ResolvedStyle BuildTableStyleCellStyle(StyleTableCellProperties properties, DocxDocumentLoader loader)
		{
			ResolvedStyle style = new ResolvedStyle(properties);

			FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();

			if (properties.Shading != null)
			{
				style.ApplyShading(properties.Shading, loader);
			}

			if (properties.TableCellMargin != null)
			{
				ApplyCellMargin(style, properties.TableCellMargin, flowDirection);
			}

			if (properties.TableCellVerticalAlignment != null)
			{
				ApplyVerticalAlignment(style, properties.TableCellVerticalAlignment);
			}

			return style;
		}

		/// <summary>
		/// Builds a cell's own style. Text direction is read first because flowDirection, once
		/// switched to RightToLeft, decides which physical side the borders and the start and end
		/// margins land on.
		/// </summary>
		public static ResolvedStyle BuildCellStyle(TableCellProperties properties, string styleName, TableStyleOptions styleOptions, ConditionalFormatFlags conditionalFlags, DocxDocumentLoader loader)
		{
			ResolvedStyle style = new ResolvedStyle(properties);
			style.StyleType = StyleValues.Table;
			FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();

			if (properties.TextDirection != null)
			{
				if (properties.TextDirection.Val != null && properties.TextDirection.Val.Value == TextDirectionValues.BottomToTopLeftToRight)
				{
					flowDirection = FlowDirection.RightToLeft;
					style.Setters.Add(ElementSetter.Create(Block.FlowDirectionProperty, FlowDirection.RightToLeft));
				}
			}

			if (properties.ConditionalFormatStyle != null)
			{
				// When the conditional style resolves, it is merged over the base and WordStyle is
				// set back to these properties, so the result still points at the cell's own Word
				// properties.
				ResolvedStyle conditionalStyle = TableConverter.BuildConditionalStyle(properties.ConditionalFormatStyle, styleName, styleOptions, conditionalFlags, loader);
				if (conditionalStyle != null)
				{
					style = ResolvedStyle.MergeStyles(style, conditionalStyle, loader);
					style.WordStyle = properties;
				}
			}

			// Only spans above one add a ColumnSpan setter; a missing span or a span of 1 leaves
			// the WPF default.
			if (properties.GridSpan != null)
			{
				if (properties.GridSpan.Val != null && properties.GridSpan.Val.Value > 1)
				{
					style.Setters.Add(ElementSetter.Create<TableCell>(TableCell.ColumnSpanProperty, properties.GridSpan.Val.Value));
				}
			}

			if (properties.Shading != null)
			{
				style.ApplyShading(properties.Shading, loader);
			}

			if (properties.TableCellBorders != null)
			{
				style.ApplyTableCellBorders(properties.TableCellBorders, flowDirection, loader);
			}

			if (properties.TableCellMargin != null)
			{
				ApplyCellMargin(style, properties.TableCellMargin, flowDirection);
			}

			if (properties.TableCellVerticalAlignment != null)
			{
				ApplyVerticalAlignment(style, properties.TableCellVerticalAlignment);
			}

			// Any VerticalMerge element, whatever its value, switches the loader's table converter
			// into vertical-merge mode; the flag lives on that converter, not on this style.
			if (properties.VerticalMerge != null)
			{
				loader.GetTableConverter().SetMergeVerticalCells(true);
			}

			return style;
		}

		/// <summary>
		/// Builds the cell part of a conditional table-style format; unlike BuildCellStyle it reads
		/// no text direction, span, nested conditional format or vertical merge, so page direction
		/// alone maps the borders and margins.
		/// </summary>
		public static ResolvedStyle BuildConditionalCellStyle(TableStyleConditionalFormattingTableCellProperties properties, DocxDocumentLoader loader)
		{
			ResolvedStyle style = new ResolvedStyle(properties);
			style.StyleType = StyleValues.Table;
			FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();

			if (properties.Shading != null)
			{
				style.ApplyShading(properties.Shading, loader);
			}

			if (properties.TableCellBorders != null)
			{
				style.ApplyTableCellBorders(properties.TableCellBorders, flowDirection, loader);
			}

			if (properties.TableCellMargin != null)
			{
				ApplyCellMargin(style, properties.TableCellMargin, flowDirection);
			}

			if (properties.TableCellVerticalAlignment != null)
			{
				ApplyVerticalAlignment(style, properties.TableCellVerticalAlignment);
			}

			return style;
		}

		private static void ApplyVerticalAlignment(ResolvedStyle style, TableCellVerticalAlignment alignment)
		{
			// With no value the style is left unchanged.
			if (alignment.Val == null)
				return;

			style.CellProperties.SetVerticalAlignment(alignment.Val);
		}

		/// <summary>
		/// Reads each margin side only when its width is present and its type is missing or Dxa
		/// (twentieths of a point); dividing by 20 gives points, then GetPointFactor scales them.
		/// For example a width of 144 gives 7.2 points times that factor. Sides not given stay 0.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
		private static void ApplyCellMargin(ResolvedStyle style, TableCellMargin margin, FlowDirection flowDirection)
		{
			int count = 0;
			Thickness thickness = new Thickness(0.0);

			if (margin.LeftMargin != null)
			{
				if (margin.LeftMargin.Width != null)
				{
					if (margin.LeftMargin.Width.HasValue)
					{
						if (margin.LeftMargin.Type == null || margin.LeftMargin.Type.Value == TableWidthUnitValues.Dxa)
						{
							thickness.Left = ColorHelper.ParseDouble(margin.LeftMargin.Width.Value) / 20.0 * ColorHelper.GetPointFactor();
							count++;
						}
					}
				}
			}

			// Read after LeftMargin, so in left-to-right flow a start margin overwrites the left
			// one; in right-to-left flow it fills the right side instead.
			if (margin.StartMargin != null)
			{
				if (margin.StartMargin.Width != null)
				{
					if (margin.StartMargin.Width.HasValue)
					{
						if (margin.StartMargin.Type == null || margin.StartMargin.Type.Value == TableWidthUnitValues.Dxa)
						{
							if (flowDirection == FlowDirection.LeftToRight)
							{
								thickness.Left = ColorHelper.ParseDouble(margin.StartMargin.Width.Value) / 20.0 * ColorHelper.GetPointFactor();
							}
							else
							{
								thickness.Right = ColorHelper.ParseDouble(margin.StartMargin.Width.Value) / 20.0 * ColorHelper.GetPointFactor();
							}
							count++;
						}
					}
				}
			}

			if (margin.TopMargin != null)
			{
				if (margin.TopMargin.Width != null)
				{
					if (margin.TopMargin.Width.HasValue)
					{
						if (margin.TopMargin.Type == null || margin.TopMargin.Type.Value == TableWidthUnitValues.Dxa)
						{
							thickness.Top = ColorHelper.ParseDouble(margin.TopMargin.Width.Value) / 20.0 * ColorHelper.GetPointFactor();
							count++;
						}
					}
				}
			}

			if (margin.RightMargin != null)
			{
				// In right-to-left flow RightMargin is skipped whenever a StartMargin element
				// exists, whatever its width or type, since start already maps to the right side
				// there.
				if (margin.RightMargin.Width != null && (flowDirection == FlowDirection.LeftToRight || margin.StartMargin == null))
				{
					if (margin.RightMargin.Width.HasValue)
					{
						if (margin.RightMargin.Type == null || margin.RightMargin.Type.Value == TableWidthUnitValues.Dxa)
						{
							thickness.Right = ColorHelper.ParseDouble(margin.RightMargin.Width.Value) / 20.0 * ColorHelper.GetPointFactor();
							count++;
						}
					}
				}
			}

			// Read after RightMargin and LeftMargin, so end wins the right side in left-to-right
			// flow and the left side in right-to-left flow.
			if (margin.EndMargin != null)
			{
				if (margin.EndMargin.Width != null)
				{
					if (margin.EndMargin.Width.HasValue)
					{
						if (margin.EndMargin.Type == null || margin.EndMargin.Type.Value == TableWidthUnitValues.Dxa)
						{
							if (flowDirection == FlowDirection.LeftToRight)
							{
								thickness.Right = ColorHelper.ParseDouble(margin.EndMargin.Width.Value) / 20.0 * ColorHelper.GetPointFactor();
							}
							else
							{
								thickness.Left = ColorHelper.ParseDouble(margin.EndMargin.Width.Value) / 20.0 * ColorHelper.GetPointFactor();
							}
							count++;
						}
					}
				}
			}

			if (margin.BottomMargin != null)
			{
				if (margin.BottomMargin.Width != null)
				{
					if (margin.BottomMargin.Width.HasValue)
					{
						if (margin.BottomMargin.Type == null || margin.BottomMargin.Type.Value == TableWidthUnitValues.Dxa)
						{
							thickness.Bottom = ColorHelper.ParseDouble(margin.BottomMargin.Width.Value) / 20.0 * ColorHelper.GetPointFactor();
							count++;
						}
					}
				}
			}

			// When no side had a usable dxa width, no setter is added, and the style inherits its
			// margin from elsewhere.
			if (count == 0)
				return;

			// Stored as a Margin setter typed TableCellMargin; ConvertCell later moves it into
			// Padding.
			style.Setters.Add(ElementSetter.Create<TableCell, TableCellMargin>(Block.MarginProperty, thickness));
		}

		/// <summary>
		/// Works on two paths. A cell with no borders of its own gets a thickness and one brush
		/// worked out straight from the table borders. A cell with its own BorderSet is reconciled
		/// against the previous cell, the cell above and the table's outer borders, so each shared
		/// edge is drawn only once.
		/// </summary>
		[SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
		[SuppressMessage("Microsoft.Maintainability", "CA1505:AvoidUnmaintainableCode", Justification = "Impossible to simplify this method.")]
		private static void ApplyCellBorders(int columnIndex, bool isLastRow, bool isLastCell, TableCell cell, ResolvedStyle cellStyle, TableRow previousRow, TableCell previousCell, ResolvedStyle tableStyle, FlowDirection flowDirection)
		{
			TableCell cellAbove;

			// Fallback path: the table borders alone decide this cell's sides, and the result is
			// written directly to the cell rather than to setters.
			if (cellStyle == null || cellStyle.CellBorders == null)
			{
				if (tableStyle == null || tableStyle.TableBorders == null)
					return;

				Thickness thickness = new Thickness(0.0);
				Brush brush = null;
				// With cell spacing, cells stand apart, so each cell also draws the inside borders
				// on its far sides instead of sharing them with a neighbour.
				var cellSpacing = tableStyle.FindSetter<Table>(Table.CellSpacingProperty);
				BorderStateSet borders = tableStyle.TableBorders;

				if (flowDirection == FlowDirection.LeftToRight)
				{
					// First cell in the row: outer start side. A TableCell has only one
					// BorderBrush, so the first visible side sets it and later sides keep it
					// unless noted.
					if (previousCell == null)
					{
						if (!BorderSpec.IsAbsentOrVisible(borders.PreviousLeft))
						{
							thickness.Left = borders.PreviousLeft.Width;
							brush = borders.PreviousLeft.Brush;
						}

						if (cellSpacing != null && !BorderSpec.IsAbsentOrVisible(borders.InsideVertical))
						{
							thickness.Right = borders.InsideVertical.Width;
							if (brush == null)
								brush = borders.InsideVertical.Brush;
						}
					}
					else if (isLastCell)
					{
						// Last cell: outer end side, plus the inside vertical on its start side
						// when there is spacing or the previous cell drew no right border. For
						// three cells without spacing, the middle cell draws only its left, so the
						// last cell's left is drawn too.
						if (!BorderSpec.IsAbsentOrVisible(borders.PreviousRight))
						{
							thickness.Right = borders.PreviousRight.Width;
							brush = borders.PreviousRight.Brush;
						}

						if ((cellSpacing != null || previousCell.BorderThickness.Right == 0.0) && !BorderSpec.IsAbsentOrVisible(borders.InsideVertical))
						{
							thickness.Left = borders.InsideVertical.Width;
							if (brush == null)
								brush = borders.InsideVertical.Brush;
						}
					}
					else
					{
						// Middle cells draw the inside vertical on their start side only, and on
						// both sides when there is spacing.
						if (!BorderSpec.IsAbsentOrVisible(borders.InsideVertical))
						{
							thickness.Left = borders.InsideVertical.Width;
							brush = borders.InsideVertical.Brush;

							if (cellSpacing != null)
								thickness.Right = borders.InsideVertical.Width;
						}
					}
				}
				else
				{
					// Right-to-left mirror of the branches above, with start on the right and end
					// on the left.
					if (previousCell == null)
					{
						if (!BorderSpec.IsAbsentOrVisible(borders.PreviousRight))
						{
							thickness.Right = borders.PreviousRight.Width;
							brush = borders.PreviousRight.Brush;
						}

						if (cellSpacing != null && !BorderSpec.IsAbsentOrVisible(borders.InsideVertical))
						{
							thickness.Left = borders.InsideVertical.Width;
							if (brush == null)
								brush = borders.InsideVertical.Brush;
						}
					}
					else if (isLastCell)
					{
						if (!BorderSpec.IsAbsentOrVisible(borders.PreviousLeft))
						{
							thickness.Left = borders.PreviousLeft.Width;
							brush = borders.PreviousLeft.Brush;
						}

						if ((cellSpacing != null || previousCell.BorderThickness.Left == 0.0) && !BorderSpec.IsAbsentOrVisible(borders.InsideVertical))
						{
							thickness.Right = borders.InsideVertical.Width;
							if (brush == null)
								brush = borders.InsideVertical.Brush;
						}
					}
					else
					{
						if (!BorderSpec.IsAbsentOrVisible(borders.InsideVertical))
						{
							thickness.Right = borders.InsideVertical.Width;
							brush = borders.InsideVertical.Brush;

							if (cellSpacing != null)
								thickness.Left = borders.InsideVertical.Width;
						}
					}
				}

				// First row takes the outer top, and its brush replaces any brush chosen for the
				// sides.
				if (previousRow == null)
				{
					if (!BorderSpec.IsAbsentOrVisible(borders.PreviousTop))
					{
						thickness.Top = borders.PreviousTop.Width;
						brush = borders.PreviousTop.Brush;
					}

					if (cellSpacing != null && !BorderSpec.IsAbsentOrVisible(borders.InsideHorizontal))
					{
						thickness.Bottom = borders.InsideHorizontal.Width;
						if (brush == null)
							brush = borders.InsideHorizontal.Brush;
					}

					// A table of one row takes the outer bottom border here too.
					if (isLastRow && !BorderSpec.IsAbsentOrVisible(borders.PreviousBottom))
					{
						thickness.Bottom = borders.PreviousBottom.Width;
						if (brush == null)
							brush = borders.PreviousBottom.Brush;
					}
				}
				else
				{
					// In later rows the bottom is the outer bottom on the last row and the inside
					// horizontal otherwise; either one replaces the brush.
					if (isLastRow)
					{
						if (!BorderSpec.IsAbsentOrVisible(borders.PreviousBottom))
						{
							thickness.Bottom = borders.PreviousBottom.Width;
							brush = borders.PreviousBottom.Brush;
						}
					}
					else
					{
						if (!BorderSpec.IsAbsentOrVisible(borders.InsideHorizontal))
						{
							thickness.Bottom = borders.InsideHorizontal.Width;
							brush = borders.InsideHorizontal.Brush;
						}
					}

					// The top inside line is added only with spacing or when the cell in the same
					// grid column above drew no bottom, so adjacent rows do not both draw it.
					cellAbove = FindCellAtColumn(previousRow, columnIndex);

					if ((cellSpacing != null || (cellAbove != null && cellAbove.BorderThickness.Bottom == 0.0)) && !BorderSpec.IsAbsentOrVisible(borders.InsideHorizontal))
					{
						thickness.Top = borders.InsideHorizontal.Width;
						if (brush == null)
							brush = borders.InsideHorizontal.Brush;
					}
				}

				cell.BorderThickness = thickness;
				cell.BorderBrush = brush;
				return;
			}

			// Reconcile path: the cell has its own BorderSet, and changes are made to it and then
			// re-emitted as setters.
			BorderSet cellBorders = cellStyle.CellBorders;
			BorderStateSet tableBorders = null;

			if (tableStyle != null)
			{
				// With cell spacing the table borders are not merged here, and the cell keeps only
				// its own borders.
				if (tableStyle.FindSetter<Table>(Table.CellSpacingProperty) != null)
					return;

				tableBorders = tableStyle.TableBorders;
			}

			ResolvedStyle neighbourStyle = null;
			BorderSpec neighbourBorder = null;
			BorderSpec ownBorder = null;

			// First cell: when both table and cell have an outer start border, the table side is
			// cleared on the shared table style so it is not drawn twice; when the cell has none,
			// it takes the table's PreviousLeft or PreviousRight.
			if (previousCell == null)
			{
				if (tableBorders != null)
				{
					if (flowDirection == FlowDirection.LeftToRight)
					{
						if (tableBorders.Left != null && cellBorders.GetLeft() != null)
						{
							tableBorders.Left = null;
							tableBorders.ApplyBorderSetters(tableStyle);
						}
						else if (cellBorders.GetLeft() == null && !BorderSpec.IsAbsentOrVisible(tableBorders.PreviousLeft))
						{
							cellBorders.SetLeft(tableBorders.PreviousLeft);
							cellBorders.AddBorderSetters(cellStyle);
						}
					}
					else
					{
						if (tableBorders.Right != null && cellBorders.GetRight() != null)
						{
							tableBorders.Right = null;
							tableBorders.ApplyBorderSetters(tableStyle);
						}
						else if (cellBorders.GetRight() == null && !BorderSpec.IsAbsentOrVisible(tableBorders.PreviousRight))
						{
							cellBorders.SetRight(tableBorders.PreviousRight);
							cellBorders.AddBorderSetters(cellStyle);
						}
					}
				}
			}
			else
			{
				// The neighbour's facing side is compared with this cell's facing side. When
				// Compare returns 1, the previous cell's facing thickness is set to 0; otherwise
				// this cell's facing border is removed. Either way only one line is drawn on the
				// shared edge.
				neighbourStyle = previousCell.Style as ResolvedStyle;

				if (neighbourStyle != null && neighbourStyle.CellBorders != null)
				{
					if (flowDirection == FlowDirection.LeftToRight)
					{
						cellBorders.ApplySideSetters(cellStyle, Side.Left);
						neighbourBorder = neighbourStyle.CellBorders.GetRight();
						ownBorder = cellBorders.GetLeft();
					}
					else
					{
						cellBorders.ApplySideSetters(cellStyle, Side.Right);
						neighbourBorder = neighbourStyle.CellBorders.GetLeft();
						ownBorder = cellBorders.GetRight();
					}

					if (!BorderSpec.IsAbsentOrVisible(neighbourBorder) && !BorderSpec.IsAbsentOrVisible(ownBorder))
					{
						if (BorderSpec.Compare(neighbourBorder, ownBorder) == 1)
						{
							if (flowDirection == FlowDirection.LeftToRight)
							{
								previousCell.BorderThickness = new Thickness(previousCell.BorderThickness.Left, previousCell.BorderThickness.Top, 0.0, previousCell.BorderThickness.Bottom);
							}
							else
							{
								previousCell.BorderThickness = new Thickness(0.0, previousCell.BorderThickness.Top, previousCell.BorderThickness.Right, previousCell.BorderThickness.Bottom);
							}
						}
						else
						{
							if (flowDirection == FlowDirection.LeftToRight)
							{
								if (cellBorders.GetLeft() != null)
								{
									cellBorders.SetLeft(null);
									cellBorders.AddBorderSetters(cellStyle);
								}
							}
							else
							{
								if (cellBorders.GetRight() != null)
								{
									cellBorders.SetRight(null);
									cellBorders.AddBorderSetters(cellStyle);
								}
							}
						}
					}
					else if (tableBorders != null && ownBorder == null && BorderSpec.IsAbsentOrVisible(neighbourBorder) && !BorderSpec.IsAbsentOrVisible(tableBorders.InsideVertical))
					{
						if (flowDirection == FlowDirection.LeftToRight)
						{
							cellBorders.SetLeft(tableBorders.InsideVertical);
						}
						else
						{
							cellBorders.SetRight(tableBorders.InsideVertical);
						}

						cellBorders.AddBorderSetters(cellStyle);
					}
				}
			}

			// Last cell: same outer-border handover as the first cell, on the end side.
			if (isLastCell && tableBorders != null)
			{
				if (flowDirection == FlowDirection.LeftToRight)
				{
					if (tableBorders.Right != null && cellBorders.GetRight() != null)
					{
						tableBorders.Right = null;
						tableBorders.ApplyBorderSetters(tableStyle);
					}
					else if (cellBorders.GetRight() == null && !BorderSpec.IsAbsentOrVisible(tableBorders.PreviousRight))
					{
						cellBorders.SetRight(tableBorders.PreviousRight);
						cellBorders.AddBorderSetters(cellStyle);
					}
				}
				else
				{
					if (tableBorders.Left != null && cellBorders.GetLeft() != null)
					{
						tableBorders.Left = null;
						tableBorders.ApplyBorderSetters(tableStyle);
					}
					else if (cellBorders.GetLeft() == null && !BorderSpec.IsAbsentOrVisible(tableBorders.PreviousLeft))
					{
						cellBorders.SetLeft(tableBorders.PreviousLeft);
						cellBorders.AddBorderSetters(cellStyle);
					}
				}
			}

			if (previousRow == null)
			{
				if (tableBorders != null)
				{
					if (tableBorders.Top != null && cellBorders.GetTop() != null)
					{
						tableBorders.Top = null;
						tableBorders.ApplyBorderSetters(tableStyle);
					}
					else if (cellBorders.GetTop() == null && !BorderSpec.IsAbsentOrVisible(tableBorders.PreviousTop))
					{
						cellBorders.SetTop(tableBorders.PreviousTop);
						cellBorders.AddBorderSetters(cellStyle);
					}
				}
			}
			else
			{
				// The cell above is found by grid column, so a cell above that spans columns is
				// matched too; the top and bottom edges are reconciled the same way as the side
				// edges.
				cellAbove = FindCellAtColumn(previousRow, columnIndex);

				if (cellAbove != null)
				{
					neighbourStyle = cellAbove.Style as ResolvedStyle;

					if (neighbourStyle != null && neighbourStyle.CellBorders != null)
					{
						cellBorders.ApplySideSetters(cellStyle, Side.Top);

						if (!BorderSpec.IsAbsentOrVisible(neighbourStyle.CellBorders.GetBottom()) && !BorderSpec.IsAbsentOrVisible(cellBorders.GetTop()))
						{
							if (BorderSpec.Compare(neighbourStyle.CellBorders.GetBottom(), cellBorders.GetTop()) == 1)
							{
								cellAbove.BorderThickness = new Thickness(cellAbove.BorderThickness.Left, cellAbove.BorderThickness.Top, cellAbove.BorderThickness.Right, 0.0);
							}
							else if (cellBorders.GetTop() != null)
							{
								cellBorders.SetTop(null);
								cellBorders.AddBorderSetters(cellStyle);

								// After this cell drops its top, the cells of the previous row
								// taken at the columns this cell spans may get the inside
								// horizontal as their bottom.
								if (tableBorders != null && !BorderSpec.IsAbsentOrVisible(tableBorders.InsideHorizontal))
								{
									ApplySpannedBottomBorder(cellStyle, columnIndex, previousRow, tableBorders);
								}
							}
						}
						else if (cellBorders.GetTop() == null && BorderSpec.IsAbsentOrVisible(neighbourStyle.CellBorders.GetBottom()) && tableBorders != null && !BorderSpec.IsAbsentOrVisible(tableBorders.InsideHorizontal))
						{
							cellBorders.SetTop(tableBorders.InsideHorizontal);
							cellBorders.AddBorderSetters(cellStyle);
						}
					}
				}
			}

			// Last row: outer bottom handover, same rule as the outer sides.
			if (isLastRow && tableBorders != null)
			{
				if (tableBorders.Bottom != null && cellBorders.GetBottom() != null)
				{
					tableBorders.Bottom = null;
					tableBorders.ApplyBorderSetters(tableStyle);
				}
				else if (cellBorders.GetBottom() == null && !BorderSpec.IsAbsentOrVisible(tableBorders.PreviousBottom))
				{
					cellBorders.SetBottom(tableBorders.PreviousBottom);
					cellBorders.AddBorderSetters(cellStyle);
				}
			}
		}

		/// <summary>
		/// Walks the row adding up ColumnSpan to find the cell covering a grid column. With spans 2
		/// and 1, column 1 falls inside the first cell (columns 0 to 1) and column 2 is the second
		/// cell; a column past the last cell gives null.
		/// </summary>
		private static TableCell FindCellAtColumn(TableRow row, int columnIndex)
		{
			int index = 0;
			TableCell found = null;

			foreach (var cell in row.Cells)
			{
				if (index == columnIndex)
				{
					found = cell;
					break;
				}

				if (cell.ColumnSpan > 1 && columnIndex >= index && columnIndex < index + cell.ColumnSpan)
				{
					found = cell;
					break;
				}

				// index is the first column of the next cell.
				index += cell.ColumnSpan;
			}

			return found;
		}

		/// <summary>
		/// Does nothing unless the style spans more than one column. For each covered column it
		/// takes the cell at that position in row.Cells, skipping positions past the end. Cells
		/// with no ResolvedStyle, no borders or a bottom of their own are also skipped.
		/// </summary>
		private static void ApplySpannedBottomBorder(ResolvedStyle style, int columnIndex, TableRow row, BorderStateSet borders)
		{
			ElementSetter spanSetter = style.FindSetter<TableCell>(TableCell.ColumnSpanProperty);

			if (spanSetter == null)
				return;

			int span = (int)spanSetter.Value;

			if (span <= 1)
				return;

			for (int column = columnIndex; column < columnIndex + span; column++)
			{
				if (column >= row.Cells.Count)
					continue;

				TableCell cell = row.Cells[column];
				ResolvedStyle cellStyle = cell.Style as ResolvedStyle;

				if (cellStyle == null || cellStyle.CellBorders == null || cellStyle.CellBorders.GetBottom() != null)
					continue;

				// Only the bottom width changes; the brush is set only when the cell has none, so
				// an existing brush on other sides is kept.
				cell.BorderThickness = new Thickness(cell.BorderThickness.Left, cell.BorderThickness.Top, cell.BorderThickness.Right, borders.InsideHorizontal.Width);
				if (cell.BorderBrush == null)
				{
					cell.BorderBrush = borders.InsideHorizontal.Brush;
				}
			}
		}
	}
}
