/*
 * Wraps a 16-bit table-look mask whose bits switch the first and last row and column formatting
 * and row and column banding. It also defines the four sides and a holder for a stream's size.
 */
namespace DocumentBorders2
{
    internal enum Side
    {
        Left,
        Top,
        Right,
        Bottom
    }

    internal sealed class SizeHolder
    {
        private long _length;

        public SizeHolder(System.IO.Stream stream)
        {
            // The length is read once, here, so later growth of the stream is not reflected in
            // Size; streams without a length throw at construction.
            _length = stream.Length;
        }

        public long Size =>
            _length;
    }

    internal sealed class TableStyleOptions
    {
        public const ushort ApplyFirstRow = 0x20;
        public const ushort ApplyLastRow = 0x40;
        public const ushort ApplyFirstColumn = 0x80;
        public const ushort ApplyLastColumn = 0x100;
        /// <summary>
        /// The two banding flags are inverted: a set bit means the banding is skipped, so a zero
        /// mask still bands.
        /// </summary>
        public const ushort DoNotApplyRowBanding = 0x200;
        public const ushort DoNotApplyColumnBanding = 0x400;
        private ushort _mask;

        public TableStyleOptions(ushort mask)
        {
            _mask = mask;
        }

        /// <summary>
        /// Example: mask 0x2A0 (0x20 | 0x80 | 0x200) yields first row and first column applied and
        /// row banding skipped.
        /// </summary>
        public bool IsFirstRowApplied =>
            ((_mask & ApplyFirstRow) == ApplyFirstRow);

        public bool IsLastRowApplied =>
            ((_mask & ApplyLastRow) == ApplyLastRow);

        public bool IsFirstColumnApplied =>
            ((_mask & ApplyFirstColumn) == ApplyFirstColumn);

        public bool IsLastColumnApplied =>
            ((_mask & ApplyLastColumn) == ApplyLastColumn);

        public bool IsRowBandingSkipped =>
            ((_mask & DoNotApplyRowBanding) == DoNotApplyRowBanding);

        public bool IsColumnBandingSkipped =>
            ((_mask & DoNotApplyColumnBanding) == DoNotApplyColumnBanding);
    }
}
