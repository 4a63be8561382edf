/*
 * Holds a data directory path, set once by the constructor.
 */
namespace AnalyzerTask
{
    public class AnalyzerTask
    {
        public string DataDirectory;

        public AnalyzerTask(string datapath)
        {
            DataDirectory = datapath;
        }
    }
}
