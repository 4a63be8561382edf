/*
 * Wraps one registered task in an unstarted Task with its own cancellation source. When started,
 * the body looks up the executions of the task's dependencies through the scheduler singleton,
 * waits for them, then calls the task's Execute. It checks for cancellation before and after each
 * step. Failures are logged and rethrown, so the wrapped Task ends faulted or cancelled and any
 * dependent execution waiting on it sees that. The body disposes its own token source when it
 * finishes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AnalyzerTask
{
    public class AnalyzerTaskExecution : IDisposable
    {
        private AnalyzerTaskBase _analyzerTask;
        private Task _taskExecution;
        public Task TaskExecution
        {
            get
            {
                return _taskExecution;
            }
        }
        private CancellationTokenSource _cancelTokenSource;
        private readonly SvcLogger _logger;

        public AnalyzerTaskBase AnalyzerTask
        {
            get
            {
                if (_analyzerTask == null) {
                    throw new InvalidOperationException("AnalyzerTask is null.");
                }
                return _analyzerTask;
            }
        }

        public List<string> Dependencies
        {
            get
            {
                if (_analyzerTask == null) {
                    throw new InvalidOperationException("AnalyzerTask is null.");
                }
                return _analyzerTask.Dependencies;
            }
        }

        public string Id
        {
            get
            {
                if (_analyzerTask == null) {
                    throw new InvalidOperationException("AnalyzerTask is null.");
                }
                return _analyzerTask.Id;
            }
        }

        public AnalyzerTaskExecution(AnalyzerTaskBase task, AnalyzerTaskExecutionOptions options)
        {
            _analyzerTask = task;
            _cancelTokenSource = new CancellationTokenSource();
            // The Task is created cold and runs only when StartTaskEx calls Start. Passing the
            // token also means a cancel before Start leaves the Task cancelled without its body
            // ever running.
            _taskExecution = new Task(() => DoExecute(options, _cancelTokenSource), _cancelTokenSource.Token);
            _logger = AnalyzerTaskScheduler.Instance.Logger;
        }

        /// <summary>
        /// Runs inside the task body. GetTaskExecution takes the scheduler's lock, so while
        /// ScheduleTasks still holds it, this waits until every execution has been added and
        /// started. An unknown id throws from the dictionary lookup and fails this execution.
        /// </summary>
        private IEnumerable<Task> GetDependencies(List<string> dependencies)
        {
            var taskExecutionDependencies = new List<AnalyzerTaskExecution>();
            foreach (string d in dependencies) {
                taskExecutionDependencies.Add(AnalyzerTaskScheduler.Instance.GetTaskExecution(d));
            }

            return taskExecutionDependencies.Select(t => t._taskExecution);
        }

        /// <summary>
        /// Errors are logged, not thrown. For example, Start on a Task that was cancelled before it
        /// started throws, and that exception is only written to the log.
        /// </summary>
        public void StartTaskEx()
        {
            try {
                if (_taskExecution == null) {
                    if (_analyzerTask == null) {
                        throw new InvalidOperationException("AnalyzerTaskExecution has not been created properly.  analyzerTask is null.");
                    } else {
                        throw new InvalidOperationException("AnalyzerTaskExecution has not been created properly. TaskExecution is null TaskId: " + Id);
                    }
                }
                _taskExecution.Start();

            } catch (Exception e) {

                _logger.Log(SvcLogger.LogLevel.ERROR, "Exception in StartTaskEx on " + e.Message);
            }
        }

        /// <summary>
        /// Signals the token shared with the running body; the body reacts only at its next check
        /// or in its dependency wait. Once the body has finished, its token source has been
        /// disposed, so a later Cancel throws and the exception is logged.
        /// </summary>
        public void TryCancelTaskExecution()
        {
            try
            {
                if (_cancelTokenSource == null)
                {
                    throw new InvalidOperationException("Cannot cancel the task execution. cancelTokenSource is null.");
                }
                _cancelTokenSource.Cancel();

            } catch (Exception e) {
                _logger.Log(SvcLogger.LogLevel.ERROR, "Exception in TryCancelTaskExecution on " + e.Message);
            }
        }

        private void ThrowIfCanceled(CancellationTokenSource cancelTokenSource)
        {
            if (cancelTokenSource.IsCancellationRequested)
            {
                HandleCancellationRequest(cancelTokenSource);
            }
        }

        private void HandleCancellationRequest(CancellationTokenSource cancelTokenSource)
        {
            _logger.Log(SvcLogger.LogLevel.WARNING, "Task has been canceled. TaskId: " + Id);
            // Throwing with the Task's own token moves the Task to the Canceled state rather than
            // Faulted.
            cancelTokenSource.Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// The token source is the one created in the constructor; the body owns it and disposes it
        /// on exit, whatever the outcome.
        /// </summary>
        public void DoExecute(AnalyzerTaskExecutionOptions options, CancellationTokenSource cancelTokenSource)
        {
            using (cancelTokenSource)
            {
                // This check sits outside the try, so a cancellation seen here logs only the
                // warning and not the failure message.
                ThrowIfCanceled(cancelTokenSource);
                try
                {
                    _logger.Log(SvcLogger.LogLevel.INFO, "Analyzer task execution started. TaskId: " + Id);

                    var dependencies = GetDependencies(_analyzerTask.Dependencies);
                    // Throws OperationCanceledException if this execution is cancelled while
                    // waiting. If a dependency faulted or was cancelled, it throws
                    // AggregateException instead, which is logged below as a failure, so the
                    // failure spreads down the dependency chain.
                    Task.WaitAll(dependencies.ToArray(), cancelTokenSource.Token);
                    ThrowIfCanceled(cancelTokenSource);
                    // A task's Execute may catch its own errors; in that case the execution
                    // completes normally even if the work failed.
                    _analyzerTask.Execute(options);

                    ThrowIfCanceled(cancelTokenSource);

                    _logger.Log(SvcLogger.LogLevel.INFO, "Analyzer task execution completed. TaskId: " + Id);

                } catch (Exception ex) {
                    // Handle exceptions (needs to differentiate from cancel requested)

                    if (!(ex is OperationCanceledException)) {
                        _logger.Log(SvcLogger.LogLevel.ERROR, $"Task failed. TaskId: {Id}\nDetails: {ex}");
                    }

                    // Rethrowing keeps the Task's final status (Faulted or Canceled) visible to
                    // WaitAll callers and to dependent executions.
                    throw;
                }
            }
        }

        #region IDisposable Support
        private bool disposed = false;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls do nothing. The finalizer path only sets the flag.
            if (!disposed)
            {
                if (disposing)
                {
                    // The body disposes the token source when it runs; a task never started, or
                    // cancelled before it started, never runs it.
                    if (_taskExecution.Status == TaskStatus.Created || _taskExecution.IsCompleted)
                        _cancelTokenSource.Dispose();
                }
                disposed = true;
            }
        }

        ~AnalyzerTaskExecution()
        {
            Dispose(false);
        }
        #endregion
    }
}
