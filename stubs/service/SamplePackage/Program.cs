// Stand-in for a driver package's installer, for the sample catalogue of the download service
// stand-in (../catalogue): each of the catalogue's packages is this program, as the .exe itself or
// as setup.exe in the .zip. It installs nothing: it says what it was run as and exits with 0.
using System;
using System.Reflection;

namespace SamplePackage
{
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine($"Sample package {Assembly.GetEntryAssembly().Location} {string.Join(" ", args)}");
            return 0;
        }
    }
}
