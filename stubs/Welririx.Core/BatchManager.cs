// Stand-in for the application server's Batch Manager, a server that runs tasks on other machines: here tasks,
// schedules and logs are kept in memory and a queued task runs at once, in this process.
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core.AccessControl;
using Welririx.Core.BatchManager.BatchTasks;
using Welririx.Core.Data;
using Welririx.Core.Data.Mapping;
using Welririx.Core.Security;

namespace Welririx.Core.BatchProcessing
{
    public enum BatchScheduleStatus { Enabled }

    public enum BatchTaskStatus { Scheduled, Completed }

    public enum TimeScheduleType { Monthly }

    public enum UserExceptionProcessType { COMPONENT, DTSPACKAGE, MOBILE }

    public interface IBatchProcess
    {
        Result Run(IWelririxBatchTask batchTask);
    }

    public interface IServer
    {
        string Name { get; }
    }

    public interface ITask
    {
        int TaskKey { get; set; }
        string TaskName { get; set; }
        string TaskType { get; set; }
        string Moniker { get; set; }
        string UccappletName { get; set; }
        IAccessUser UserInfo { get; }
        IEnumerable<ISchedule> Schedule { get; }
        T GetCondition<T>();
        void SetCondition<T>(T condition);
        Result LoadByKey();
        Result Add();
        Result Update();
    }

    public interface ISchedule
    {
        int ScheduleKey { get; }
        ITask Task { get; set; }
        IServer Server { get; set; }
        ITimeSchedule TimeSchedule { get; set; }
        BatchScheduleStatus ScheduleStatus { get; set; }
        BatchTaskStatus TaskStatus { get; }
        DateTime LastModifiedDateTime { get; }
        Result Add();
    }

    public interface ITimeSchedule
    {
        TimeScheduleType ScheduleType { get; set; }
        DateTime StartingDate { get; set; }
        Result SaveTimeSchedule();
    }

    public interface ITaskLog
    {
        ISchedule Schedule { get; }
        string Status { get; }
        string Note { get; }
        DateTime AddedDateTime { get; }
    }

    public interface IScheduleCollection
    {
        int MaxRecords { get; set; }
        int Count { get; }
        object this[int index] { get; }
        Result Load(object criteria, DBOperativeCollection where, DBOperativeCollection sorts, bool loadRelated, bool readOnly, MappingScope scope);
    }

    public interface ITaskLogCollection
    {
        int Count { get; }
        object this[int index] { get; }
        Result Load(DBOperativeCollection where);
    }

    public interface IBatchProcessingLog
    {
        UserExceptionProcessType ProcessType { get; set; }
        string ErrorMessage { get; set; }
        string ObjectName { get; set; }
        int Schedule { get; set; }
        int Process { get; set; }
        Result Add();
    }

    internal static class BatchManagerStore
    {
        // Key 1 means "no record" to the callers, so keys start at 2.
        private static int _lastKey = 1;

        public static readonly List<ITask> Tasks = new List<ITask>();
        public static readonly List<ISchedule> Schedules = new List<ISchedule>();
        public static readonly List<ITaskLog> TaskLogs = new List<ITaskLog>();

        public static int NextKey() => ++_lastKey;

        public static Result Fill(List<object> list, IEnumerable<object> rows)
        {
            list.Clear();
            list.AddRange(rows);
            return list.Count > 0 ? Result.Success : new Result(0, ResultSeverity.INFORMATION, "No data found.") { IsNoDataFound = true };
        }
    }

    internal class Server : IServer
    {
        public string Name { get; set; }
    }

    internal class BatchTask : ITask
    {
        private object _condition;

        public BatchTask(IAccessUser user)
        {
            UserInfo = user;
        }

        public int TaskKey { get; set; }
        public string TaskName { get; set; }
        public string TaskType { get; set; }
        public string Moniker { get; set; }
        public string UccappletName { get; set; }
        public IAccessUser UserInfo { get; }
        public IEnumerable<ISchedule> Schedule => BatchManagerStore.Schedules.Where(s => s.Task.TaskKey == TaskKey).ToList();

        public T GetCondition<T>() => _condition is T condition ? condition : default;

        public void SetCondition<T>(T condition) => _condition = condition;

        public Result LoadByKey()
        {
            if (!(BatchManagerStore.Tasks.FirstOrDefault(t => t.TaskKey == TaskKey) is BatchTask stored))
                return new Result(0, ResultSeverity.ERROR, $"Task {TaskKey} does not exist.") { IsNoDataFound = true };
            (TaskName, TaskType, Moniker, UccappletName, _condition) = (stored.TaskName, stored.TaskType, stored.Moniker, stored.UccappletName, stored._condition);
            return Result.Success;
        }

        public Result Add()
        {
            TaskKey = BatchManagerStore.NextKey();
            BatchManagerStore.Tasks.Add(this);
            return Result.Success;
        }

