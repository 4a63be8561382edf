/*
 * Returns values read from static fields of Module1, two of them as 64-bit products of three
 * fields.
 */
namespace DiskTraceCPP;

public partial class DiskTraceCPPClass
{
	public int getFirstTraceBootDiskNumber()
	{
		return Module1.jl;
	}

	public long getFreeBytesOnDrive()
	{
		// Casting the first factor to long makes both multiplications 64-bit, so large products do
		// not overflow int.
		return (long)Module1.jh * Module1.jg * Module1.jf;
	}

	public long getTotalBytesOnDrive()
	{
		return (long)Module1.jh * Module1.jg * Module1.je;
	}
}
