/*
 * Abstract unit of work that a scheduler links to others by Id: the id, dependency ids and
 * parameter string are fixed at construction, and a null dependency list becomes an empty one so
 * callers can enumerate it without null checks.
 */
using System.Collections.Generic;

namespace AnalyzerTask
{
    public abstract class AnalyzerTaskBase
    {
        public List<string> Dependencies { get; internal set; }
        public string Id { get; private set; }
        public string ParamString { get; private set; }

        protected AnalyzerTaskBase(string id, List<string> dependencies, string paramString = null)
        {
            this.Id = id;
            this.Dependencies = dependencies ?? new List<string>();
            this.ParamString = paramString;
        }

        public abstract void Execute(AnalyzerTaskExecutionOptions options);
    }
}
