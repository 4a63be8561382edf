/*
 * Task that configures the static Analyzer.globalData settings, builds Analyzer.Interval from the
 * options' data location and time window, then writes the accumulated analyzer messages to log.txt
 * in the upload folder. Every exception in that work is caught and logged through options.Logger,
 * so Execute returns normally and the surrounding execution completes even when the analysis
 * failed. Its Id is a fixed constant.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace AnalyzerTask
{
    public class LegacyAnalyzerTask : AnalyzerTaskBase
    {
        /// <summary>
        /// Because the id is fixed, the scheduler accepts only one LegacyAnalyzerTask instance at a
        /// time; a second, different instance is rejected.
        /// </summary>
        public const string ID = "LegacyAnalyzerTask";
        public LegacyAnalyzerTask(List<string> dependencies, string paramString = null) : base(ID, dependencies, paramString)
        {
        }

        public override void Execute(AnalyzerTaskExecutionOptions options)
        {
            if (options == null)
            {
                return;
            }
            RunAnalyzerDll(options);

        }
        /// <summary>
        /// Returns true in every case, since AnalyzeInterval catches its own exceptions.
        /// </summary>
        public bool RunAnalyzerDll(AnalyzerTaskExecutionOptions options)
        {

            AnalyzeInterval(options);
            return true;
        }

        public void AnalyzeInterval(AnalyzerTaskExecutionOptions options)
        {
            try {
                // These are static settings, so they are shared by every run in the process and
                // reset at the start of each call.
                Analyzer.globalData.bOptinCheck = true;
                Analyzer.globalData.bWillCallSummary = false;

                //Key for Product Improvement (CaP)
                Analyzer.globalData.bCareProduct = false;

                Analyzer.globalData.Version = 6.1;
                Analyzer.globalData.EsrvRegistryKey = options.CollectorServiceName;

                Analyzer.Interval.dtConfigInfo configInfo = new Analyzer.Interval.dtConfigInfo(Analyzer.Interval.dtConfigInfo.SaveDtreeFlag.FALSE, Analyzer.Interval.dtConfigInfo.SaveForUploadFlag.FALSE, Analyzer.Interval.dtConfigInfo.SaveAsPreviousFlag.FALSE, "");
                Analyzer.Interval.dtSysInfo sysInfo = new Analyzer.Interval.dtSysInfo(options.SystemGuid, options.SystemStag, null);

                //Enable customized decision tree to export
                configInfo.SaveDatForUpload = Analyzer.Interval.dtConfigInfo.SaveDatForUploadFlag.TRUE;

                configInfo.RequestPeerRept = Analyzer.Interval.dtConfigInfo.RequestPeerReptFlag.TRUE;

                string outPath = options.CollectorDataLocation + Path.DirectorySeparatorChar + options.DefaultRelativeUploadDataLocation;
                if (!Directory.Exists(outPath))
                {
                    Directory.CreateDirectory(outPath);
                }

                Analyzer.Interval interval = new Analyzer.Interval(options.CollectorDataLocation, options.LastAnalysisTime, options.StartTime, configInfo, sysInfo);


                // Print out the analysis log.
                var logPath = Path.Combine(outPath, "log.txt");
                // Passing false overwrites any log.txt left from an earlier run.
                using (StreamWriter streamWriter = new StreamWriter(logPath, false))
                {
                    foreach (string message in Analyzer.globalData.messages)
                    {
                        streamWriter.WriteLine(message);
                    }
                }
                // Clearing the shared static message list keeps the next run's log from repeating
                // this run's messages.
                Analyzer.globalData.messages.Clear();
            }catch (Exception e)
            {
                options.Logger.Log(SvcLogger.LogLevel.ERROR, "Failed on AnalyzeInterval with " + e.Message);
            }
        }

 
    }
}
