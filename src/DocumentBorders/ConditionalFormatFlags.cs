namespace DocumentBorders
{
    using System;
    using DocumentFormat.OpenXml.Wordprocessing;

    /// <summary>
    /// Conditional formatting flags of a table row or cell
    /// </summary>
    internal sealed class ConditionalFormatFlags
    {
        /// <summary>conditional formatting flags</summary>
        private bool[] flags;

        /// <summary>
        /// Read the mask values into an array of flags
        /// </summary>
        /// <param name="conditionalFormat">conditional mask for which conditional style to display</param>
        public ConditionalFormatFlags(ConditionalFormatStyle conditionalFormat)
        {
            // Twelve flags, in the order read by the twelve accessors below. All start false.
            this.flags = new bool[12];

            // When the Val string is present, it alone decides the flags and the separate
            // attributes are ignored.
            if (conditionalFormat.Val != null)
            {
                // fill array with ones and zeros
                int count = Math.Min(this.flags.Length, conditionalFormat.Val.Value.Length);
                for (int i = 0; i < count; i++)
                {
                    // Only '1' sets a flag, and any other character counts as false. Example:
                    // "100000000001" sets flags 0 and 11, meaning first row and last row with
                    // first column.
                    this.flags[i] = (conditionalFormat.Val.Value[i] == '1');
                }
                return;
            }

            // Each attribute is optional, and a missing one leaves its flag false. The indices
            // must match the accessors: 0 first row through 11 last row with first column.
            if (conditionalFormat.FirstRow != null)
            {
                this.flags[0] = (bool)conditionalFormat.FirstRow;
            }
            if (conditionalFormat.LastRow != null)
            {
                this.flags[1] = (bool)conditionalFormat.LastRow;
            }
            if (conditionalFormat.FirstColumn != null)
            {
                this.flags[2] = (bool)conditionalFormat.FirstColumn;
            }
            if (conditionalFormat.LastColumn != null)
            {
                this.flags[3] = (bool)conditionalFormat.LastColumn;
            }
            if (conditionalFormat.OddVerticalBand != null)
            {
                this.flags[4] = (bool)conditionalFormat.OddVerticalBand;
            }
            if (conditionalFormat.EvenVerticalBand != null)
            {
                this.flags[5] = (bool)conditionalFormat.EvenVerticalBand;
            }
            if (conditionalFormat.OddHorizontalBand != null)
            {
                this.flags[6] = (bool)conditionalFormat.OddHorizontalBand;
            }
            if (conditionalFormat.EvenHorizontalBand != null)
            {
                this.flags[7] = (bool)conditionalFormat.EvenHorizontalBand;
            }
            // The corner cells come after the bands, at indices 8 to 11. This order follows the
            // positions in the Val string read above, so both paths fill the same slots.
            if (conditionalFormat.FirstRowLastColumn != null)
            {
                this.flags[8] = (bool)conditionalFormat.FirstRowLastColumn;
            }
            if (conditionalFormat.FirstRowFirstColumn != null)
            {
                this.flags[9] = (bool)conditionalFormat.FirstRowFirstColumn;
            }
            if (conditionalFormat.LastRowLastColumn != null)
            {
                this.flags[10] = (bool)conditionalFormat.LastRowLastColumn;
            }
            if (conditionalFormat.LastRowFirstColumn != null)
            {
                this.flags[11] = (bool)conditionalFormat.LastRowFirstColumn;
            }
        }


        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on first row</returns>
        public bool HasFirstRow()
        {
            return this.flags[0];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on last row</returns>
        public bool HasLastRow()
        {
            return this.flags[1];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on first column</returns>
        public bool HasFirstColumn()
        {
            return this.flags[2];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on last column</returns>
        public bool HasLastColumn()
        {
            return this.flags[3];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on odd vertical band</returns>
        public bool HasOddVerticalBand()
        {
            return this.flags[4];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on even vertical band</returns>
        public bool HasEvenVerticalBand()
        {
            return this.flags[5];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on odd horizontal band</returns>
        public bool HasOddHorizontalBand()
        {
            return this.flags[6];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on even horizontal band</returns>
        public bool HasEvenHorizontalBand()
        {
            return this.flags[7];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on first row and last column</returns>
        public bool HasFirstRowLastColumn()
        {
            return this.flags[8];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on first row and first column</returns>
        public bool HasFirstRowFirstColumn()
        {
            return this.flags[9];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on last row and last column</returns>
        public bool HasLastRowLastColumn()
        {
            return this.flags[10];
        }

        /// <summary>
        /// Conditional Style Value
        /// </summary>
        /// <returns>true if Format is present on last row and first column</returns>
        public bool HasLastRowFirstColumn()
        {
            return this.flags[11];
        }
    }
}
