/*
 * Holds one set of disk trace statistics: descriptive fields, running totals and histogram tables.
 * The constructor fills each table of bin minimums and allocates arrays of the same length for
 * counts, plus sums for idle time and total transfer size. An index into a minimums table
 * therefore also indexes its matching count and sum arrays.
 */
namespace DiskTraceCS
{
    using System;
    using System.Collections.Generic;

    public class DiskStatisticsCS
    {
        /// <summary>
        /// This table represents the minimum values for each of the bins that the idle time
        /// between disk IOs is broken up into.
        /// </summary>
        public Int64[] IdleTimeBinMinimumsInMicroseconds;
        public Int64[] IdleTimeCountsPerBin;
        public Int64[] IdleTimeSummedPerBin;

        public Int64[] TransferSizeBinMinimumsInSectors;
        public Int64[] TransferSizeCountsPerBin;
        public Int64[] TransferSizeSummedPerBin;

        public Int64[] RandomTransferSizeBinMinimumsInSectors;
        public Int64[] RandomTransferSizeCountsPerBin;

        public Int64[] SequentialTransferSizeBinMinimumsInSectors;
        public Int64[] SequentialTransferSizeCountsPerBin;

        /// <summary>
        /// Scalar results start at zero, false or "N/A" until they are set.
        /// </summary>
        public Int32 currentBootDiskNumber = 0;
        public Int32 systemMemoryInMiB = 0;
        public String diskModel = "N/A";
        public String processorModel = "N/A";
        public String OSVersion = "N/A";
        public Boolean connnectedStandbyCapable = false;
        public Boolean lidSwitch = false;
        public Boolean longTermBatteries = false;
        public Int64 startTimeInMicroseconds    = 0;
        public Int64 elapsedTimeInMicroseconds  = 0;
        public Int64 readOperations             = 0;
        public Int64 writeOperations            = 0;
        public Int64 flushOperations            = 0;
        public Int64 dataSectorsRead            = 0;
        public Int64 dataSectorsWritten         = 0;
        public Int64 freeBytesOnDrive           = 0;
        public Int64 totalBytesOnDrive          = 0;
        public Int32 totalSequentialIos         = 0;
        public Int32 totalRandomIos             = 0;
        public Int64 diskBusyTimeInMicroseconds = 0;

        /// <summary>
        /// These lists are null until assigned, because the constructor leaves them unset.
        /// </summary>
        public List<Double> qdXvalues;
        public List<Double> qdYvalues;

        public DiskStatisticsCS()
        {
            // Holds 45 ascending minimums in microseconds: 0, 2, 5 and 7, then 1, 2.5, 5 and 7.5
            // times each power of ten from 10 through 10^10, ending at 10^11. By this table, an
            // idle time of 300 belongs to the bin whose minimum is 250.
            IdleTimeBinMinimumsInMicroseconds = new Int64[]
            {
                0,             2,             5,             7,
                10,            25,            50,            75,
                100,           250,           500,           750,
                1000,          2500,          5000,          7500,
                10000,         25000,         50000,         75000,
                100000,        250000,        500000,        750000,
                1000000,       2500000,       5000000,       7500000,
                10000000,      25000000,      50000000,      75000000,
                100000000,     250000000,     500000000,     750000000,
                1000000000,    2500000000,    5000000000,    7500000000,
                10000000000,   25000000000,   50000000000,   75000000000,
                100000000000
            };

            // Sizing both arrays from the minimums table keeps all three arrays index-aligned.
            IdleTimeCountsPerBin = new Int64[IdleTimeBinMinimumsInMicroseconds.Length];
            IdleTimeSummedPerBin = new Int64[IdleTimeBinMinimumsInMicroseconds.Length];

            // Every count and sum starts at zero.
            for (int i = 0; i < IdleTimeBinMinimumsInMicroseconds.Length; i++)
            {
                IdleTimeCountsPerBin[i] = 0;
                IdleTimeSummedPerBin[i] = 0;
            }

            // Holds 16 minimums in sectors. Sizes 1 to 4 each have their own bin, and so does each
            // power of two from 8 to 128. The sizes between them share one bin per gap, such as 5
            // to 7, 9 to 15 or 129 to 255, and 256 starts the top bin.
            TransferSizeBinMinimumsInSectors = new Int64[]
            {
                1, 2, 3, 4,  5, 8,
                9, 16, 17, 32, 33,
                64, 65, 128, 129,
                256
            };

            TransferSizeCountsPerBin = new Int64[TransferSizeBinMinimumsInSectors.Length];
            TransferSizeSummedPerBin = new Int64[TransferSizeBinMinimumsInSectors.Length];

            for (int i = 0; i < TransferSizeBinMinimumsInSectors.Length; i++)
            {
                TransferSizeCountsPerBin[i] = 0;
                TransferSizeSummedPerBin[i] = 0;
            }

            // Uses the same edges as the total table, in a separate array, and keeps counts only,
            // with no sums.
            RandomTransferSizeBinMinimumsInSectors = new Int64[]
            {
                1, 2, 3, 4,  5, 8,
                9, 16, 17, 32, 33,
                64, 65, 128, 129,
                256
            };

            RandomTransferSizeCountsPerBin = new Int64[RandomTransferSizeBinMinimumsInSectors.Length];

            for (int i = 0; i < RandomTransferSizeBinMinimumsInSectors.Length; i++)
            {
                RandomTransferSizeCountsPerBin[i] = 0;
            }

            // Uses the same edges again for sequential transfers, also with counts only.
            SequentialTransferSizeBinMinimumsInSectors = new Int64[]
            {
                1, 2, 3, 4,  5, 8,
                9, 16, 17, 32, 33,
                64, 65, 128, 129,
                256
            };

            SequentialTransferSizeCountsPerBin = new Int64[SequentialTransferSizeBinMinimumsInSectors.Length];

            for (int i = 0; i < SequentialTransferSizeBinMinimumsInSectors.Length; i++)
            {
                SequentialTransferSizeCountsPerBin[i] = 0;
            }
        }
    }
}
