/*
 * Command-line entry point that refuses to start when another process with the same name, whose
 * module path contains this one's, is already running. It then checks for an existing working
 * directory and up to three optional flags, builds a DiskTraceCSClass on the full directory path,
 * and dispatches one of four operations by name. Flags are positional: max_filesize_MB first,
 * override_existing_tracing next, debug_output last. Only analyze_all receives the size limit, and
 * system_start receives only the override flag. Usage errors, DiskTraceCSException and any other
 * exception all end with exit code 1; success ends with 0.
 */
using System;
using System.IO;
using DiskTraceCS;

namespace DiskTrace
{
  class DiskTrace
  {
    /// <summary>
    /// Prints the usage text and ends the process with exit code 1, so code after any call to this
    /// never runs.
    /// </summary>
    static void improperCommandLineArgs()
    {
      Console.WriteLine("Correct usages of DiskTrace.exe are listed below:");
      Console.WriteLine("");
      Console.WriteLine("DiskTrace.exe \"<existing_working_directory>\" system_start [override_existing_tracing] [debug_output]");
      Console.WriteLine("DiskTrace.exe \"<existing_working_directory>\" daily_trace_analysis [override_existing_tracing] [debug_output]");
      Console.WriteLine("DiskTrace.exe \"<existing_working_directory>\" analyze_all [max_filesize_MB=###] [override_existing_tracing] [debug_output]");
      Console.WriteLine("DiskTrace.exe \"<existing_working_directory>\" system_stop [override_existing_tracing] [debug_output]");
      Environment.Exit(1);
    }

    static void Main(string[] args)
    {
      try
      {

        //
        // Make sure that this process is only running once so it won't interfere with itself when ETL files are parsed...
        //

        System.Diagnostics.Process CurProc = System.Diagnostics.Process.GetCurrentProcess();
        System.Diagnostics.Process[] allProcess = System.Diagnostics.Process.GetProcessesByName(CurProc.ProcessName);

        foreach (System.Diagnostics.Process cProc in allProcess)
        {
          // Matching on the module path as well as the name skips unrelated programs that share
          // the process name, and excluding the current Id stops the process from matching itself.
          if (cProc.MainModule.FileName.Contains(CurProc.MainModule.FileName) && (cProc.Id != CurProc.Id))
          {
            throw new DiskTraceCSException("This process is already running, will not run multiple copies of this process");
          }
        }

        //
        // Parse command line arguments of working_directory, function and console output argumnets...
        //

        string strWorkingDirectory = "";
        bool bOverrideExisitingTrace = false;
        bool bConsoleOutput = false;
        // Stays 0 when no max_filesize_MB flag is given, and is passed to analyze_all in that
        // form.
        int iMaxFilesizeMB = 0;

        // Two to five arguments are required: the directory, the operation, and up to three flags.
        if ((args.Length > 5) || (args.Length < 2))
          improperCommandLineArgs();

        if (!Directory.Exists(args[0]))
          improperCommandLineArgs();

        strWorkingDirectory = args[0];

        if (!Directory.Exists(strWorkingDirectory))
          improperCommandLineArgs();

        // Trailing backslashes are trimmed, so "C:\Work\" becomes "C:\Work" before it reaches the
        // tracing class.
        string strFullWorkingDirectoryPath = Path.GetFullPath(strWorkingDirectory).TrimEnd('\\');

        DiskTraceCSClass DT = new DiskTraceCSClass(strFullWorkingDirectoryPath);

        //
        // Get optional overriding of existing tracing for same day...
        //

        if (args.Length == 3)
        {
          if (args[2].StartsWith("max_filesize_MB="))
          {
            // Substring(16) skips the 16-character prefix "max_filesize_MB=", so
            // "max_filesize_MB=250" yields 250. A non-numeric value makes int.Parse throw, and the
            // general handler below reports it.
            iMaxFilesizeMB = int.Parse(args[2].Substring(16));
          }
          else if (args[2].StartsWith("override_existing_tracing"))
          {
            bOverrideExisitingTrace = true;
          }
          else if (args[2].StartsWith("debug_output"))
          {
            bConsoleOutput = true;
          }
          else
          {
            improperCommandLineArgs();
          }
        }
        else if (args.Length == 4)
        {
          if (args[2].StartsWith("max_filesize_MB="))
          {
            iMaxFilesizeMB = int.Parse(args[2].Substring(16));
            // With four arguments, max_filesize_MB may be followed by either other flag.
            // override_existing_tracing may be followed only by debug_output.
            if (args[3].StartsWith("override_existing_tracing"))
            {
              bOverrideExisitingTrace = true;
            }
            else if (args[3].StartsWith("debug_output"))
            {
              bConsoleOutput = true;
            }
            else
            {
              improperCommandLineArgs();
            }
          }
          else if (args[2].StartsWith("override_existing_tracing"))
          {
            bOverrideExisitingTrace = true;

            if (args[3].StartsWith("debug_output"))
            {
              bConsoleOutput = true;
            }
            else
            {
              improperCommandLineArgs();
            }
          }
          else
          {
            improperCommandLineArgs();
          }

        }
        else if (args.Length == 5)
        {
          // Five arguments are accepted only in the full order max_filesize_MB,
          // override_existing_tracing, debug_output.
          if (args[2].StartsWith("max_filesize_MB="))
          {
            iMaxFilesizeMB = int.Parse(args[2].Substring(16));
            if (args[3].StartsWith("override_existing_tracing"))
            {
              bOverrideExisitingTrace = true;
              if (args[4].StartsWith("debug_output"))
              {
                bConsoleOutput = true;
              }
              else
              {
                improperCommandLineArgs();
              }
            }
            else
            {
              improperCommandLineArgs();
            }
          }
          else
          {
            improperCommandLineArgs();
          }
        }

        //
        // DiskTrace functions dispatching...
        //

        if (args[1] == "system_start")
          DT.system_start(bOverrideExisitingTrace);
        else if (args[1] == "daily_trace_analysis")
          DT.daily_trace_analysis(bOverrideExisitingTrace, bConsoleOutput);
        else if (args[1] == "analyze_all")
          DT.analyze_all(bOverrideExisitingTrace, bConsoleOutput, iMaxFilesizeMB);
        else if (args[1] == "system_stop")
          DT.system_stop(bOverrideExisitingTrace, bConsoleOutput);
        else
          improperCommandLineArgs();

        // 
        // Exit...
        // 

        Environment.Exit(0);

      }
      catch (DiskTraceCSException DTce)
      {
        // Expected failures raised as DiskTraceCSException, such as a second running copy, print
        // only their message.
        Console.WriteLine("DiskTrace Error listed below:");
        Console.WriteLine(DTce.Message);
        Console.WriteLine("");
        Environment.Exit(1);
      }
      catch (Exception ex)
      {
        // Any other failure, including a bad max_filesize_MB number, prints only its message and
        // no stack trace.
        Console.WriteLine("DiskTrace Unhandled Exception listed below:");
        Console.WriteLine(ex.Message);
        Console.WriteLine("");
        Environment.Exit(1);
      }

    }
  }
}