        /// <summary>The stored task is this object, so its values are already kept.</summary>
        public Result Update() => BatchManagerStore.Tasks.Contains(this)
            ? Result.Success
            : new Result(0, ResultSeverity.ERROR, $"Task {TaskKey} was never added.");
    }

    internal class Schedule : ISchedule
    {
        public int ScheduleKey { get; private set; }
        public ITask Task { get; set; }
        public IServer Server { get; set; }
        public ITimeSchedule TimeSchedule { get; set; }
        public BatchScheduleStatus ScheduleStatus { get; set; }
        public BatchTaskStatus TaskStatus { get; set; }
        public DateTime LastModifiedDateTime { get; private set; }

        public Result Add()
        {
            ScheduleKey = BatchManagerStore.NextKey();
            LastModifiedDateTime = DateTime.Now;
            BatchManagerStore.Schedules.Add(this);
            return Result.Success;
        }
    }

    internal class TimeSchedule : ITimeSchedule
    {
        public int TimeScheduleKey { get; private set; }
        public TimeScheduleType ScheduleType { get; set; }
        public DateTime StartingDate { get; set; }

        public Result SaveTimeSchedule()
        {
            TimeScheduleKey = BatchManagerStore.NextKey();
            return Result.Success;
        }
    }

    internal class TaskLog : ITaskLog
    {
        public ISchedule Schedule { get; set; }
        public string Status { get; set; }
        public string Note { get; set; }
        public DateTime AddedDateTime { get; set; }
    }

    internal class ScheduleCollection : List<object>, IScheduleCollection
    {
        public int MaxRecords { get; set; }

        public Result Load(object criteria, DBOperativeCollection where, DBOperativeCollection sorts, bool loadRelated, bool readOnly, MappingScope scope)
        {
            IEnumerable<object> rows = BatchManagerStore.Schedules.Where(s => where.All(w => w.Matches(s)));
            foreach (IDOperativeByCommonID sort in sorts)
                rows = rows.OrderByDescending(sort.ValueOf);
            return BatchManagerStore.Fill(this, MaxRecords > 0 ? rows.Take(MaxRecords) : rows);
        }
    }

    internal class TaskLogCollection : List<object>, ITaskLogCollection
    {
        public Result Load(DBOperativeCollection where) =>
            BatchManagerStore.Fill(this, BatchManagerStore.TaskLogs.Where(l => where.All(w => w.Matches(l))));
    }

    /// <summary>The process log of failed jobs; Entries holds what was added, for the host to read.</summary>
    public class BatchProcessingLog : IBatchProcessingLog
    {
        public static readonly List<IBatchProcessingLog> Entries = new List<IBatchProcessingLog>();

        public UserExceptionProcessType ProcessType { get; set; }
        public string ErrorMessage { get; set; }
        public string ObjectName { get; set; }
        public int Schedule { get; set; }
        public int Process { get; set; }

        public Result Add()
        {
            Entries.Add(this);
            return Result.Success;
        }
    }

    public static class BatchManagerProxy
    {
        /// <summary>Runs the schedule's task at once: the component its moniker names, then a task-log entry.</summary>
        public static Result EnqueueWelririxBatchTask(ISchedule schedule)
        {
            Result r;
            try
            {
                IBatchProcess process = (IBatchProcess)ServerApplication.NewComponent(schedule.Task.Moniker);
                r = process.Run(new WelririxBatchTask(schedule, schedule.Task.UserInfo ?? UserSecurityService.CurrentUser));
            }
            catch (Exception e)
            {
                r = new Result(0, ResultSeverity.ERROR, "The batch task failed.", e);
            }
            BatchManagerStore.TaskLogs.Add(new TaskLog
            {
                Schedule = schedule,
                Status = r.IsSuccess ? "Completed" : "Failed",
                Note = Converter.ResultToString(r),
                AddedDateTime = DateTime.Now
            });
            return r;
        }
    }
}

namespace Welririx.Core.BatchManager.BatchTasks
{
    using Welririx.Core.BatchProcessing;

    public interface IWelririxBatchTask
    {
        ISchedule Schedule { get; }
        IAccessUser User { get; }
    }

    public class WelririxBatchTask : IWelririxBatchTask
    {
        public WelririxBatchTask(ISchedule schedule, IAccessUser user)
        {
            Schedule = schedule;
            User = user;
        }

        public ISchedule Schedule { get; }
        public IAccessUser User { get; }
    }
}

namespace Welririx.Core.BatchManager.Logging
{
    public static class BatchManagerLog
    {
        public static void LogSummary(string name, string value) => Console.WriteLine($"{name}: {value}");
    }
}

namespace Welririx.Core.ConfigurationNew.Derived.BatchManager
{
    using Welririx.Core.BatchProcessing;

    public static class BatchManagerConfig
    {
        /// <summary>The default-server setting: the host names the server the tasks run on; none set means no server.</summary>
        public static string DefaultServerName { get; set; }

        public static IServer GetDefaultServer(IAccessUser user) =>
            DefaultServerName == null ? null : new Server { Name = DefaultServerName };
    }
}
