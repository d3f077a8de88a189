/*
 * Turns WordprocessingML tables into WPF flow-document tables and builds the ResolvedStyle objects
 * that carry their formatting. ConvertTable walks a source table's children in document order.
 * Table properties become a direct style through BuildDirectTableStyle and are merged into a
 * running style context. The grid becomes TableColumn entries, and each row goes to
 * TableRowConverter along with the row converted before it. The style helpers turn dxa widths
 * (twentieths of a point) into values scaled by ColorHelper.GetPointFactor and add them to the
 * style as setters, while BuildConditionalStyle merges the table-style overrides selected by a
 * cell's conditional flags and the table look. A static style name shared by every instance names
 * the table style that ConvertTable starts from, and each instance keeps its own list of converted
 * tables and a one-shot flag that asks for vertically merged cells to be collapsed.
 */
using App.Documents;
using App.FlowLists;
using App.PictureConversion;
using DocumentBorders;
using DocumentBorders2;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Documents;
using Table = System.Windows.Documents.Table;
using TableCell = System.Windows.Documents.TableCell;
using TableRow = System.Windows.Documents.TableRow;
using TextAlignment = System.Windows.TextAlignment;
using WordStyle = DocumentFormat.OpenXml.Wordprocessing.Style;
using WordTable = DocumentFormat.OpenXml.Wordprocessing.Table;
using WordTableRow = DocumentFormat.OpenXml.Wordprocessing.TableRow;

namespace App.Shapes
{
    /// <summary>
    /// Instances hold per-conversion state, namely the converted tables and the vertical-merge
    /// switch. The current style name is static, so it is shared by all instances.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Impossible to reduce the number of types to which it is coupled.")]
    internal sealed class TableConverter
    {
        /// <summary>
        /// ConvertTable reads this to look up the starting table style, and ResetState sets it back
        /// to null. Because it is static, a change made through one instance is seen by every other
        /// one.
        /// </summary>
        private static string currentStyleName;
        /// <summary>
        /// When true, ConvertTable collapses vertically merged cells after building the rows.
        /// MergeVerticalCells sets it back to false, so it has to be set again before each table
        /// that needs merging.
        /// </summary>
        private bool mergeVerticalCells;
        /// <summary>
        /// ConvertTable appends every table it builds, in conversion order, and ResetState empties
        /// the list.
        /// </summary>
        private List<Table> tables = new List<Table>();

        public TableConverter()
        {
        }

        public static string GetCurrentStyleName()
        {
            return currentStyleName;
        }

        public static void SetCurrentStyleName(string styleName)
        {
            // Static, so this changes the style used by ConvertTable on every instance.
            TableConverter.currentStyleName = styleName;
        }

        public bool GetMergeVerticalCells()
        {
            return mergeVerticalCells;
        }

        public void SetMergeVerticalCells(bool value)
        {
            mergeVerticalCells = value;
        }

        public List<Table> GetTables()
        {
            // Returns the live list rather than a copy, so callers see later additions and the
            // clearing done by ResetState.
            return tables;
        }

        /// <summary>
        /// Builds a style from a named style's table properties. Each property that is present adds
        /// setters, and absent ones leave the style untouched. Unlike BuildDirectTableStyle, it
        /// reads no table look and links no base style.
        /// </summary>
        public static ResolvedStyle BuildTableStyle(StyleTableProperties properties, DocxDocumentLoader loader)
        {
            ResolvedStyle tableStyle = new ResolvedStyle(properties);
            // Read once and passed to the border, margin and indentation helpers, which place
            // start/end and indentation values on the left or right depending on it.
            FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();
            if (properties.Shading != null)
            {
                tableStyle.ApplyShading(properties.Shading, loader);
            }
            if (properties.TableBorders != null)
            {
                tableStyle.ApplyTableBorders(properties.TableBorders, flowDirection, loader);
            }
            if (properties.TableCellMarginDefault != null)
            {
                ApplyCellMargins(tableStyle, properties.TableCellMarginDefault, flowDirection);
            }
            if (properties.TableCellSpacing != null)
            {
                ApplyCellSpacing(tableStyle, properties.TableCellSpacing);
            }
            if (properties.TableIndentation != null)
            {
                ApplyTableIndentation(tableStyle, properties.TableIndentation, flowDirection);
            }
            if (properties.TableJustification != null)
            {
                ApplyTableJustification(tableStyle, properties.TableJustification);
            }
            return tableStyle;
        }

