/*
 * Bins touched disk sectors into fixed-width sector ranges spanning the disk; SetUpBins must run
 * before ProcessRecord feeds sector ranges.
 */
using System.IO;

namespace DiskTraceCS
{
	public class LbaRange
	{
		long bytesOnDisk;
		BinUtil LbaUtil;
		public LbaRange(long diskSize)
		{
			this.bytesOnDisk = diskSize;
			LbaUtil = new BinUtil();
		}
		public void SetUpBins()
		{
			int targetCharCount = 128;
			float diskLbaSize = (bytesOnDisk/512);
			int binWidthSectors = (int)(diskLbaSize / targetCharCount);
			// Rounds the width up to a multiple of 100: 1,000,000 sectors / 128 = 7812, which
			// becomes 7900.
			if (binWidthSectors % 100 != 0)
			{
				binWidthSectors /= 100;
				binWidthSectors = binWidthSectors + 1;
				binWidthSectors *= 100;
			}
			this.LbaUtil.CreateBins(binWidthSectors,diskLbaSize,BinUtil.BinGrowthType.Constant);
		}
		public void ProcessRecord(long startLba, long range)
		{
			// Each sector is binned one by one, so cost grows with range length.
			for (long lbaItr = startLba; lbaItr < (startLba + range); lbaItr++)
			{
				LbaUtil.AddToBinLbaRange(lbaItr);
			}
		}
		public void TrimLists()
		{
			LbaUtil.TrimAllZeros();
		}
		public void PrintLists(System.IO.StreamWriter sw)
		{
			LbaUtil.PrintListsHex(sw);
		}
	}
}
