/*
 * Builds a histogram as parallel lists: ascending bin edges in xValues and one count per edge in
 * yValues. CreateBins must run first, because it allocates both lists and zeroes the counts. The
 * AddToBin methods then count values, the trim methods drop empty bins from both lists in step,
 * and the print methods write one edge,count line per bin.
 */
namespace DiskTraceCS
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    internal class BinUtil
    {
        /// <summary>
        /// Edges are kept in ascending order, as the binary searches below require; the list is
        /// null until CreateBins runs.
        /// </summary>
        public List<Double> xValues;
        public List<Double> yValues;

        public enum BinGrowthType
        {
            Constant,
            Twos,
            Tens
        }

        /// <summary>
        /// Replaces both lists. When binSize is zero or below, Constant gives no edges, and Twos
        /// and Tens give only the edge 1.
        /// </summary>
        public void CreateBins(float binSize, float maxBin, BinUtil.BinGrowthType growthType)
        {
            xValues = new List<Double>();

            switch (growthType)
            {
                case BinGrowthType.Constant:

                    if (binSize > 0)
                    {
                        // Example: binSize 4 and maxBin 10 give the edges 0, 4 and 8.
                        for (Double i = 0; i < maxBin; i = i + binSize)
                        {
                            xValues.Add(i);
                        }
                    }

                    break;

                case BinGrowthType.Twos:

                    if (!xValues.Contains(1))
                    {
                        xValues.Add(1);
                    }

                    if (binSize > 0)
                    {
                        Double sizeOfSubBin = binSize;

                        // The step doubles before each edge is added. Example: binSize 1 and
                        // maxBin 20 give 1, 2, 4, 8, 16, then 20, then a final edge of 20 + 32 =
                        // 52.
                        for (Double i = 1 + sizeOfSubBin; i < maxBin; i = i + sizeOfSubBin)
                        {
                            sizeOfSubBin = sizeOfSubBin * 2;
                            xValues.Add(i);
                        }

                        if (maxBin > 1)
                        {
                            xValues.Add(maxBin);
                        }

                        sizeOfSubBin = sizeOfSubBin * 2;
                        xValues.Add(maxBin + sizeOfSubBin);
                    }

                    break;

                case BinGrowthType.Tens:

                    xValues.Add(1);

                    if (binSize > 0)
                    {
                        Double sizeOfSubBin = binSize;

                        // Example: binSize 1 and maxBin 1000 give 1, 2, 12, 112, then 1000, then
                        // 1000 + 10000 = 11000.
                        for (Double i = 1 + sizeOfSubBin; i < maxBin; i = i + sizeOfSubBin)
                        {
                            sizeOfSubBin = sizeOfSubBin * 10;
                            xValues.Add(i);
                        }

                        if (maxBin > 1)
                        {
                            xValues.Add(maxBin);
                        }

                        sizeOfSubBin = sizeOfSubBin * 10;
                        xValues.Add(maxBin + sizeOfSubBin);
                    }

                    break;

            }

            yValues = new List<Double>(xValues.Count);

            for (int index = 0; index < xValues.Count; index++)
            {
                yValues.Add(0);
            }
        }

        /// <summary>
        /// A value counts one bin below the first edge at or above it, so an exact edge match goes
        /// to the previous bin. Example, with edges 0, 4 and 8: values up to 4 count at index 0,
        /// anything above 4 counts at index 1, and the last index is never counted. At least two
        /// edges are needed once a value passes the first edge.
        /// </summary>
        public void AddToBinLbaRange(Double value)
        {
            int bin;

            bin = xValues.BinarySearch(value);

            int last_bin = xValues.Count - 1;

            if (bin < 0)
            {
                bin = ~bin;
            }

            if (bin == 0)
            {
                yValues[bin] = yValues[bin] + 1;
            }
            else if (bin < last_bin)
            {
                yValues[bin - 1] = yValues[bin - 1] + 1;
            }
            else
            {
                yValues[last_bin - 1]++;
            }
        }

        /// <summary>
        /// A value counts under the largest edge not above it. Values below the first edge go to
        /// index 0, and values past the last edge go to the last index. Example, with edges 1, 2, 4
        /// and 8: 5 counts at index 2, and both 8 and 100 count at index 3.
        /// </summary>
        public void AddToBin(Int64 value)
        {
            int bin = xValues.BinarySearch(value);
            int last_bin = xValues.Count - 1;

            if (bin < 0)
            {
                // The complement is the index of the first edge above value; the edge below it
                // holds the count (bin 0 for a value below the first edge).
                bin = Math.Max(~bin - 1, 0);
            }

            if (bin < last_bin)
            {
                yValues[bin] = yValues[bin] + 1;
            }
            else
            {
                yValues[last_bin] = yValues[last_bin] + 1;
            }
        }

        /// <summary>
        /// Removes trailing zero counts from both lists together. If every count is zero, both
        /// lists end up empty.
        /// </summary>
        public void TrimLists()
        {
            int last_element = yValues.Count - 1;
            while (last_element >= 0 && yValues[last_element] == 0)
            {
                yValues.RemoveAt(last_element);
                xValues.RemoveAt(last_element);
                last_element--;
            }
        }

        /// <summary>
        /// Removes every empty bin except the first. It walks backward so that each removal leaves
        /// the unvisited indices unchanged.
        /// </summary>
        public void TrimAllZeros()
        {
            for (int index = yValues.Count - 1; index > 0; index--)
            {
                if (yValues[index] == 0)
                {
                    yValues.RemoveAt(index);
                    xValues.RemoveAt(index);
                }
            }

        }

        /// <summary>
        /// Both lists must be the same length; numbers use default formatting.
        /// </summary>
        public void PrintLists(StreamWriter sw)
        {
            for (int i = 0; i < xValues.Count(); i++)
            {
                sw.WriteLine(xValues[i] + "," + yValues[i]);
            }
        }

        public void PrintListsHex(StreamWriter sw)
        {
            for (int i = 0; i < xValues.Count(); i++)
            {
                // Edges are truncated to Int64 and then written as uppercase hexadecimal.
                sw.WriteLine("0x{0:X},{1}", (Int64)xValues[i], yValues[i]);
            }
        }
    }
}