        /// <summary>
        /// Builds the style written directly on a table from its table properties. The same
        /// property helpers as BuildTableStyle are applied in the same order, then the look bits
        /// are parsed and the named base style is linked.
        /// </summary>
        public static ResolvedStyle BuildDirectTableStyle(TableProperties properties, out ushort look, DocxDocumentLoader loader)
        {
            ResolvedStyle tableStyle = new ResolvedStyle(properties);
            // Defaults to Table and is replaced below by the type of a referenced base style when
            // the loader can resolve one.
            tableStyle.StyleType = StyleValues.Table;
            FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();
            // The out value must be assigned on every path. It stays 0 when the properties have no
            // TableLook, so callers then get options with no bits set.
            look = 0;
            if (properties.Shading != null)
            {
                tableStyle.ApplyShading(properties.Shading, loader);
            }
            if (properties.TableBorders != null)
            {
                tableStyle.ApplyTableBorders(properties.TableBorders, flowDirection, loader);
            }
            if (properties.TableCellMarginDefault != null)
            {
                ApplyCellMargins(tableStyle, properties.TableCellMarginDefault, flowDirection);
            }
            if (properties.TableCellSpacing != null)
            {
                ApplyCellSpacing(tableStyle, properties.TableCellSpacing);
            }
            if (properties.TableIndentation != null)
            {
                ApplyTableIndentation(tableStyle, properties.TableIndentation, flowDirection);
            }
            if (properties.TableJustification != null)
            {
                ApplyTableJustification(tableStyle, properties.TableJustification);
            }
            if (properties.TableLook != null)
            {
                look = ParseTableLook(properties.TableLook);
            }
            // The referenced style is linked only when the loader finds it. For an unknown style
            // id, StyleId, StyleType and BasedOn are left as they were and no error is raised.
            if (properties.TableStyle != null && properties.TableStyle.Val != null)
            {
                ResolvedStyle baseStyle = loader.GetStyle(properties.TableStyle.Val.Value);
                if (baseStyle != null)
                {
                    tableStyle.StyleId = properties.TableStyle.Val.Value;
                    tableStyle.StyleType = baseStyle.StyleType;
                    tableStyle.BasedOn = baseStyle;
                }
            }
            return tableStyle;
        }

