using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;

using App.Documents;
using App.PictureConversion;
using App.Shapes;
using DocumentBorders;

using TableCell = System.Windows.Documents.TableCell;
using TableRow = System.Windows.Documents.TableRow;
using TableRowCollection = System.Windows.Documents.TableRowCollection;
using WordTableCell = DocumentFormat.OpenXml.Wordprocessing.TableCell;
using WordTableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;

namespace DocumentBorders2
{
	internal static class TableRowConverter
	{
		/// <summary>
		/// Builds one on-screen row from a Word row and appends it to rows. The row's style is its
		/// w:trPr merged over the table style; each cell is converted at its grid column, which
		/// w:gridBefore and every cell's w:gridSpan move on.
		/// </summary>
		public static TableRow ConvertRow(WordTableRow source, TableRow previousRow, TableRowCollection rows, ResolvedStyle tableStyle, ResolvedStyle context, TableStyleOptions options, DocxDocumentLoader loader)
		{
			TableRowProperties properties = source.TableRowProperties;
			ResolvedStyle rowStyle = (properties == null) ? tableStyle : ResolvedStyle.MergeStyles(tableStyle, BuildRowStyle(properties), loader);

			TableRow row = new TableRow();
			rows.Add(row);

			GridBefore gridBefore = (properties == null) ? null : properties.GetFirstChild<GridBefore>();
			int columnIndex = (gridBefore != null && gridBefore.Val != null) ? gridBefore.Val.Value : 0;
			TableCell previousCell = null;
			foreach (WordTableCell cell in source.Elements<WordTableCell>())
			{
				previousCell = TableCellConverter.ConvertCell(columnIndex, cell, previousRow, previousCell, row.Cells, rowStyle, tableStyle, options, loader);
				GridSpan span = (cell.TableCellProperties == null) ? null : cell.TableCellProperties.GridSpan;
				columnIndex += (span != null && span.Val != null && span.Val.Value > 1) ? span.Val.Value : 1;
			}

			row.Style = rowStyle;
			return row;
		}

		public static ResolvedStyle BuildConditionalRowStyle(TableStyleConditionalFormattingTableRowProperties properties)
		{
			return BuildRowStyle(properties);
		}

		/// <summary>
		/// Turns w:trPr, or the row part of a table style, into a table-type style: the row height
		/// (kept as the cell properties' row height, which AlignCellContent pads the row to), cell
		/// spacing, justification and the w:cnfStyle flags, which the cells of the row read as the
		/// table-level flags.
		/// </summary>
		private static ResolvedStyle BuildRowStyle(OpenXmlCompositeElement properties)
		{
			ResolvedStyle style = new ResolvedStyle(properties);
			style.StyleType = StyleValues.Table;

			// Twentieths of a point; an "auto" rule leaves the height to the content.
			TableRowHeight height = properties.GetFirstChild<TableRowHeight>();
			if (height != null && height.Val != null && (height.HeightType == null || height.HeightType.Value != HeightRuleValues.Auto))
			{
				style.CellProperties.SetRowHeight(height.Val.Value / 20.0 * ColorHelper.GetPointFactor());
			}

			TableCellSpacing spacing = properties.GetFirstChild<TableCellSpacing>();
			if (spacing != null)
			{
				TableConverter.ApplyCellSpacing(style, spacing);
			}

			TableJustification justification = properties.GetFirstChild<TableJustification>();
			if (justification != null)
			{
				TableConverter.ApplyTableJustification(style, justification);
			}

			ConditionalFormatStyle conditionalFormat = properties.GetFirstChild<ConditionalFormatStyle>();
			if (conditionalFormat != null)
			{
				style.ConditionalFormat = new ConditionalFormatFlags(conditionalFormat);
			}

			return style;
		}
	}
}
