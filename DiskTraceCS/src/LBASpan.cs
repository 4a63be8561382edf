/*
 * Holds a start and end block address; spans order by start alone, so sorting yields ascending
 * starts.
 */
using System;

namespace DiskTraceCS
{
    public class LBASpan : IComparable
    {
        public Int64 LBAStart;
        public Int64 LBAEnd;

        public LBASpan(Int64 LBAStart, Int64 LBAEnd)
        {
            this.LBAStart = LBAStart;
            this.LBAEnd = LBAEnd;
        }

        /// <summary>
        /// Equal starts compare as 0 whatever the ends are, and a non-LBASpan argument throws
        /// InvalidCastException.
        /// </summary>
        int IComparable.CompareTo(object x)
        {
            LBASpan other_span = (LBASpan)x;
            if (this.LBAStart > other_span.LBAStart) return 1;
            else if (this.LBAStart < other_span.LBAStart) return -1;
            else return 0;
        }
    }
}
