/*
 * Tests AnalyzerTaskScheduler, a singleton reached through Instance, by registering StepTask
 * instances with dependency ids, checking the schedule, running it and reading the outcome from
 * each task's execution and from the log file. Every test class instance points the scheduler's
 * Logger at a log in its own temporary folder. The constructor and Dispose both clear all
 * registered tasks and executions, so tasks left by one test cannot reach the next. Each test must
 * register its tasks before VerifySchedule or ScheduleTasks, then wait with WaitAllTasks before
 * checking the results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AnalyzerTask;
using Xunit;

namespace Tests.AnalyzerTaskTests
{
    public class AnalyzerTaskSchedulerTests : IDisposable
    {
        /// <summary>
        /// Execute sets Ran before it invokes Body. A task whose body threw therefore still shows
        /// Ran true, while a task the scheduler never started stays false.
        /// </summary>
        class StepTask : AnalyzerTaskBase
        {
            public Action Body;
            public bool Ran;
            public StepTask(string id, params string[] dependencies) : base(id, new List<string>(dependencies)) { }
            public override void Execute(AnalyzerTaskExecutionOptions options) { Ran = true; Body?.Invoke(); }
        }

        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own folder and
        /// log file.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "scheduler-" + Guid.NewGuid().ToString("N"));
        readonly SvcLogger _logger;
        AnalyzerTaskScheduler Scheduler => AnalyzerTaskScheduler.Instance;

        public AnalyzerTaskSchedulerTests()
        {
            _logger = new SvcLogger(_dir, "scheduler");
            Scheduler.Logger = _logger;
            Scheduler.UnregisterAllTasks();
            Scheduler.ClearAllTaskExecutions();
        }

        public void Dispose()
        {
            Scheduler.UnregisterAllTasks();
            Scheduler.ClearAllTaskExecutions();
        }

        string Log => File.ReadAllText(_logger.LogFile);

        [Fact]
        public void TasksRunAfterTheirDependencies()
        {
            var order = new List<string>();
            // The 200 ms sleep in a leaves time for b or c to run early if the scheduler did not
            // wait for their dependencies. In that case they would add their ids before "a" and
            // the order check would fail.
            var a = new StepTask("a") { Body = () => { Thread.Sleep(200); lock (order) order.Add("a"); } };
            var b = new StepTask("b", "a") { Body = () => { lock (order) order.Add("b"); } };
            var c = new StepTask("c", "a", "b") { Body = () => { lock (order) order.Add("c"); } };
            // The tasks are registered in reverse (c, b, a), so the run order can only come from
            // the dependencies. RegisterTask returns the task's id when it accepts the task.
            foreach (var t in new[] { c, b, a })
                Assert.Equal(t.Id, Scheduler.RegisterTask(t));

            Assert.True(Scheduler.VerifySchedule());
            Scheduler.ScheduleTasks(new AnalyzerTaskExecutionOptions { Logger = _logger });
            Scheduler.WaitAllTasks(10000);

            Assert.Equal(new[] { "a", "b", "c" }, order);
            Assert.Contains("[INFO] Analyzer task execution completed. TaskId: c", Log);
        }

        [Fact]
        public void VerifyScheduleAndRegisterTaskRefuseBadSchedules()
        {
            Scheduler.RegisterTask(new StepTask("a", "missing"));
            Assert.False(Scheduler.VerifySchedule());
            Assert.Contains("Cannot resolve the following tasks as dependencies: missing.", Log);

            Scheduler.UnregisterAllTasks();
            Scheduler.RegisterTask(new StepTask("x", "y"));
            Scheduler.RegisterTask(new StepTask("y", "x"));
            Assert.False(Scheduler.VerifySchedule());
            Assert.Contains("Cycle has been detected for a task", Log);

            // A task that depends on itself and a second task with the existing id x are both
            // refused with null. Only x and y stay registered, so the count is 2.
            Assert.Null(Scheduler.RegisterTask(new StepTask("self", "self")));
            Assert.Null(Scheduler.RegisterTask(new StepTask("x")));
            Assert.Equal(2, Scheduler.GetNumOfTasks());
            Assert.Contains("Cannot register a task with the same id. TaskId: x", Log);

            // A third task depending on both tasks of the cycle leaves the cycle found.
            Scheduler.RegisterTask(new StepTask("z", "x", "y"));
            Assert.False(Scheduler.VerifySchedule());
        }

        [Fact]
        public void WaitAllTasksReturnsAtItsTimeoutWhileATaskStillRuns()
        {
            var release = new ManualResetEventSlim();
            var blocked = new StepTask("blocked") { Body = () => release.Wait(5000) };
            Scheduler.RegisterTask(blocked);
            Scheduler.ScheduleTasks(new AnalyzerTaskExecutionOptions { Logger = _logger });

            // The blocked task waits up to 5000 ms, but this call returns after its own 300 ms
            // timeout. At that point the task's execution is still not completed.
            Scheduler.WaitAllTasks(300);

            Assert.False(Scheduler.GetTaskExecution("blocked").TaskExecution.IsCompleted);
            release.Set();
            Scheduler.WaitAllTasks(10000);
            Assert.True(Scheduler.GetTaskExecution("blocked").TaskExecution.IsCompleted);
        }

        [Fact]
        public void AFailedTaskFailsItsDependentsAndACancelledTaskNeverRuns()
        {
            var release = new ManualResetEventSlim();
            var broken = new StepTask("broken") { Body = () => throw new InvalidOperationException("boom") };
            var dependent = new StepTask("dependent", "broken");
            var slow = new StepTask("slow") { Body = () => release.Wait(5000) };
            var waiting = new StepTask("waiting", "slow");
            foreach (var t in new[] { broken, dependent, slow, waiting })
                Scheduler.RegisterTask(t);

            Scheduler.ScheduleTasks(new AnalyzerTaskExecutionOptions { Logger = _logger });
            // waiting is cancelled while its dependency slow is still held by release, so it is
            // cancelled before it can start. release is set only afterwards.
            Scheduler.CancelTaskExecution("waiting");
            release.Set();
            Scheduler.WaitAllTasks(10000);

            Assert.True(Scheduler.GetTaskExecution("broken").TaskExecution.IsFaulted);
            // dependent is faulted only because its dependency threw; Ran stays false, so its
            // Execute was never called.
            Assert.True(Scheduler.GetTaskExecution("dependent").TaskExecution.IsFaulted);
            Assert.False(dependent.Ran);
            Assert.True(Scheduler.GetTaskExecution("waiting").TaskExecution.IsCanceled);
            Assert.False(waiting.Ran);
            Assert.True(slow.Ran);
        }
    }
}