        /// <summary>
        /// Returns null when the named style cannot be found or has no style element to search.
        /// Otherwise it gathers the table-style overrides chosen by the cell's conditional format,
        /// keeping only those the table look allows. They are merged in a fixed order: first/last
        /// row, first/last column, vertical bands, horizontal bands, then the four corner cells.
        /// MergeStyles always receives the accumulated style first and the new override second.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static ResolvedStyle BuildConditionalStyle(ConditionalFormatStyle conditionalFormat, string styleName, TableStyleOptions options, ConditionalFormatFlags tableFlags, DocxDocumentLoader loader)
        {
            ResolvedStyle namedStyle = loader.GetStyle(styleName);
            if (namedStyle == null || namedStyle.WordStyle == null)
            {
                return null;
            }
            // The resolved style's WordStyle is a properties element, and its parent is expected
            // to be the Word style element that holds the override children GetTableStyleOverride
            // searches. Any other parent gives null.
            WordStyle style = namedStyle.WordStyle.Parent as WordStyle;
            if (style == null)
            {
                return null;
            }

            ResolvedStyle conditionalStyle = null;
            // Wraps the cell or row conditional format so that each condition can be tested
            // separately below.
            ConditionalFormatFlags flags = new ConditionalFormatFlags(conditionalFormat);

            if (flags.HasFirstRow() && options.IsFirstRowApplied)
            {
                conditionalStyle = GetTableStyleOverride(style, TableStyleOverrideValues.FirstRow, loader);
            }
            if (flags.HasLastRow() && options.IsLastRowApplied)
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.LastRow, loader), loader);
            }
            if (flags.HasFirstColumn() && options.IsFirstColumnApplied)
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.FirstColumn, loader), loader);
            }
            if (flags.HasLastColumn() && options.IsLastColumnApplied)
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.LastColumn, loader), loader);
            }
            // Vertical bands are skipped when the look turns off column banding. If row banding is
            // also off and the merged style has a left or right cell border, ApplyBanding is
            // called with false. Throughout this method, false goes with left/right borders and
            // true with top/bottom borders.
            if (flags.HasOddVerticalBand() && !options.IsColumnBandingSkipped)
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.Band1Vertical, loader), loader);
                if (conditionalStyle.CellBorders != null && options.IsRowBandingSkipped
                    && (conditionalStyle.CellBorders.GetLeft() != null || conditionalStyle.CellBorders.GetRight() != null))
                {
                    conditionalStyle.CellBorders.ApplyBanding(false, conditionalStyle);
                }
            }
            if (flags.HasEvenVerticalBand() && !options.IsColumnBandingSkipped)
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.Band2Vertical, loader), loader);
                if (conditionalStyle.CellBorders != null && options.IsRowBandingSkipped
                    && (conditionalStyle.CellBorders.GetLeft() != null || conditionalStyle.CellBorders.GetRight() != null))
                {
                    conditionalStyle.CellBorders.ApplyBanding(false, conditionalStyle);
                }
            }
            // The horizontal band counterpart: it is skipped when row banding is off, and it calls
            // ApplyBanding with true when column banding is off and a top or bottom cell border is
            // present.
            if (flags.HasOddHorizontalBand() && !options.IsRowBandingSkipped)
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.Band1Horizontal, loader), loader);
                if (conditionalStyle.CellBorders != null && options.IsColumnBandingSkipped
                    && (conditionalStyle.CellBorders.GetTop() != null || conditionalStyle.CellBorders.GetBottom() != null))
                {
                    conditionalStyle.CellBorders.ApplyBanding(true, conditionalStyle);
                }
            }
            if (flags.HasEvenHorizontalBand() && !options.IsRowBandingSkipped)
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.Band2Horizontal, loader), loader);
                if (conditionalStyle.CellBorders != null && options.IsColumnBandingSkipped
                    && (conditionalStyle.CellBorders.GetTop() != null || conditionalStyle.CellBorders.GetBottom() != null))
                {
                    conditionalStyle.CellBorders.ApplyBanding(true, conditionalStyle);
                }
            }
            // The corner overrides ignore the table look. They are merged whenever their flag is
            // set, as long as the style defines them.
            if (flags.HasFirstRowLastColumn())
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.NorthEastCell, loader), loader);
            }
            if (flags.HasFirstRowFirstColumn())
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.NorthWestCell, loader), loader);
            }
            if (flags.HasLastRowLastColumn())
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.SouthEastCell, loader), loader);
            }
            if (flags.HasLastRowFirstColumn())
            {
                conditionalStyle = ResolvedStyle.MergeStyles(conditionalStyle, GetTableStyleOverride(style, TableStyleOverrideValues.SouthWestCell, loader), loader);
            }

            // Flags that select no override, or only one the style does not define, give no
            // conditional style.
            if (conditionalStyle == null)
            {
                return null;
            }

            // tableFlags is optional. When it is supplied and the result has cell borders, a first
            // or last row with column banding off triggers horizontal banding, and a first or last
            // column with row banding off triggers vertical banding. This can repeat an
            // ApplyBanding call already made in the band branches above.
            if (tableFlags != null && conditionalStyle.CellBorders != null)
            {
                if (options.IsColumnBandingSkipped && (tableFlags.HasFirstRow() || tableFlags.HasLastRow())
                    && (conditionalStyle.CellBorders.GetTop() != null || conditionalStyle.CellBorders.GetBottom() != null))
                {
                    conditionalStyle.CellBorders.ApplyBanding(true, conditionalStyle);
                }
                if (options.IsRowBandingSkipped && (tableFlags.HasFirstColumn() || tableFlags.HasLastColumn())
                    && (conditionalStyle.CellBorders.GetLeft() != null || conditionalStyle.CellBorders.GetRight() != null))
                {
                    conditionalStyle.CellBorders.ApplyBanding(false, conditionalStyle);
                }
            }

            // The flags that produced the style are stored on it before it is returned.
            conditionalStyle.ConditionalFormat = flags;
            return conditionalStyle;
        }

        /// <summary>
        /// Adds a Table.CellSpacing setter. Only dxa or untyped widths are used. For example, 40
        /// dxa becomes 40 / 20 = 2 points before the point factor is applied. A missing, zero or
        /// negative width adds nothing.
        /// </summary>
        public static void ApplyCellSpacing(ResolvedStyle style, TableCellSpacing spacing)
        {
            if (spacing.Width == null || !spacing.Width.HasValue)
            {
                return;
            }
            if (spacing.Type != null && spacing.Type.Value != TableWidthUnitValues.Dxa)
            {
                return;
            }
            double width = ColorHelper.ParseDouble((string)spacing.Width) / 20.0 * ColorHelper.GetPointFactor();
            if (width > 0.0)
            {
                // The setter is tagged with TableCellSpacing as its value type, alongside the
                // target element Table.
                style.Setters.Add(ElementSetter.Create<Table, TableCellSpacing>(Table.CellSpacingProperty, width));
            }
        }

        /// <summary>
        /// Collects all six possible margin sides into one Thickness and adds a single
        /// Block.MarginProperty setter for TableCell. Sides are read in the order left, start, top,
        /// right, end, bottom, so a later side overwrites an earlier one that maps to the same
        /// edge. Only dxa or untyped widths count.
        /// </summary>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Impossible to reduce the complexity, this code is easy to understand.")]
        public static void ApplyCellMargins(ResolvedStyle style, TableCellMarginDefault margins, FlowDirection flowDirection)
        {
            // Used only to test whether any side was read. A side written twice counts twice,
            // which does no harm.
            int sidesRead = 0;
            // Edges that no element sets stay 0 in the setter, so a style that gives only a top
            // margin also sets left, right and bottom to 0.
            Thickness margin = new Thickness(0);

            TableCellLeftMargin leftMargin = margins.TableCellLeftMargin;
            if (leftMargin != null && leftMargin.Width != null && leftMargin.Width.HasValue
                && (leftMargin.Type == null || leftMargin.Type.Value == TableWidthValues.Dxa))
            {
                // Both the left and right margins pass through a short cast and a division by
                // 20, so 115 dxa gives 5.75 points.
                margin.Left = (short)leftMargin.Width / 20.0 * ColorHelper.GetPointFactor();
                sidesRead++;
            }

            // Start and end margins depend on direction. In right-to-left flow, start maps to the
            // right side and end maps to the left side. A start or end margin wins over a left or
            // right margin for the same side.
            StartMargin startMargin = margins.StartMargin;
            if (startMargin != null && startMargin.Width != null && startMargin.Width.HasValue
                && (startMargin.Type == null || startMargin.Type.Value == TableWidthUnitValues.Dxa))
            {
                // Start, end, top and bottom widths are parsed from their string form with
                // ColorHelper.ParseDouble, while left and right are cast to short.
                double width = ColorHelper.ParseDouble((string)startMargin.Width) / 20.0 * ColorHelper.GetPointFactor();
                if (flowDirection != FlowDirection.LeftToRight)
                {
                    margin.Right = width;
                }
                else
                {
                    margin.Left = width;
                }
                sidesRead++;
            }

            TopMargin topMargin = margins.TopMargin;
            if (topMargin != null && topMargin.Width != null && topMargin.Width.HasValue
                && (topMargin.Type == null || topMargin.Type.Value == TableWidthUnitValues.Dxa))
            {
                margin.Top = ColorHelper.ParseDouble((string)topMargin.Width) / 20.0 * ColorHelper.GetPointFactor();
                sidesRead++;
            }

            TableCellRightMargin rightMargin = margins.TableCellRightMargin;
            // In any flow other than left-to-right, the right margin is skipped as soon as a
            // StartMargin element exists. This happens even when that start margin had no usable
            // width, and in that case the right edge stays 0.
            if (rightMargin != null && (flowDirection == FlowDirection.LeftToRight || startMargin == null) && rightMargin.Width != null && rightMargin.Width.HasValue
                && (rightMargin.Type == null || rightMargin.Type.Value == TableWidthValues.Dxa))
            {
                margin.Right = (short)rightMargin.Width / 20.0 * ColorHelper.GetPointFactor();
                sidesRead++;
            }

            EndMargin endMargin = margins.EndMargin;
            if (endMargin != null && endMargin.Width != null && endMargin.Width.HasValue
                && (endMargin.Type == null || endMargin.Type.Value == TableWidthUnitValues.Dxa))
            {
                double width = ColorHelper.ParseDouble((string)endMargin.Width) / 20.0 * ColorHelper.GetPointFactor();
                if (flowDirection != FlowDirection.LeftToRight)
                {
                    margin.Left = width;
                }
                else
                {
                    margin.Right = width;
                }
                sidesRead++;
            }

            BottomMargin bottomMargin = margins.BottomMargin;
            if (bottomMargin != null && bottomMargin.Width != null && bottomMargin.Width.HasValue
                && (bottomMargin.Type == null || bottomMargin.Type.Value == TableWidthUnitValues.Dxa))
            {
                margin.Bottom = ColorHelper.ParseDouble((string)bottomMargin.Width) / 20.0 * ColorHelper.GetPointFactor();
                sidesRead++;
            }

            // When no side was read, no setter is added, so margins coming from other styles are
            // left in place.
            if (sidesRead != 0)
            {
                style.Setters.Add(ElementSetter.Create<TableCell, TableCellMarginDefault>(Block.MarginProperty, margin));
            }
        }

        /// <summary>
        /// Adds a TextAlignment setter for the Table. Center and right map directly. Every other
        /// justification value, including start, end and both, becomes Left whatever the flow
        /// direction. A missing value adds nothing.
        /// </summary>
        public static void ApplyTableJustification(ResolvedStyle style, TableJustification justification)
        {
            if (justification.Val == null)
            {
                return;
            }
            TextAlignment horizontalAlignment = TextAlignment.Left;
            switch (justification.Val.Value)
            {
                case TableRowAlignmentValues.Center:
                    horizontalAlignment = TextAlignment.Center;
                    break;

                case TableRowAlignmentValues.Right:
                    horizontalAlignment = TextAlignment.Right;
                    break;
            }
            style.Setters.Add(ElementSetter.Create<Table>(Block.TextAlignmentProperty, horizontalAlignment));
        }

        /// <summary>
        /// Turns a table indentation into a Table margin on the leading edge: the left edge for
        /// left-to-right flow, the right edge for right-to-left flow. Any other flow direction adds
        /// nothing. For example, 720 dxa gives 36 points before the point factor is applied.
        /// </summary>
        public static void ApplyTableIndentation(ResolvedStyle style, TableIndentation indentation, FlowDirection flowDirection)
        {
            if (indentation.Width == null || !indentation.Width.HasValue)
            {
                return;
            }
            if (indentation.Type != null && indentation.Type.Value != TableWidthUnitValues.Dxa)
            {
                return;
            }
            // Negative indentations are ignored. Zero passes and produces a zero margin.
            if ((int)indentation.Width < 0)
            {
                return;
            }

            Thickness margin = new Thickness(0);
            switch (flowDirection)
            {
                case FlowDirection.LeftToRight:
                    margin.Left = (int)indentation.Width / 20.0 * ColorHelper.GetPointFactor();
                    break;

                case FlowDirection.RightToLeft:
                    margin.Right = (int)indentation.Width / 20.0 * ColorHelper.GetPointFactor();
                    break;

                default:
                    return;
            }

            // If a Table margin setter already exists, the indentation is added to its thickness
            // instead of replacing it.
            ElementSetter setter = style.FindSetter<Table>(Block.MarginProperty);
            if (setter == null)
            {
                style.Setters.Add(ElementSetter.Create<Table, TableIndentation>(Block.MarginProperty, margin));
                return;
            }

            // isShared is true when the existing margin setter came from something other than an
            // indentation, and AddThickness receives this to decide how to combine the two.
            bool isShared = setter.ValueType != typeof(TableIndentation);
            // A sealed setter cannot be changed, so it is swapped for the setter AddThickness
            // returns. An unsealed setter is changed in place and the return value is not used.
            if (setter.IsSealed)
            {
                style.Setters.Remove(setter);
                style.Setters.Add(setter.AddThickness(margin, isShared));
            }
            else
            {
                setter.AddThickness(margin, isShared);
            }
        }

        /// <summary>
        /// Fills rows up to their requested height by adding padding to their cells. Only the first
        /// row group is visited. Rows with no ResolvedStyle, no row height, or a measured height
        /// already at or above the requested height are left as they are.
        /// </summary>
        public static void AlignCellContent(Table table, DocxDocumentLoader loader)
        {
            foreach (TableRow tableRow in table.RowGroups[0].Rows)
            {
                ResolvedStyle rowStyle = tableRow.Style as ResolvedStyle;
                if (rowStyle == null)
                {
                    continue;
                }
                double? rowHeight = rowStyle.CellProperties.GetRowHeight();
                if (!rowHeight.HasValue)
                {
                    continue;
                }

                // The row's height is taken from the second rectangle the loader's text measurer
                // returns for it.
                ListHelpers.Pair<Rect, Rect> bounds = loader.GetTextMeasurer().GetElementBounds(null, tableRow, false);
                double val = bounds.Second.Height;
                if (val >= rowStyle.CellProperties.GetRowHeight().Value)
                {
                    continue;
                }

                // val becomes the missing height. For example, a requested height of 30 with a
                // measured height of 20 gives a gap of 10, and halfGap is 5.
                val = rowStyle.CellProperties.GetRowHeight().Value - val;
                double halfGap = val / 2.0;
                // The page's vertical alignment is cast to a table alignment and used for cells
                // that do not set their own.
                TableVerticalAlignmentValues defaultAlignment = (TableVerticalAlignmentValues)loader.GetPageSettings().GetVerticalAlignment();

                foreach (TableCell cell in tableRow.Cells)
                {
                    TableVerticalAlignmentValues tableVerticalAlignmentValues = defaultAlignment;
                    ResolvedStyle cellStyle = cell.Style as ResolvedStyle;
                    if (cellStyle != null && cellStyle.CellProperties.GetVerticalAlignment() != null)
                    {
                        tableVerticalAlignmentValues = cellStyle.CellProperties.GetVerticalAlignment().Value;
                    }

                    Thickness padding = cell.Padding;
                    Thickness borderThickness = cell.BorderThickness;
                    // The gap is added to the existing padding. Top alignment puts the whole gap
                    // plus both border widths at the bottom, and bottom alignment puts it at the
                    // top. Anything else splits it: with the gap of 10 and borders of 1, a
                    // centered cell gains 6 at the top and 6 at the bottom.
                    switch (tableVerticalAlignmentValues)
                    {
                        case TableVerticalAlignmentValues.Top:
                            cell.Padding = new Thickness(padding.Left, padding.Top, padding.Right, padding.Bottom + val + borderThickness.Top + borderThickness.Bottom);
                            break;

                        case TableVerticalAlignmentValues.Bottom:
                            cell.Padding = new Thickness(padding.Left, padding.Top + val + borderThickness.Top + borderThickness.Bottom, padding.Right, padding.Bottom);
                            break;

                        default:
                            cell.Padding = new Thickness(padding.Left, padding.Top + halfGap + borderThickness.Top, padding.Right, padding.Bottom + halfGap + borderThickness.Bottom);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// When the table look carries a hex value, that value alone is used and the individual
        /// attributes are ignored. For example, 04A0 parses to 1184. A value that cannot be parsed
        /// or does not fit in 16 bits leaves 0, because all three conversion exceptions are
        /// swallowed.
        /// </summary>
        public static ushort ParseTableLook(TableLook tableLook)
        {
            ushort look = 0;
            if (tableLook.Val != null && tableLook.Val.HasValue)
            {
                try
                {
                    look = Convert.ToUInt16(tableLook.Val.Value, 16);
                }
                catch (ArgumentException)
                {
                }
                catch (FormatException)
                {
                }
                catch (OverflowException)
                {
                }
            }
            else
            {
                // Without a hex value, each attribute that is present and true sets its bit. The
                // two no-banding attributes set bits that turn banding off rather than on.
                if (tableLook.FirstRow != null && tableLook.FirstRow.Value)
                {
                    look |= TableStyleOptions.ApplyFirstRow;
                }
                if (tableLook.LastRow != null && tableLook.LastRow.Value)
                {
                    look |= TableStyleOptions.ApplyLastRow;
                }
                if (tableLook.FirstColumn != null && tableLook.FirstColumn.Value)
                {
                    look |= TableStyleOptions.ApplyFirstColumn;
                }
                if (tableLook.LastColumn != null && tableLook.LastColumn.Value)
                {
                    look |= TableStyleOptions.ApplyLastColumn;
                }
                if (tableLook.NoHorizontalBand != null && tableLook.NoHorizontalBand.Value)
                {
                    look |= TableStyleOptions.DoNotApplyRowBanding;
                }
                if (tableLook.NoVerticalBand != null && tableLook.NoVerticalBand.Value)
                {
                    look |= TableStyleOptions.DoNotApplyColumnBanding;
                }
            }
            return look;
        }

        /// <summary>
        /// Clears the static style name, which every instance sees, and this instance's table list.
        /// The vertical-merge flag is not changed.
        /// </summary>
        public void ResetState()
        {
            SetCurrentStyleName(null);
            tables.Clear();
        }

        /// <summary>
        /// Converts one Word table and appends it both to blocks and to the tables list. The style
        /// context starts from the current style name, and parentStyle is merged in as the first
        /// argument of MergeStyles. Each table-properties element then merges its direct style into
        /// the context and replaces the look options.
        /// </summary>
        public void ConvertTable(WordTable source, BlockCollection blocks, ResolvedStyle parentStyle, DocxDocumentLoader loader)
        {
            ResolvedStyle context = loader.GetStyle(GetCurrentStyleName());
            if (parentStyle != null)
            {
                context = ResolvedStyle.MergeStyles(parentStyle, context, loader);
            }
            Table table = new Table();
            // Cell spacing starts at 0, so only a cell spacing setter from a style can give the
            // table any spacing.
            table.CellSpacing = 0;
            table.RowGroups.Add(new TableRowGroup());
            TableRow tableRow = null;
            // This stays null until a table-properties element is seen, so rows that come before
            // one, or tables without one, are converted with null options.
            TableStyleOptions options = null;
            foreach (OpenXmlElement openXmlElement in source.Elements())
            {
                TableProperties tableProperties = openXmlElement as TableProperties;
                if (tableProperties != null)
                {
                    ushort look = 0;
                    context = ResolvedStyle.MergeStyles(context, BuildDirectTableStyle(tableProperties, out look, loader), loader);
                    options = new TableStyleOptions(look);
                    continue;
                }

                TableGrid tableGrid = openXmlElement as TableGrid;
                if (tableGrid != null)
                {
                    AddGridColumns(tableGrid, table);
                    continue;
                }

                WordTableRow wordRow = openXmlElement as WordTableRow;
                if (wordRow != null)
                {
                    // Each row is converted with the row produced just before it, and the result
                    // becomes the previous row for the next one. Children other than properties,
                    // grid and rows are ignored.
                    tableRow = TableRowConverter.ConvertRow(wordRow, tableRow, table.RowGroups[0].Rows, (context != null) ? context.FindAncestorOfType<Table>(true) : null, context, options, loader);
                }
            }

            if (context != null)
            {
                table.Style = (System.Windows.Style)context.FindAncestorOfType<TableCell>(false).FindAncestorOfType<FrameworkContentElement>(false);
            }
            // The flag is reset inside MergeVerticalCells, so it affects only this table.
            if (GetMergeVerticalCells())
            {
                MergeVerticalCells(table);
            }

            Thickness borderThickness = table.BorderThickness;
            // A zero bottom border is replaced by BorderSpec.Tolerance. The other three sides keep
            // their values.
            if (borderThickness.Bottom == 0.0)
            {
                table.BorderThickness = new Thickness(borderThickness.Left, borderThickness.Top, borderThickness.Right, BorderSpec.Tolerance);
            }

            tables.Add(table);
            blocks.Add(table);
        }

        /// <summary>
        /// Adds one TableColumn for each grid column, in order, and skips other child elements. A
        /// width of 2880 dxa gives 144 points before the point factor. A column without a width
        /// keeps the default WPF width.
        /// </summary>
        private static void AddGridColumns(TableGrid grid, Table table)
        {
            foreach (OpenXmlElement openXmlElement in grid.Elements())
            {
                GridColumn gridColumn = openXmlElement as GridColumn;
                if (gridColumn == null)
                {
                    continue;
                }

                TableColumn tableColumn = new TableColumn();
                if (gridColumn.Width != null && gridColumn.Width.HasValue)
                {
                    tableColumn.Width = new GridLength(ColorHelper.ParseDouble(gridColumn.Width.Value) / 20.0 * ColorHelper.GetPointFactor());
                }
                table.Columns.Add(tableColumn);
            }
        }

        /// <summary>
        /// Returns a style built from the first override of the requested type in the Word style,
        /// or null when there is none. Paragraph, run, table, row and cell properties are folded
        /// in, in that order. Table properties are applied directly, and the others are merged
        /// through MergeStyles.
        /// </summary>
        private static ResolvedStyle GetTableStyleOverride(WordStyle style, TableStyleOverrideValues overrideType, DocxDocumentLoader loader)
        {
            foreach (OpenXmlElement openXmlElement in style.Elements())
            {
                TableStyleProperties tableStyleProperties = openXmlElement as TableStyleProperties;
                if (tableStyleProperties == null || tableStyleProperties.Type == null || tableStyleProperties.Type.Value != overrideType)
                {
                    continue;
                }

                ResolvedStyle overrideStyle = new ResolvedStyle(tableStyleProperties);
                if (tableStyleProperties.StyleParagraphProperties != null)
                {
                    overrideStyle = ResolvedStyle.MergeStyles(overrideStyle, ParagraphConverter.BuildStyleFromStyleProperties(tableStyleProperties.StyleParagraphProperties, loader), loader);
                }
                if (tableStyleProperties.RunPropertiesBaseStyle != null)
                {
                    overrideStyle = ResolvedStyle.MergeStyles(overrideStyle, RunConverter.CreateDefaultRunStyle(tableStyleProperties.RunPropertiesBaseStyle, loader), loader);
                }
                if (tableStyleProperties.TableStyleConditionalFormattingTableProperties != null)
                {
                    TableStyleConditionalFormattingTableProperties tableStyleConditionalFormattingTableProperties = tableStyleProperties.TableStyleConditionalFormattingTableProperties;
                    FlowDirection flowDirection = loader.GetPageSettings().GetFlowDirection();
                    if (tableStyleConditionalFormattingTableProperties.Shading != null)
                    {
                        overrideStyle.ApplyShading(tableStyleConditionalFormattingTableProperties.Shading, loader);
                    }
                    if (tableStyleConditionalFormattingTableProperties.TableBorders != null)
                    {
                        overrideStyle.ApplyTableBorders(tableStyleConditionalFormattingTableProperties.TableBorders, flowDirection, loader);
                    }
                    if (tableStyleConditionalFormattingTableProperties.TableCellMarginDefault != null)
                    {
                        ApplyCellMargins(overrideStyle, tableStyleConditionalFormattingTableProperties.TableCellMarginDefault, flowDirection);
                    }
                    if (tableStyleConditionalFormattingTableProperties.TableCellSpacing != null)
                    {
                        ApplyCellSpacing(overrideStyle, tableStyleConditionalFormattingTableProperties.TableCellSpacing);
                    }
                    if (tableStyleConditionalFormattingTableProperties.TableIndentation != null)
                    {
                        ApplyTableIndentation(overrideStyle, tableStyleConditionalFormattingTableProperties.TableIndentation, flowDirection);
                    }
                    if (tableStyleConditionalFormattingTableProperties.TableJustification != null)
                    {
                        ApplyTableJustification(overrideStyle, tableStyleConditionalFormattingTableProperties.TableJustification);
                    }
                }
                if (tableStyleProperties.TableStyleConditionalFormattingTableRowProperties != null)
                {
                    overrideStyle = ResolvedStyle.MergeStyles(overrideStyle, TableRowConverter.BuildConditionalRowStyle(tableStyleProperties.TableStyleConditionalFormattingTableRowProperties), loader);
                }
                if (tableStyleProperties.TableStyleConditionalFormattingTableCellProperties != null)
                {
                    overrideStyle = ResolvedStyle.MergeStyles(overrideStyle, TableCellConverter.BuildConditionalCellStyle(tableStyleProperties.TableStyleConditionalFormattingTableCellProperties, loader), loader);
                }
                // Set last, so the result is typed Table whatever the merges produced.
                overrideStyle.StyleType = StyleValues.Table;
                return overrideStyle;
            }
            return null;
        }

        /// <summary>
        /// Collapses each vertical merge run into its first cell. For a cell marked Restart, the
        /// cells at the same index in the rows below are counted while their vertical merge exists
        /// and is not Restart. A merge with no value counts as a continuation. The counted cells
        /// are then removed from their rows.
        /// </summary>
        private void MergeVerticalCells(Table table)
        {
            List<ListHelpers.Pair<TableRow, TableCell>> list = new List<ListHelpers.Pair<TableRow, TableCell>>();
            for (int i = 0; i < table.RowGroups[0].Rows.Count; i++)
            {
                TableRow tableRow = table.RowGroups[0].Rows[i];
                for (int column = 0; column < tableRow.Cells.Count; column++)
                {
                    TableCell tableCell = tableRow.Cells[column];
                    ResolvedStyle cellStyle = tableCell.Style as ResolvedStyle;
                    if (cellStyle == null)
                    {
                        continue;
                    }

                    TableCellProperties tableCellProperties = cellStyle.WordStyle as TableCellProperties;
                    if (tableCellProperties == null || tableCellProperties.VerticalMerge == null
                        || tableCellProperties.VerticalMerge.Val == null
                        || tableCellProperties.VerticalMerge.Val.Value != MergedCellValues.Restart)
                    {
                        continue;
                    }

                    TableCell lastMergedCell = null;
                    TableCell firstCell = tableCell;
                    // Example: with Restart in row 0 at index 1, continuations in rows 1 and 2,
                    // and Restart in row 3, the scan stops at row 3 with span 2, and a RowSpan of
                    // 1 becomes 3.
                    int nextRow = i + 1;
                    int span = 0;
                    for (; nextRow < table.RowGroups[0].Rows.Count; nextRow++)
                    {
                        TableRow nextTableRow = table.RowGroups[0].Rows[nextRow];
                        // The scan stops at a row that is too short to have a cell at this index,
                        // at a cell with no ResolvedStyle, or at a cell that has no merge or
                        // starts a new one.
                        if (column >= nextTableRow.Cells.Count)
                        {
                            break;
                        }
                        TableCell nextCell = nextTableRow.Cells[column];
                        cellStyle = nextCell.Style as ResolvedStyle;
                        if (cellStyle == null)
                        {
                            break;
                        }
                        TableCellProperties nextCellProperties = cellStyle.WordStyle as TableCellProperties;
                        if (nextCellProperties == null || nextCellProperties.VerticalMerge == null
                            || (nextCellProperties.VerticalMerge.Val != null && nextCellProperties.VerticalMerge.Val.Value == MergedCellValues.Restart))
                        {
                            break;
                        }
                        span++;
                        lastMergedCell = nextCell;
                        list.Add(new ListHelpers.Pair<TableRow, TableCell>(nextTableRow, nextCell));
                    }

                    if (span > 0)
                    {
                        firstCell.RowSpan += span;
                        // nextRow equals the row count only when the run reaches the last row. In
                        // that case the first cell's bottom border is cleared when both the table
                        // and the cell have one, and the copy below is skipped.
                        if (nextRow == table.RowGroups[0].Rows.Count
                            && table.BorderThickness.Bottom > 0.0
                            && firstCell.BorderThickness.Bottom > 0.0)
                        {
                            Thickness borderThickness = firstCell.BorderThickness;
                            firstCell.BorderThickness = new Thickness(borderThickness.Left, borderThickness.Top, borderThickness.Right, 0.0);
                            continue;
                        }
                        // Otherwise a first cell with no bottom border takes the bottom border of
                        // the last cell in the run.
                        if (lastMergedCell != null
                            && firstCell.BorderThickness.Bottom == 0.0
                            && lastMergedCell.BorderThickness.Bottom != 0.0)
                        {
                            Thickness firstBorderThickness = firstCell.BorderThickness;
                            firstCell.BorderThickness = new Thickness(firstBorderThickness.Left, firstBorderThickness.Top, firstBorderThickness.Right, lastMergedCell.BorderThickness.Bottom);
                        }
                    }
                }
            }

            // Removal waits until every row has been scanned. The scan finds cells by their index
            // within each row, and removing them earlier would shift the cells to their right and
            // misalign later lookups.
            foreach (ListHelpers.Pair<TableRow, TableCell> pair in list)
            {
                pair.First.Cells.Remove(pair.Second);
            }
            SetMergeVerticalCells(false);
        }
    }
}
