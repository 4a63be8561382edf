namespace DiskTraceCPP;

/// <summary>
/// The wrapper's native globals: the boot disk number of the first trace read and the geometry of
/// the drive that holds the traces, as GetDiskFreeSpace gives it.
/// </summary>
internal static class Module1
{
	public static int jl;
	public static uint jh;
	public static uint jg;
	public static uint jf;
	public static uint je;
}
