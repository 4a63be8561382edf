/*
 * Process-wide registry and runner for analyzer tasks keyed by Id. Tasks are registered first, and
 * VerifySchedule can then check that every dependency id is registered and that no chain of
 * dependencies loops. ScheduleTasks creates and starts one AnalyzerTaskExecution per task; each
 * one waits for its dependencies' executions, so start order does not matter. One lock guards both
 * dictionaries, and it is re-entered when helpers call GetTask while already holding it. Callers
 * can then wait on everything or cancel single executions by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace AnalyzerTask
{
    public class AnalyzerTaskScheduler
    {
        private SvcLogger _logger;
        private readonly object _lock;
        private static readonly AnalyzerTaskScheduler _instance = new AnalyzerTaskScheduler();
        private Dictionary<string, AnalyzerTaskBase> _tasks;
        private Dictionary<string, AnalyzerTaskExecution> _taskExecutions;

        #region Constructors
        /// <summary>
        /// An explicit static constructor keeps the type from being marked beforefieldinit, so
        /// _instance is created on first use of the type.
        /// </summary>
        static AnalyzerTaskScheduler() { }

        private AnalyzerTaskScheduler()
        {
            _tasks = new Dictionary<string, AnalyzerTaskBase>();
            _lock = new object();
        }
        #endregion

        public static AnalyzerTaskScheduler Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Lazily creates a logger in the current directory the first time one is needed. Setting
        /// null is ignored, so this never returns null.
        /// </summary>
        public SvcLogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    _logger = new SvcLogger(Directory.GetCurrentDirectory(), "AnalyzerTaskScheduler");
                }
                return _logger;
            }
            set
            {
                if (value != null)
                {
                    _logger = value;
                }
            }
        }
        public int GetNumOfTasks()
        {
            return _tasks.Count();
        }

        public AnalyzerTaskBase GetTask(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("invalid task id");
            }

            lock (_lock)
            {
                if (_tasks == null)
                {
                    throw new InvalidOperationException("tasks is null");
                }
                // An id that is not registered makes the indexer throw KeyNotFoundException.
                return _tasks[id];
            }
        }

        /// <summary>
        /// _taskExecutions stays null until the first ScheduleTasks, so this throws before then.
        /// </summary>
        public AnalyzerTaskExecution GetTaskExecution(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentException("invalid task id");
            }

            lock (_lock)
            {
                if (_taskExecutions == null)
                {
                    throw new InvalidOperationException("taskExecutions is null");
                }
                return _taskExecutions[id];
            }
        }
        /// <summary>
        /// Returns the task's Id on success and null when the task is rejected. Rejected cases are
        /// a null task or blank id, a different instance with an already registered id, and a task
        /// that lists its own id. All rejections are only logged.
        /// </summary>
        public string RegisterTask(AnalyzerTaskBase task)
        {
            string taskId = null;
            try
            {
                if (task == null || string.IsNullOrWhiteSpace(task.Id))

                {
                    throw new ArgumentException("invalid task");
                }
            }
            catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.WARNING, "Exception in RegisterTask with " + e.Message);
                return taskId;
            }

            try
            {
                lock (_lock)
                {
                    if (_tasks.ContainsKey(task.Id))
                    {
                        // Registering the same instance again only warns, then falls through. It
                        // is re-stored and its Id is returned.
                        if (_tasks[task.Id] == task)
                        {
                            Logger.Log(SvcLogger.LogLevel.WARNING, "Task is already registered.  Ignoring the second registration.  TaskId: " + task.Id);
                        }
                        else {
                            throw new ArgumentException("Cannot register a task with the same id. TaskId: " + task.Id);
                        }
                    }

                    // Only direct self-dependency is caught here; longer loops such as A→B→A are
                    // left to VerifySchedule.
                    if (task.Dependencies.Contains(task.Id))
                    {
                        throw new ArgumentException("a task cannot depend on itself. TaskId: " + task.Id);
                    }

                    _tasks[task.Id] = task;
                    Logger.Log(SvcLogger.LogLevel.DEBUG, "RegisterTask completed. TaskId: " + task.Id);
                    return task.Id;
                }
            }
            catch (Exception e)
            {
                taskId = null;
                Logger.Log(SvcLogger.LogLevel.WARNING, "Exception in RegisterTask with task " + task.Id + " " + e.Message);

            }

            return taskId;

        }

        /// <summary>
        /// Removes only the registration; an existing execution for that id stays in
        /// _taskExecutions until the next ScheduleTasks or ClearAllTaskExecutions. An unknown id is
        /// a no-op.
        /// </summary>
        public void UnregisterTaskById(string id)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(id))
                {
                    return;
                }

                lock (_lock)
                {
                    if (_tasks != null)
                        _tasks.Remove(id);
                }
            } catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.WARNING, "Exception in UnregisterTaskById with task " + id + " " + e.Message);
            }

        }

        public void UnregisterTask(AnalyzerTaskBase task)
        {
            if (task == null)
            {
                return;
            }
            UnregisterTaskById(task.Id);
        }

        public void UnregisterAllTasks()
        {
            lock (_lock)
            {
                if (_tasks != null)
                    _tasks.Clear();
            }
        }

        /// <summary>
        /// Disposes and drops every execution without waiting for running ones. A running body
        /// still disposes its own token source when it ends.
        /// </summary>
        public void ClearAllTaskExecutions()
        {
            lock (_lock)
            {
                if (_taskExecutions != null)
                {
                    foreach (var e in _taskExecutions.Values)
                    {
                        e.Dispose();
                    }
                    _taskExecutions.Clear();

                }
            }
        }

        private List<AnalyzerTaskBase> GetLeafTasks()
        {
            if (_tasks == null)
            {
                return null;
            }

            // Make sure that all the Ids listed in the dependency of the tasks are registered already
            VerifyUnresolvedDependencies();

            // Counts how often each id is depended on, starting at 0 for the first occurrence. Every
            // id depended on is a start: each task in a cycle is depended on by the one before it.
            var dependencies = new Dictionary<string, int>();
            lock (_lock)
            {

                foreach (var t in _tasks.Values)
                {
                    foreach (var d in t.Dependencies)
                    {
                        if (dependencies.ContainsKey(d))
                        {
                            dependencies[d] = dependencies[d] + 1;
                        }
                        else
                        {
                            dependencies[d] = 0;
                        }
                    }
                }

                // Example: A depends on [B, C] and B depends on [C]. The counts become {B:0, C:1},
                // and the result is [B, C], each task once. GetTask cannot miss here because
                // unresolved ids were rejected above.
                return dependencies.Select(c => GetTask(c.Key)).ToList();
            }
        }

        private List<AnalyzerTaskBase> GetRootTasks()
        {
            if (_tasks == null)
            {
                return null;
            }

            // Make sure that all the Ids listed in the dependency of the tasks are registered already
            VerifyUnresolvedDependencies();

            // Tasks with an empty or null dependency list.
            return _tasks.Values.Where(t => (t.Dependencies == null || t.Dependencies.Count() == 0)).ToList();
        }

        /// <summary>
        /// Every registered task gets a fresh execution sharing the same options. VerifySchedule is
        /// not run here, so a caller must verify first; with a loop, the executions in it wait on
        /// each other until cancelled.
        /// </summary>
        public void ScheduleTasks(AnalyzerTaskExecutionOptions options)
        {
            try
            {


                // Runs before taking the lock; ClearAllTaskExecutions takes the same lock itself.
                ClearAllTaskExecutions();

                // Holding the lock while adding and starting means no started body can look up its
                // dependencies until every execution exists.
                lock (_lock)
                {
                    if (_taskExecutions == null)
                        _taskExecutions = new Dictionary<string, AnalyzerTaskExecution>();

                    foreach (var t in _tasks.Values)
                    {
                        try
                        {
                            _taskExecutions.Add(t.Id, new AnalyzerTaskExecution(t, options));
                        }
                        catch (Exception e)
                        {
                            Logger.Log(SvcLogger.LogLevel.WARNING, "Cannot add the task " + t.Id + " execution due to exception on " + e.Message);
                        }
                    }

                    foreach (var e in _taskExecutions.Values)
                    {
                        try
                        {
                            // StartTaskEx logs its own errors, so this catch only sees exceptions
                            // thrown while logging.
                            e.StartTaskEx();
                        }
                        catch (Exception ex)
                        {
                            Logger.Log(SvcLogger.LogLevel.WARNING, "Cannot start the task execution " + e.Id + " due to exception on " + ex.Message);
                        }
                    }
                }
            } catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception in on ScheduleTasks on " + e.Message);
            }
        }

        /// <summary>
        /// Waits until every task ends or the timeout passes; a faulted
        /// or cancelled task surfaces as an AggregateException that is logged.
        /// </summary>
        public void WaitAllTasks(int millisecondstimeout)
        {
            try
            {

                var taskexecs = _taskExecutions.Values.Select(t => t.TaskExecution);
                // A timeout of -1 waits without limit. Before any ScheduleTasks, _taskExecutions
                // is null, and the resulting exception is only logged.
                Task.WaitAll(taskexecs.ToArray(), millisecondstimeout);
            }catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Cannot wait for all the tasks to be completed due to exception on " + e.Message);
            }
        }

        /// <summary>
        /// Cancels one execution only. Dependents waiting on it then fail with an
        /// AggregateException, which they log as a task failure.
        /// </summary>
        public void CancelTaskExecution(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return;
            }
            try
            {
                lock (_lock)
                {
                    if (_taskExecutions == null)
                        return;

                    if (_taskExecutions.Keys.Contains(id))
                    {
                        _taskExecutions[id].TryCancelTaskExecution();
                    }
                }
            } catch (Exception e)
            {
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception in CancelTaskExecution with task " + id + " on " + e.Message);
            }
        }


        /// <summary>
        /// Returns true when nothing is registered or both checks pass. Otherwise it returns false
        /// and logs the exception message, such as the unresolved ids or the task where a loop was
        /// found.
        /// </summary>
        public bool VerifySchedule()
        {
            var isValid = true;

            if (_tasks == null)
            {
                return isValid;
            }
            try
            {
                VerifyUnresolvedDependencies();

                // circular dependency check

                VerifyCircularDependencies();
            }
            catch (Exception e)
            {
                isValid = false;
                Logger.Log(SvcLogger.LogLevel.ERROR, "Exception in VerifySchedule on " + e.Message);
            }

            return isValid;
        }
        private void VerifyUnresolvedDependencies()
        {
            lock (_lock)
            {
                if (_tasks == null)
                    return;

                // Flattens every task's dependency ids into one distinct sequence.
                var innerDependencies = _tasks.Values.SelectMany(t => t.Dependencies, (t, d) => d).Distinct();

                var allTaskIds = _tasks.Keys;

                // Set difference: dependency ids that are not registered task ids. Example:
                // dependencies {B, X} and keys {A, B} give {X}, and the message ends "X.".
                var unresolvedTasks = innerDependencies.Except(allTaskIds);
                if (unresolvedTasks != null && unresolvedTasks.Count() != 0)
                {
                    throw new UnresolvedTasksException(unresolvedTasks);
                }
            }
        }

        private void VerifyCircularDependencies()
        {
            lock (_lock)
            {
                if (_tasks == null)
                    return;

                // The search starts from every task returned by GetLeafTasks (every task depended
                // on) and walks their dependency chains.
                var leafTasks = GetLeafTasks();

                foreach (var task in leafTasks)
                {
                    ThrowIfThereIsCycle(task, new HashSet<string>());
                }
            }
        }

        /// <summary>
        /// Depth-first walk along dependency ids, tracking the ids on the current path. A task with
        /// no dependencies returns at once, since it cannot close a loop.
        /// </summary>
        private void ThrowIfThereIsCycle(AnalyzerTaskBase task, HashSet<string> visited)
        {
            if (task == null || task.Dependencies == null || task.Dependencies.Count() == 0)
                return;

            if (visited == null)
                throw new ArgumentNullException("visited", "visited should be provided.");

            // Example: A depends on [B] and B on [A]. Starting at A, the walk goes A (visited
            // {A}), then B (visited {A, B}), then A again, which is already visited and throws for
            // "A".
            if (visited.Contains(task.Id))
                throw new CircularDependencyException(task.Id);

            visited.Add(task.Id);

            var tasks = task.Dependencies.Select(id => GetTask(id));

            foreach (var t in tasks)
            {

                // Each branch gets its own copy of the path, so a diamond is not reported as a
                // loop. With A→B, A→C, B→D and C→D, D is reached twice on separate paths.
                var nextTaskVisited = new HashSet<string>(visited);
                ThrowIfThereIsCycle(t, nextTaskVisited);

            }
        }

    }

    /// <summary>
    /// Message lists the unresolved ids joined by ", ".
    /// </summary>
    public class UnresolvedTasksException : ApplicationException
    {
        public UnresolvedTasksException(IEnumerable<string> unresolvedTasks) : base("Cannot resolve the following tasks as dependencies: " + string.Join(", ", unresolvedTasks) + ".") { }
    }

    public class CircularDependencyException : ApplicationException
    {
        public CircularDependencyException(string taskId) : base("Cycle has been detected for a task: " + taskId + ".") { }
    }
}
