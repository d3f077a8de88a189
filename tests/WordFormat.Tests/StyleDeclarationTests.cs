/*
 * Checks that style declarations written as semicolon-separated name:value pairs are read into
 * numbers, flags and enums. Lengths come back in a layout unit where 1in, 72pt and 2.54cm all
 * equal 96, and unitless or px values pass through unchanged. Missing keys fall back to defaults
 * such as Static position, zero stroke weight, filled and an arc size of 0.2.
 */
using App.Shapes;
using Xunit;

namespace WordFormat.Tests
{
    public class StyleDeclarationTests
    {
        [Fact]
        public void ReadsAShapeStyleInLayoutUnits()
        {
            StyleDeclaration style = new StyleDeclaration(
                "position:absolute; Margin-Left:36pt;margin-top:1in;width:2.54cm;height:150;rotation:5898240fd;flip:X;left:10px;top:-5");

            Assert.Equal(StyleDeclaration.PositionKind.Absolute, style.ReadPositionKind());
            Assert.Equal(48, style.ReadMarginLeft(), 6);
            Assert.Equal(96, style.ReadMarginTop(), 6);
            Assert.Equal(96, style.ReadWidth(), 6);
            Assert.Equal(150, style.ReadHeight(), 6);
            Assert.Equal(90, style.ReadRotation(), 6);
            Assert.Equal("x", style.Flip);
            Assert.Equal(10, style.ReadLeft(), 6);
            Assert.Equal(-5, style.ReadTop(), 6);
            Assert.Equal(0, style.ReadStrokeWeight());
            Assert.Equal(StyleDeclaration.PositionKind.Static, new StyleDeclaration(null).ReadPositionKind());
        }

        [Fact]
        public void LaterAddReplacesAndNullReadsAsAbsent()
        {
            StyleDeclaration style = new StyleDeclaration("strokeweight:1pt;arcsize:0.5");
            // Adding to the value map replaces an entry instead of throwing, and keys that differ
            // only in case collide, so the last entry, 6pt, gives a stroke weight of 8.
            style.GetValues().Add("strokeweight", "3pt");
            style.GetValues().Add("StrokeWeight", "6pt");
            // A null value hides the parsed 0.5, so ReadArcSize falls back to its default of 0.2.
            style.GetValues().Add("arcsize", null);
            style.GetValues().Add("arcsize", null);

            Assert.Equal(8, style.ReadStrokeWeight(), 6);
            Assert.Equal(0.2, style.ReadArcSize(), 6);
        }

        [Fact]
        public void ReadsBooleansAndAdjustments()
        {
            Assert.True(new StyleDeclaration("t").ReadFlag());
            Assert.False(new StyleDeclaration("f").ReadFlag());
            // A string that is neither t nor f reads as false here.
            Assert.False(new StyleDeclaration("position:absolute").ReadFlag());
            Assert.True(new StyleDeclaration(null).IsFilled());
            Assert.False(new StyleDeclaration("filled:f").IsFilled());
            Assert.True(new StyleDeclaration("visibility:visible").IsVisible());
            Assert.False(new StyleDeclaration("visibility:hidden").IsVisible());

            StyleDeclaration style = new StyleDeclaration(null);
            // Entries in the first list win; an empty entry, and any position past the end of the
            // first list, take the value at the same index in the second list, giving 5400, 21600,
            // -100, 7.
            style.StoreNumericList("5400,,-100", "10800,21600,0,7");
            Assert.Equal(new double[] { 5400, 21600, -100, 7 }, style.GetNumericList());
        }
    }
}
