using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DiskTraceCS
{
	/// <summary>
	/// Estimates queue depth at each I/O's start as the number of I/Os that have not yet completed.
	/// </summary>
	public class QDepth
	{
		List<long> Q;
		int recNum = 0;
		BinUtil QUtil;
		long startTime;
		long doneTime;
		public QDepth() // Default constructor sets everything to a weird queue length but straight forward range
		{
			Q = new List<long>();
			QUtil = new BinUtil();
			// Bins of width 1 from 1 to 32, one per queue depth.
			this.QUtil.CreateBins(1.0f, 32.0f, BinUtil.BinGrowthType.Constant);

		}
		public void ProcessRecord(long start, long done)
		{
			startTime = start;
			doneTime = done;
			recNum++;
			// Completion times are kept sorted so expired entries can be removed from the front.
			Q.Add(doneTime); // All I/Os need to be added into the queue, ordered by time they were queued, but not begin serviced
			if (Q.Count > 1)
			{
				Q.Sort();
			}
			// Assumes records come in start order; an entry completing exactly at this start stays
			// queued, and the new I/O always counts itself.
			while (Q.Count > 0 && Q[0] < startTime) /* Q can removed I/Os in front that are older than this new I/O if this new I/O starts after the front I/O, */
			{
				Q.RemoveAt(0);
			}
			QUtil.AddToBin(Q.Count);
		}

		public void TrimLists()
		{
			QUtil.TrimLists();
		}
		public void PrintLists(System.IO.StreamWriter sw)
		{
			QUtil.PrintLists(sw);
		}
	}
}
