/*
 * Checks how table styling flags are read and combined. Conditional-format masks and table-look
 * values become boolean flags. When a mask string is present, it takes precedence over the
 * individual attributes. Table-look no-band flags appear as banding being skipped. Cell property
 * sets are merged so that a value set in the second set overrides the first, while an unset value
 * keeps the first.
 */
using App.Documents;
using DocumentBorders;
using DocumentBorders2;
using DocumentFormat.OpenXml.Wordprocessing;
using Xunit;

namespace WordFormat.Tests
{
    public class TableRulesTests
    {
        [Fact]
        public void ReadsConditionalFlagsFromTheMask()
        {
            // Each of the twelve mask characters sets one flag, in the order the assertion lists
            // them, so the alternating string yields alternating flags.
            ConditionalFormatFlags all = new ConditionalFormatFlags(new ConditionalFormatStyle { Val = "101010101010" });
            Assert.Equal(new[] { true, false, true, false, true, false, true, false, true, false, true, false }, new[] {
                all.HasFirstRow(), all.HasLastRow(), all.HasFirstColumn(), all.HasLastColumn(),
                all.HasOddVerticalBand(), all.HasEvenVerticalBand(), all.HasOddHorizontalBand(), all.HasEvenHorizontalBand(),
                all.HasFirstRowLastColumn(), all.HasFirstRowFirstColumn(), all.HasLastRowLastColumn(), all.HasLastRowFirstColumn() });

            // A short mask leaves the rest false, and the mask wins over the attributes.
            ConditionalFormatFlags shortMask = new ConditionalFormatFlags(new ConditionalFormatStyle { Val = "01", FirstColumn = true });
            // In 01 the second character maps to last row, so that flag alone is set.
            Assert.True(shortMask.HasLastRow());
            Assert.False(shortMask.HasFirstColumn());
            Assert.False(shortMask.HasLastRowFirstColumn());

            // Without a mask the attributes are read directly, and any that are not set stay
            // false.
            ConditionalFormatFlags attributes = new ConditionalFormatFlags(new ConditionalFormatStyle { LastRowFirstColumn = true });
            Assert.True(attributes.HasLastRowFirstColumn());
            Assert.False(attributes.HasFirstRow());
        }

        [Fact]
        public void ReadsTableLookWithInvertedBanding()
        {
            // Val is a hex mask: 04A0 is 0x0400 + 0x0080 + 0x0020, which the assertions show as no
            // vertical banding, first column and first row. The mask also overrides the LastRow
            // attribute.
            TableStyleOptions options = new TableStyleOptions(App.Shapes.TableConverter.ParseTableLook(new TableLook { Val = "04A0", LastRow = true }));
            Assert.True(options.IsFirstRowApplied);
            Assert.False(options.IsLastRowApplied);
            Assert.True(options.IsFirstColumnApplied);
            Assert.False(options.IsLastColumnApplied);
            Assert.False(options.IsRowBandingSkipped);
            Assert.True(options.IsColumnBandingSkipped);

            // With no Val the attributes apply, and NoHorizontalBand maps to skipping row banding.
            TableStyleOptions fromAttributes = new TableStyleOptions(App.Shapes.TableConverter.ParseTableLook(new TableLook { LastColumn = true, NoHorizontalBand = true }));
            Assert.True(fromAttributes.IsLastColumnApplied);
            Assert.True(fromAttributes.IsRowBandingSkipped);
            Assert.False(fromAttributes.IsFirstRowApplied);
        }

        [Fact]
        public void MergesCellPropertiesWithTheSecondSetWinning()
        {
            // Whenever the second value is set it decides the result; only a null second value
            // lets the first value show through.
            Assert.True(MergeCaps(true, true));
            Assert.False(MergeCaps(false, false));
            Assert.True(MergeCaps(false, true));
            Assert.False(MergeCaps(true, false));
            Assert.True(MergeCaps(true, null));

            TableCellProperties2 first = new TableCellProperties2();
            TableCellProperties2 second = new TableCellProperties2();
            first.SetFontHidden(true);
            second.SetFontHidden(true);
            first.SetRowHeight(10);
            // Row height is not set on second, so the merge keeps 10 from first; after second is
            // set to 12, a new merge returns 12.
            Assert.True(TableCellProperties2.MergeProperties(first, second).GetFontHidden());
            Assert.Equal(10, TableCellProperties2.MergeProperties(first, second).GetRowHeight());
            second.SetRowHeight(12);
            Assert.Equal(12, TableCellProperties2.MergeProperties(first, second).GetRowHeight());
        }

        /// <summary>
        /// Builds two property sets that differ only in the capitals flag and returns the merged
        /// flag, so a null argument means the flag was never set on that side.
        /// </summary>
        private static bool? MergeCaps(bool? first, bool? second)
        {
            TableCellProperties2 a = new TableCellProperties2();
            TableCellProperties2 b = new TableCellProperties2();
            a.SetFontCapitals(first);
            b.SetFontCapitals(second);
            return TableCellProperties2.MergeProperties(a, b).GetFontCapitals();
        }
    }
}
