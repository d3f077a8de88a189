/*
 * Two small generic holders nested in ListHelpers: a pair whose first value can be replaced while
 * the second keeps its constructor value, and a triple whose three values start at their type
 * defaults.
 */
namespace App.FlowLists
{
    internal sealed class ListHelpers
    {
        /// <summary>
        /// First is writable but Second is fixed at construction.
        /// </summary>
        internal class Pair<TFirst, TSecond>
        {
            private TFirst first;
            private TSecond second;

            public Pair(TFirst first, TSecond second)
            {
                this.first = first;
                this.second = second;
            }

            public TFirst First { get { return this.first; } set { this.first = value; } }
            /// <summary>
            /// Second has no setter, so changing it means building a new Pair.
            /// </summary>
            public TSecond Second { get { return this.second; } }
        }

        internal class Triple<TFirst, TSecond, TThird>
        {
            /// <summary>
            /// A new Triple holds null or zero in each slot until assigned.
            /// </summary>
            public Triple() { First = default(TFirst); Second = default(TSecond); Third = default(TThird); }

            public TFirst First { get; set; }
            public TSecond Second { get; set; }
            public TThird Third { get; set; }
        }
    }
} //  App.FlowLists
