/*
 * Plain settings bag; ScheduleTasks passes one instance to every execution, and tasks such as
 * LegacyAnalyzerTask read paths, ids, times and the logger from it.
 */
using System;

namespace AnalyzerTask
{
    public class AnalyzerTaskExecutionOptions
    {
        public DateTime StartTime { get; set; }
        public DateTime LastAnalysisTime { get; set; }
        public double Version { get; set; }
        public SvcLogger Logger { get; set; }
        public string SystemGuid { get; set; }
        public string SystemStag { get; set; }
        public string CollectorServiceName { get; set; }
        public string CollectorDataLocation { get; set; }
        public string DefaultRelativeUploadDataLocation { get; set; }
        public bool bSequentialExecute { get; set; }
    }
}
