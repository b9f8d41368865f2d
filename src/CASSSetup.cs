/*
 * Runs CASS address work as a batch process and schedules it with the batch manager. Run loads the
 * task, switches to the batch provider when needed, and dispatches on task type "1", "2" or "3" to
 * contact certification, move updates or address certification. Those methods hand the work to
 * processing helpers and copy the helpers' counts back into fields that LogSummary and the public
 * properties expose. The protected Update* methods turn a lookup DataSet into SQL update builders
 * queued on the shared Builder: updates for accepted rows run first, then status-only updates for
 * rejected rows, and the Builder is cleared after each batch. ScheduleTask and GetCASSTaskLog find
 * the newest enabled, uncompleted task with this class's moniker on the default server, and
 * ScheduleTask creates a task, a monthly time schedule and a schedule when none exists.
 */
using System;
using System.Runtime.Serialization;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.BatchManager.BatchTasks;
using Welririx.Core.BatchManager.Logging;
using Welririx.Core.BatchProcessing;
using Welririx.Core.Business;
using Welririx.Core.ConfigurationNew.Derived.BatchManager;
using Welririx.Core.Data;
using Welririx.Core.Data.Mapping;
using Welririx.Core.Data.StmtHandler;
using Welririx.Core.Data.StmtHandler.SqlBuilder;
using Welririx.Resources;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Welririx.Billing;
using System.Reflection;
using Welririx.Core.ConfigurationNew.Derived.Cass;
using Welririx.Property;
using Welririx.Core.Security;

namespace Welririx.Resources
{
    /// <summary>
    /// Batch component with no data store of its own. The component overrides below report success
    /// without writing anything, and the real work happens through the IBatchProcess members and
    /// the public helper methods.
    /// </summary>
    [Serializable()]
    public class CASSSetup : Component, IBatchProcess
    {
        #region Member Variables & Constants

        /// <summary>
        /// Numeric codes carried by Result objects this class raises. CertifyContacts and
        /// CertifyAddresses raise NOTSUPPLIEDCassValidationRunOption as a warning when the task
        /// condition has no run option.
        /// </summary>
        public struct CassResultCodes
        {
            public const long NULLComponent = 0;
            public const long FAILEDOperation = 1;
            public const long FAILEDRunTimeValidation = 2;
            public const long FAILEDBatchValidation = 3;
            public const long FAILEDPresort = 4;
            public const long FAILEDBatchMoveUpdate = 5;
            public const long NOTSUPPLIEDCassValidationRunOption = 6;
            public const long INVALIDCassRunType = 7;
        }

        /// <summary>
        /// Record counts copied from the processing helper after each run. For contact and move
        /// runs, contacts plus seasonals become _noOfRecordsEvaluated.
        /// </summary>
        protected int _numberOfContacts;
        protected int _numberOfSeasonals;
        protected int _numberOfAddresses;
        /// <summary>
        /// Update counts copied from the helper in the same way, exposed through the matching
        /// properties.
        /// </summary>
        protected int _contactsUpdated;
        protected int _seasonalsUpdated;
        protected int _addressesUpdated;
        /// <summary>
        /// Set to each row's CNTCTKEY as the contact update methods walk the lookup table, so after
        /// a call it holds the key of the last row processed.
        /// </summary>
        protected int _contactKey;
        /// <summary>
        /// Set to each row's ADDRKEY inside UpdateAddresses, so after a call it holds the key of
        /// the last row processed.
        /// </summary>
        protected int _addressKey;
        /// <summary>
        /// Contact types taken from the Cass configuration and passed unchanged to
        /// ProcessCertifyContacts.
        /// </summary>
        IEnumerable<string> _contactTypeArray = null;
        /// <summary>
        /// Message for the user, set when ScheduleTask creates a schedule or enqueues an existing
        /// one.
        /// </summary>
        private string _cassMessage = NullDefault.StringDefault;
        /// <summary>
        /// Moniker stamped on every task CreateTask adds, and matched by GetCurrentActiveTask. This
        /// is how scheduling and the task log find the tasks this class created earlier.
        /// </summary>
        private string _cassSetup = "Welririx.Resources.CASSSetup";
        /// <summary>
        /// Applet name written onto every task CreateTask adds.
        /// </summary>
        private string _uccAppletName = "CASSSetupMenuApplet";
        /// <summary>
        /// Provider name from configuration. MailPresort compares it by exact string equality to
        /// choose a presort implementation.
        /// </summary>
        private string _cassProvider = NullDefault.StringDefault;
        private string _cassAssemblyPath = NullDefault.StringDefault;
        private string _cassAssembly = NullDefault.StringDefault;
        private string _cassMoniker = NullDefault.StringDefault;
        private string _bmServerName = NullDefault.StringDefault;
        private string _bmServerPath = NullDefault.StringDefault;
        private string _bmServerPort = NullDefault.StringDefault;
        private int _sleepSeconds = NullDefault.IntDefault;
        private bool _enabled = NullDefault.BoolDefault;
        /// <summary>
        /// Reset to 0 by Run before dispatch, then set by the Certify and Move methods. LogSummary
        /// writes it to the batch log as the total evaluated.
        /// </summary>
        private int _noOfRecordsEvaluated = NullDefault.IntDefault;
        /// <summary>
        /// Batch task of the current run, stored by Run. CertifyProcessing and MoveProcessing
        /// receive it, and ExecuteBuilders dereferences it when a builder fails.
        /// </summary>
        protected IWelririxBatchTask _task;
        /// <summary>
        /// Task condition holding the validation run option. Run loads it from the scheduled task,
        /// the Certify methods default a blank run option, and the Schedule methods set it before
        /// calling ScheduleTask.
        /// </summary>
        private CassTaskCondition _cassTaskCondition;
       
        #endregion


        #region Component Overrides

        /// <summary>
        /// License name reported to the component framework for this feature.
        /// </summary>
        public override string SystemLicense
        {
            get { return "CASS Certification"; }
        }

        /// <summary>
        /// Reads the Cass configuration immediately, so provider, assembly, enabled flag and
        /// contact types are filled before any method runs.
        /// </summary>
        public CASSSetup()
        {
            GetConfigurationSettings();
        }

        /// <summary>
        /// Deserialization path. It does not call GetConfigurationSettings, so the configuration
        /// fields keep their defaults unless they are set through the properties.
        /// </summary>
        public CASSSetup(SerializationInfo info, StreamingContext context) :
            base(info, context) { }

        /// <summary>
        /// No underlying data store; the component persists nothing itself.
        /// </summary>
        public override IComponentData UnderlyingDataStore
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// Add, Update and Delete succeed without doing any work.
        /// </summary>
        public override Result Add()
        {
            return Result.Success;
        }

        public override Result Update()
        {
            return Result.Success;
        }

        public override Result Delete()
        {
            return Result.Success;
        }

        /// <summary>
        /// Enabled flag from configuration; the caller can overwrite it.
        /// </summary>
        public bool Enabled
        {
            get { return _enabled; }
            set { _enabled = value; }
        }

        /// <summary>
        /// Overrides the configured contact types for the next CertifyContacts call.
        /// </summary>
        public IEnumerable<string> ContactTypeArray
        {
            get { return _contactTypeArray; }
            set { _contactTypeArray = value; }
        }

        public string CassProvider
        {
            get { return _cassProvider; }
            set { _cassProvider = value; }
        }

        public string CassAssemblyPath
        {
            get { return _cassAssemblyPath; }
            set { _cassAssemblyPath = value; }
        }

        public string CassAssembly
        {
            get { return _cassAssembly; }
            set { _cassAssembly = value; }
        }

        public string CassMoniker
        {
            get { return _cassMoniker; }
            set { _cassMoniker = value; }
        }

        public string BmServerName
        {
            get { return _bmServerName; }
            set { _bmServerName = value; }
        }

        public string BmServerPath
        {
            get { return _bmServerPath; }
            set { _bmServerPath = value; }
        }

        public string BmServerPort
        {
            get { return _bmServerPort; }
            set { _bmServerPort = value; }
        }

        public int SleepSeconds
        {
            get { return _sleepSeconds; }
            set { _sleepSeconds = value; }
        }

        public int NumberOfContacts
        {
            get { return _numberOfContacts; }
            set { _numberOfContacts = value; }
        }

        public int NumberOfAddresses
        {
            get { return _numberOfAddresses; }
            set { _numberOfAddresses = value; }
        }

        public int NumberOfSeasonals
        {
            get { return _numberOfSeasonals; }
            set { _numberOfSeasonals = value; }
        }

        public int ContactsUpdated
        {
            get { return _contactsUpdated; }
            set { _contactsUpdated = value; }
        }

        public int AddressesUpdated
        {
            get { return _addressesUpdated; }
            set { _addressesUpdated = value; }
        }

        public int SeasonalsUpdated
        {
            get { return _seasonalsUpdated; }
            set { _seasonalsUpdated = value; }
        }

        /// <summary>
        /// Last scheduling message; it stays at its default until ScheduleTask or CreateSchedule
        /// succeeds.
        /// </summary>
        public string CassMessage
        {
            get { return _cassMessage; }
            set { _cassMessage = value; }
        }

        /// <summary>
        /// The user comes from the security service, not from the batch task. Provider and
        /// LoadMissingSuffixList depend on this user even during Run.
        /// </summary>
        private IAccessUser User
        {
            get { return UserSecurityService.CurrentUser; }
        }

        /// <summary>
        /// Default provider of the current user. EnableForeignKeys and
        /// UpdateAddressTableSpecialColumns run their SQL through it.
        /// </summary>
        private CDBProvider Provider
        {
            get { return User.UsersDefaultProvider; }
        }

        #endregion

        #region Batch Process Interface

        /// <summary>
        /// Nothing is interrupted; the method only reports success.
        /// </summary>
        public Result Halt(IWelririxBatchTask task)
        {
            return Result.Success;
        }

        /// <summary>
        /// Loads the scheduled task by key and runs the work that its TaskType names. The catch
        /// turns any exception into an error result. If that load succeeded, the finally always
        /// writes failures to the process log and updates the task. If the load fails, the load
        /// result is returned as is and nothing else runs.
        /// </summary>
        public Result Run(IWelririxBatchTask batchTask)
        {
            // Stays 0 unless a known task type is reached. The default branch and an early
            // exception therefore log with this value.
            UserExceptionProcessType processType = 0;
            // Set per case before the work starts, so the catch below stamps the exception result
            // with the code of the case that was running.
            long exceptionRecLineNbr = 0;
            // Stored before dispatch because the processing helpers and ExecuteBuilders read
            // _task.
            _task = batchTask;
            ITask currentTask = ServerApplication.NewComponent<ITask>();
            // A fresh ITask is loaded by key so that TaskType is read from storage rather than
            // from the schedule's copy.
            currentTask.TaskKey = batchTask.Schedule.Task.TaskKey;

            // If the load fails, r is returned directly: there is no process log entry and no task
            // update.
            Result r = currentTask.LoadByKey();
            if (r.IsSuccess)
            {
                try
                {
                    // Switches to the Batch provider only when no transaction is open and the
                    // current provider is UCCOrcl. Assert is called on the switch result.
                    if (!GetProvider().TransactionHandler.IsOpen
                        && GetProvider().DBProviderType == ProviderType.UCCOrcl)
                    {
                        ServerApplication.SwitchToProvider(this, ProviderType.Batch).Assert();
                    }

                    string taskType = currentTask.TaskType;
                    // The condition is read once per run. CertifyContacts and CertifyAddresses may
                    // default it and save it back before parsing.
                    _cassTaskCondition = batchTask.Schedule.Task.GetCondition<CassTaskCondition>();
                    _noOfRecordsEvaluated = 0;
                    // The batch task's user is the one passed to the helpers, not the
                    // security-service user behind the User property.
                    IAccessUser currentUser = batchTask.User;
                    switch (taskType)
                    {
                        // Each case sets processType and exceptionRecLineNbr before the work
                        // starts, then logs the evaluated total once the work returns.
                        case "1": //Certify Contacts
                            processType = UserExceptionProcessType.COMPONENT;
                            exceptionRecLineNbr = 1350006;
                            r += CertifyContacts(currentUser);
                            LogSummary();
                            break;
                        case "2": //Move Updates
                            processType = UserExceptionProcessType.DTSPACKAGE;
                            exceptionRecLineNbr = 1350007;
                            r += MoveUpdates(currentUser);
                            LogSummary();
                            break;
                        case "3": //Certify Addresses
                            processType = UserExceptionProcessType.MOBILE;
                            exceptionRecLineNbr = 1350005;
                            r += CertifyAddresses(currentUser);
                            LogSummary();
                            break;
                        // An unknown type adds an error. processType is still 0, so the finally
                        // logs that error with the default process type.
                        default:
                            r += new Result(this, 0, ResultSeverity.ERROR, "The type " + taskType + " is not a supported type in CASSSetup");
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Any exception from the dispatched work ends up here, including
                    // ArgumentException from Enum.Parse on an unknown run option.
                    r += new Result(this, exceptionRecLineNbr, ResultSeverity.ERROR, "Unhandled exception CASSSetup. ", e);
                }
                finally
                {
                    // Only failed results are written to the process log, tagged with this run's
                    // schedule key.
                    if (!r.IsSuccess)
                    {
                        r += LogExceptionsIntoProcessLog(processType, r, batchTask.Schedule.ScheduleKey);
                    }
                    // The task is updated on every path after a successful load, and its result
                    // joins r. This is also how a defaulted condition gets saved again.
                    r += batchTask.Schedule.Task.Update();                  
                }

            }
            return r;
        }

        /// <summary>
        /// Treated the same as a halt, which returns success.
        /// </summary>
        public Result TimeExpired(IWelririxBatchTask task)
        {
            return Halt(task);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Certifies contacts through CertifyProcessing using the parsed run option and the contact
        /// types. It then copies four counts back and sets the evaluated total.
        /// </summary>
        public Result CertifyContacts(IAccessUser currentUser)
        {
            Result r = Result.Success;
            CertifyProcessing certifyProcessing = new CertifyProcessing(currentUser, _task);
            // A blank run option gets a warning and is replaced by the member name of
            // CassValidationRunOption.Invalidated.
            if (_cassTaskCondition.CassValidationRunOption.IsNullOrWhitespace())
            {
                r += new Result(this, CassResultCodes.NOTSUPPLIEDCassValidationRunOption, ResultSeverity.WARNING, "CassValidationRunOption is not supplied in CassTaskCondition and will be updated with the default 'Invalidated' value");
                // The default is also set on the scheduled task and saved, so later runs find a
                // run option already present.
                _cassTaskCondition.CassValidationRunOption = CassValidationRunOption.Invalidated.ToString();
                _task.Schedule.Task.SetCondition(_cassTaskCondition);
                r += _task.Schedule.Task.Update();
            }

            // Enum.Parse is case-sensitive. A stored name that matches no member throws
            // ArgumentException, which Run's catch turns into an error result.
            r += certifyProcessing.ProcessCertifyContacts(
                (CassValidationRunOption)Enum.Parse(typeof(CassValidationRunOption), _cassTaskCondition.CassValidationRunOption)
                , _contactTypeArray);
            _numberOfContacts = certifyProcessing.NumberOfContacts;
            _numberOfSeasonals = certifyProcessing.NumberOfSeasonals;
            _contactsUpdated = certifyProcessing.ContactsUpdated;
            _seasonalsUpdated = certifyProcessing.SeasonalsUpdated;
            // Example: 120 contacts and 30 seasonals give an evaluated total of 150.
            _noOfRecordsEvaluated = _numberOfContacts + _numberOfSeasonals;
            return r;
        }

        /// <summary>
        /// Same defaulting and parsing as CertifyContacts, but routed to ProcessCertifyAddresses.
        /// Only the address counts are copied back.
        /// </summary>
        public Result CertifyAddresses(IAccessUser currentUser)
        {
            Result r = Result.Success;
            CertifyProcessing certifyProcessing = new CertifyProcessing(currentUser, _task);
            if (_cassTaskCondition.CassValidationRunOption.IsNullOrWhitespace())
            {
                r += new Result(this, CassResultCodes.NOTSUPPLIEDCassValidationRunOption, ResultSeverity.WARNING, "CassValidationRunOption is not supplied in CassTaskCondition and will be updated with the default 'Invalidated' value");
                _cassTaskCondition.CassValidationRunOption = CassValidationRunOption.Invalidated.ToString();
                _task.Schedule.Task.SetCondition(_cassTaskCondition);
                r += _task.Schedule.Task.Update();
            }
            r += certifyProcessing.ProcessCertifyAddresses(
                 (CassValidationRunOption)Enum.Parse(typeof(CassValidationRunOption), _cassTaskCondition.CassValidationRunOption));
            _numberOfAddresses = certifyProcessing.NumberOfAddresses;
            _addressesUpdated = certifyProcessing.AddressesUpdated;
            // Only addresses count toward the total here; for example, 75 addresses give 75.
            _noOfRecordsEvaluated = _numberOfAddresses;
            return r;
        }

        /// <summary>
        /// Certifies the given bills directly. No run option is checked and _noOfRecordsEvaluated
        /// is left unchanged. Only the contact counts are copied back.
        /// </summary>
        public Result CertifyBills( IAccessUser currentUser, ArrayList arrBills)
        {
            CertifyProcessing certifyProcessing = new CertifyProcessing(currentUser, _task);
            Result r = certifyProcessing.ProcessCertifyBills(arrBills);
            _numberOfContacts = certifyProcessing.NumberOfContacts;
            _contactsUpdated = certifyProcessing.ContactsUpdated;
            return r;
        }

        /// <summary>
        /// Runs move updates through MoveProcessing for the given user. No run option is involved.
        /// Contacts plus seasonals become the evaluated total.
        /// </summary>
        public Result MoveUpdates(IAccessUser currentUser)
        {
            // The object initializer hands the current batch task to MoveProcessing through its
            // _task member.
            MoveProcessing moveProcessing = new MoveProcessing { _task = _task };
            Result r = moveProcessing.ProcessMoveUpdates(currentUser);
            _numberOfContacts = moveProcessing.NumberOfContacts;
            _numberOfSeasonals = moveProcessing.NumberOfSeasonals;
            _contactsUpdated = moveProcessing.ContactsUpdated;
            _seasonalsUpdated = moveProcessing.SeasonalsUpdated;
            _noOfRecordsEvaluated = _numberOfContacts + _numberOfSeasonals;
            return r;
        }

        /// <summary>
        /// Picks a presort implementation by the configured provider name and lets it rewrite
        /// presortData through the ref parameter. The counts come from whichever implementation
        /// ran.
        /// </summary>
        public Result MailPresort(ref DataSet presortData)
        {
            Result r = Result.Success;
            // The comparison is exact and case-sensitive, so "group1" falls through to the error
            // branch.
            if (_cassProvider == "Group1")
            {
                G1PresortProcessing presortProcessing = new G1PresortProcessing();
                // The helper's result replaces r rather than being appended to it.
                r = presortProcessing.ProcessMailPresort(ref presortData);
                _numberOfContacts = presortProcessing.NumberOfContacts;
                _contactsUpdated = presortProcessing.ContactsUpdated;
            }
            else if (_cassProvider == "Satori")
            {
                PresortProcessing presortProcessing = new PresortProcessing();
                r = presortProcessing.ProcessMailPresort(ref presortData);
                _numberOfContacts = presortProcessing.NumberOfContacts;
                _contactsUpdated = presortProcessing.ContactsUpdated;
            }
            else if (_cassProvider == "Anchor")
            {
                AnchorPresortProcessing presortProcessing = new AnchorPresortProcessing();
                r = presortProcessing.ProcessMailPresort(ref presortData);
                _numberOfContacts = presortProcessing.NumberOfContacts;
                _contactsUpdated = presortProcessing.ContactsUpdated;
            }
            else
            {
                // An unsupported provider returns an error and leaves presortData and the counts
                // unchanged.
                r += new Result(this, 0, ResultSeverity.ERROR, "The provider " + _cassProvider + " is not supported in CASSSetup");
            }
            return r;
        }

        /// <summary>
        /// _cassTaskCondition is a struct that Run fills from the task. On a freshly constructed
        /// instance its fields are null until the run option below is set.
        /// </summary>
        public Result ScheduleCertifyContacts(IAccessUser currentUser)
        {
            // Enum.GetName yields the text "Invalidated", the same form that CertifyContacts
            // parses back with Enum.Parse.
            _cassTaskCondition.CassValidationRunOption = Enum.GetName(typeof(CassValidationRunOption), CassValidationRunOption.Invalidated);
            return ScheduleTask(
                "Certify Contacts",
                "1",
                currentUser);
        }

        /// <summary>
        /// Sets the same default run option, then schedules task type "3", the type that CreateTask
        /// stores the condition on.
        /// </summary>
        public Result ScheduleCertifyAddresses(IAccessUser currentUser)
        {
            _cassTaskCondition.CassValidationRunOption = Enum.GetName(typeof(CassValidationRunOption), CassValidationRunOption.Invalidated);
            return ScheduleTask(
                "Certify Addresses",
                "3",
                currentUser);
        }

        /// <summary>
        /// Schedules task type "2" without touching _cassTaskCondition; ScheduleTask uses whatever
        /// the condition currently holds.
        /// </summary>
        public Result ScheduleMoveUpdates(IAccessUser currentUser)
        {
            return ScheduleTask(
                "Move Updates",
                "2",
                currentUser);
        }

        /// <summary>
        /// Builds the task status table for the default server with up to three rows, in this
        /// order: contact certification, optionally move updates, then address certification. If
        /// there is no default server, the table is returned with columns and no rows.
        /// </summary>
        public DataTable GetCASSTaskLog(IAccessUser currentUser, bool supportsMoveUpdates)
        {
            DataTable table = GetInitialCASSTaskLog();
            IServer server = BatchManagerConfig.GetDefaultServer(currentUser);
            if (server != null)
            {
                // A type with no active task adds no row, because AddTaskRowToDataTable skips null
                // tasks.
                ITask certContactTask = GetCurrentActiveTask(_cassSetup, "1", server.Name, currentUser);
                AddTaskRowToDataTable(table, certContactTask);
                if (supportsMoveUpdates)
                {
                    ITask moveUpdatesTask = GetCurrentActiveTask(_cassSetup, "2", server.Name, currentUser);
                    AddTaskRowToDataTable(table, moveUpdatesTask);
                }
                ITask certAddrTask = GetCurrentActiveTask(_cassSetup, "3", server.Name, currentUser);
                AddTaskRowToDataTable(table, certAddrTask);
            }
            return table;
        }

        /// <summary>
        /// Empty table whose five columns follow the order of the array built by GetTaskInfo and
        /// read by GetDataRow.
        /// </summary>
        public DataTable GetInitialCASSTaskLog()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add(new DataColumn("TaskKey", typeof(int)));
            dt.Columns.Add(new DataColumn("TaskName", typeof(string)));
            dt.Columns.Add(new DataColumn("StartTime", typeof(DateTime)));
            dt.Columns.Add(new DataColumn("EndTime", typeof(DateTime)));
            dt.Columns.Add(new DataColumn("Status", typeof(string)));
            return dt;
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Adds up the Hours, Minutes and Seconds components. For example, 1:02:03 gives 3600 + 120
        /// + 3 = 3723.
        /// </summary>
        public int GetSeconds(TimeSpan difference)
        {
            return (difference.Hours * 3600) + (difference.Minutes * 60) + difference.Seconds;
        }

        /// <summary>
        /// Writes the evaluated record total set by the last Certify or Move call to the batch
        /// manager log.
        /// </summary>
        private void LogSummary()
        {
            BatchManagerLog.LogSummary("Total records evaluated", _noOfRecordsEvaluated.ToString());
        }

        /// <summary>
        /// Adds a batch processing log row holding the text of the given result. If NewComponent
        /// returns null, nothing is logged and success is returned.
        /// </summary>
        private Result LogExceptionsIntoProcessLog(UserExceptionProcessType processType, Result res, int scheduleKey)
        {
            Result ret = Result.Success;
            IBatchProcessingLog log = ServerApplication.NewComponent<IBatchProcessingLog>();
            if (log != null)
            {
                log.ProcessType = processType;
                // The whole result chain is converted to text, so every message accumulated in r
                // is stored in this row.
                log.ErrorMessage = Converter.ResultToString(res);
                log.ObjectName = GetType().ToString();
                log.Schedule = scheduleKey;
                log.Process = 1;// Field is not null
                // The caller receives the Add result of the log row, not the result that was
                // logged.
                ret = log.Add();
            }

            return ret;
        }

        /// <summary>
        /// Copies the Cass provider, assembly path, assembly name, moniker, enabled flag and
        /// contact types from configuration into the fields.
        /// </summary>
        private void GetConfigurationSettings()
        {
            // If the "Cass" entry is not a CassConfig, the as-cast gives null and the next line
            // throws NullReferenceException from the constructor.
            CassConfig cassConfig = ServerApplication.ConfigContext.GetConfig("Cass") as CassConfig;

            _cassProvider = cassConfig.Config.CassSettings.Provider;
            _cassAssemblyPath = cassConfig.Config.CassSettings.AssemblyPath;
            _cassAssembly = cassConfig.Config.CassSettings.AssemblyName;
            _cassMoniker = cassConfig.Config.CassSettings.Moniker;
            _enabled = cassConfig.Config.CassSettings.Enabled ;
            _contactTypeArray = cassConfig.Config.CassSettings.ContactTypeArray;
        }

        /// <summary>
        /// Ensures a CASS task of the given type exists and is queued on the default server. If
        /// none is active, a task, a monthly time schedule and an enabled schedule are created. If
        /// one is active, a blank run option is filled in and the task's first enabled schedule is
        /// enqueued.
        /// </summary>
        private Result ScheduleTask(string name, string type, IAccessUser currentUser)
        {
            Result r = Result.Success;
            IServer server = BatchManagerConfig.GetDefaultServer(currentUser);
            if (server != null)
            {
                // All three components are created up front but are only used in the creation
                // branch.
                ITask task = ServerApplication.NewComponent<ITask>(currentUser);
                ITimeSchedule timeSchedule = ServerApplication.NewComponent<ITimeSchedule>(currentUser);
                ISchedule taskSchedule = ServerApplication.NewComponent<ISchedule>(currentUser);

                ITask activeTask = GetCurrentActiveTask(_cassSetup, type, server.Name, currentUser);
                // A missing task, or one whose key is 1 or less, counts as absent.
                // AddTaskRowToDataTable uses the same threshold.
                if (activeTask == null || activeTask.TaskKey <= 1)
                {
                    r = CreateTask(name, type, task);
                    // Each creation step runs only if the previous result equals Result.Success,
                    // so a warning stops the chain as well.
                    if (r == Result.Success)
                    {
                        r += CreateMonthlyTimeSchedule(timeSchedule);
                        if (r == Result.Success)
                        {
                            r += CreateSchedule(taskSchedule, task, timeSchedule, server);
                        }
                    }
                }
                else
                {
                    // The condition is written only when the stored run option is blank, so an
                    // existing run option is kept.
                    if (activeTask.GetCondition<CassTaskCondition>().CassValidationRunOption.IsNullOrWhitespace())
                    {
                        activeTask.SetCondition(_cassTaskCondition);
                        r += activeTask.Update();
                    }

                    if (r.IsSuccess)
                    {
                        // Only the first enabled schedule is enqueued; the loop breaks right after
                        // it.
                        foreach (ISchedule activeTaskSchedule in activeTask.Schedule)
                        {
                            if (activeTaskSchedule.ScheduleStatus == BatchScheduleStatus.Enabled)
                            {
                                BatchManagerProxy.EnqueueWelririxBatchTask(activeTaskSchedule);
                                if (r != Result.Success)
                                {
                                    break;
                                }
                                _cassMessage = "Success updating task schedule for " + activeTask.TaskName + ". Batch Manager is now running the task in the background.";
                                break;
                            }
                            continue;
                        }
                    }
                }
            }
            else
            {
                // With no default server nothing is created or enqueued, and a warning is
                // returned.
                r += new Result(0, ResultSeverity.WARNING, "There is no such server");
            }

            return r;
        }

        /// <summary>
        /// Finds the newest schedule that matches moniker, task type and server name, is enabled
        /// and whose task status is not Completed, and returns that schedule's task. Returns null
        /// when the load fails or finds no data.
        /// </summary>
        private ITask GetCurrentActiveTask(string moniker, string type, string serverName, IAccessUser currentUser)
        {
            DBOperativeCollection ops = new DBOperativeCollection();
            ops.Add(new IDOperativeByCommonID("Core.BatchProcessing", "Schedule.Task.Moniker", ComparisonOperator.EQUAL_TO, moniker));
            ops.Add(new IDOperativeByCommonID("Core.BatchProcessing", "Schedule.Task.TaskType", ComparisonOperator.EQUAL_TO, type));
            ops.Add(new IDOperativeByCommonID("Core.BatchProcessing", "Schedule.TaskStatus", ComparisonOperator.NOT_EQUAL_TO, BatchTaskStatus.Completed));
            ops.Add(new IDOperativeByCommonID("Core.BatchProcessing", "Schedule.ScheduleStatus", ComparisonOperator.EQUAL_TO, BatchScheduleStatus.Enabled));
            ops.Add(new IDOperativeByCommonID("Core.BatchProcessing", "Schedule.Server.Name", ComparisonOperator.EQUAL_TO, serverName));

            DBOperativeCollection sorts = new DBOperativeCollection();
            sorts.Add(new IDOperativeByCommonID("Core.BatchProcessing", "Schedule.LastModifiedDateTime", OrderByDirection.DESCENDING));

            IScheduleCollection listOfSchedules = ServerApplication.NewComponent<IScheduleCollection>(currentUser);
            // One record, combined with the descending sort on LastModifiedDateTime, keeps only
            // the most recently modified matching schedule.
            listOfSchedules.MaxRecords = 1;

            Result r = listOfSchedules.Load(null, ops, sorts, true, true, MappingScope.All);
            if (r.IsSuccess && !r.IsNoDataFound)
            {
                ISchedule schedule = (ISchedule)listOfSchedules[0];
                ITask task = schedule.Task;
                return task;
            }

            return null;
        }

        /// <summary>
        /// Fills in name, moniker, type and applet name on the new task and adds it.
        /// </summary>
        private Result CreateTask(string name, string type, ITask task)
        {
            // Only type "3" stores the condition when created. Other types get a run option later,
            // through ScheduleTask's existing-task branch or the defaulting in the Certify
            // methods.
            if (type == "3")
            {
                task.SetCondition(_cassTaskCondition);
            }
            task.TaskName = name;
            task.Moniker = _cassSetup;
            task.TaskType = type;
            task.UccappletName = _uccAppletName;
            return task.Add();
        }

        /// <summary>
        /// Monthly schedule with the default starting date, saved immediately so the schedule can
        /// reference it.
        /// </summary>
        private Result CreateMonthlyTimeSchedule(ITimeSchedule timeSchedule)
        {
            timeSchedule.ScheduleType = TimeScheduleType.Monthly;
            timeSchedule.StartingDate = NullDefault.DateTimeDefault;
            return timeSchedule.SaveTimeSchedule();
        }

        /// <summary>
        /// Links server, time schedule and task in an enabled schedule, adds it, and enqueues it
        /// only if the add succeeded.
        /// </summary>
        private Result CreateSchedule(ISchedule taskSchedule, ITask task, ITimeSchedule timeSchedule, IServer server)
        {
            Result r = Result.Success;
            taskSchedule.Server = server;
            taskSchedule.TimeSchedule = timeSchedule;
            taskSchedule.Task = task;
            taskSchedule.ScheduleStatus = BatchScheduleStatus.Enabled;
            r = taskSchedule.Add();
            // The schedule is handed to the batch manager only after it has been stored.
            if (r == Result.Success)
            {
                BatchManagerProxy.EnqueueWelririxBatchTask(taskSchedule);
            }

            if (r == Result.Success)
            {
                _cassMessage = "Success creating schedule task for " + task.TaskName + ". Batch Manager is now running the task in the background.";
            }
            return r;
        }


        /// <summary>
        /// Adds one status row when the task exists and its key is above 1; otherwise the table is
        /// left as it is.
        /// </summary>
        private void AddTaskRowToDataTable(DataTable dt, ITask task)
        {
            if (task != null && task.TaskKey > 1)
            {
                object[] taskInfo = GetTaskInfo(task);
                DataRow dr = GetDataRow(dt, taskInfo);
                dt.Rows.Add(dr);

            }
        }

        /// <summary>
        /// Copies the five-element array into a new row by position. Key and times are converted to
        /// int and DateTime to match the column types.
        /// </summary>
        private DataRow GetDataRow(DataTable dt, object[] taskInfo)
        {
            DataRow dr = dt.NewRow();
            dr["TaskKey"] = Convert.ToInt32(taskInfo[0]);
            dr["TaskName"] = taskInfo[1];
            dr["StartTime"] = Convert.ToDateTime(taskInfo[2]);
            dr["EndTime"] = Convert.ToDateTime(taskInfo[3]);
            dr["Status"] = taskInfo[4];
            return dr;
        }

        /// <summary>
        /// Builds [key, name, start, end, status] for a task. Status and end time come from the
        /// last log of the task's newest schedule.
        /// </summary>
        private object[] GetTaskInfo(ITask task)
        {
            object[] data = new object[5];
            int taskKey = task.TaskKey;
            string taskName = task.TaskName;
            // The start time is never set and stays DateTime.MinValue; the end time stays MinValue
            // unless a completed log is found.
            DateTime sTime = DateTime.MinValue;
            DateTime eTime = DateTime.MinValue;
            // "active" is kept when there is no schedule, no log, or a log with a null note.
            string status = "active";
            IScheduleCollection sc = ServerApplication.NewComponent<IScheduleCollection>(task.UserInfo);
            DBOperativeCollection taskWhere = new DBOperativeCollection();
            taskWhere.Add(new IDOperativeByCommonID("Core.BatchProcessing", "Schedule.Task.TaskKey", ComparisonOperator.EQUAL_TO, taskKey));
            DBOperativeCollection sorts = new DBOperativeCollection();
            sorts.Add(new IDOperativeByCommonID("Core.BatchProcessing", "Schedule.LastModifiedDateTime", OrderByDirection.DESCENDING));
            sc.MaxRecords = 1;
            // Same newest-first, one-record load as GetCurrentActiveTask, filtered only by task
            // key.
            Result r2 = sc.Load(null, taskWhere, sorts, true, true, MappingScope.All);
            if (r2.IsSuccess && !r2.IsNoDataFound && sc.Count > 0)
            {
                ISchedule schedule = (ISchedule)sc[0];
                int scheduleKey = schedule.ScheduleKey;
                ITaskLogCollection tlc = ServerApplication.NewComponent<ITaskLogCollection>(task.UserInfo);
                DBOperativeCollection logWhere = new DBOperativeCollection();
                logWhere.Add(new IDOperativeByCommonID("Core.BatchProcessing", "TaskLog.Schedule.ScheduleKey", ComparisonOperator.EQUAL_TO, scheduleKey));
                // Every log of that schedule is loaded, and the last one in collection order is
                // treated as the latest.
                tlc.Load(logWhere);
                if (tlc.Count > 0)
                {
                    ITaskLog tl = (ITaskLog)tlc[tlc.Count - 1];
                    if (tl.Note != null)
                    {
                        status = tl.Note;
                    }
                    // The match ignores case, so "Completed" and "COMPLETED" both set the end time
                    // to the log's added time.
                    if (tl.Status.ToLower() == "completed")
                    {
                        eTime = tl.AddedDateTime;
                    }
                }
            }
            data[0] = taskKey;
            data[1] = taskName;
            data[2] = sTime;
            data[3] = eTime;
            data[4] = status;

            return data;
        }
        #endregion




        /// <summary>
        /// Created on first use and shared by every Update* method. Each method clears it after
        /// executing a batch so that the next GetAll returns only newly queued builders.
        /// </summary>
        private SqlBuilderStorageService _builder;
        protected SqlBuilderStorageService Builder
        {
            get
            {
                if (_builder is null )
                    _builder = new SqlBuilderStorageService();
                return _builder;
            }
        }

        /// <summary>
        /// Writes CASS results for contacts from the first table of lookupData. Accepted rows
        /// update address, barcode and version columns on the contact and on the three send-to
        /// tables. Rejected rows only update the contact's validation date, version, status and
        /// description.
        /// </summary>
        protected Result UpdateContacts(DataSet lookupData)
        {
            Result r = Result.Success;
            ServerApplication.LogEntry("CASSSetup:UpdateContacts()", ResultSeverity.INFORMATION, 0, "Started Update Contact Addresses in the database Process");
            try
            {
                IList<DataRow> exceptions = new List<DataRow>();
                // Only Tables[0] is read; rows are taken in table order.
                for (int i = 0; i < lookupData.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = lookupData.Tables[0].Rows[i];
                    int cntctKey = CASSHelper.GetIntValue(dr["CNTCTKEY"]);
                    _contactKey = cntctKey;
                    string validStatus = CASSHelper.GetStringValue(dr["CASSVALIDATIONSTATUS"]);
                    int cassVer = CASSHelper.GetIntValue(dr["CASSVER"]);
                    
                    string dpc = CASSHelper.GetStringValue(dr["DPC"]);
                    // DPC is cut to its first four characters; for example, "12345" becomes
                    // "1234".
                    if (dpc.Length > 4)
                    {
                        dpc = dpc.Substring(0, 4);
                    }

                    // A delegate declared inside the loop, so it captures this row and this row's
                    // DPC. It applies the same ten columns to every builder it is given.
                    var cntctData = new Action<IUpdateSqlBuilder>(sqlBuilder =>
                    {
                        sqlBuilder
                            .SetValueFor("ADDR1", CASSHelper.GetStringValue(dr["ADDR1"]), typeof(string))
                            .SetValueFor("ADDR2", CASSHelper.GetStringValue(dr["ADDR2"]), typeof(string))
                            .SetValueFor("CITY", CASSHelper.GetStringValue(dr["CITY"]), typeof(string))
                            .SetValueFor("STATE", CASSHelper.GetStringValue(dr["STATE"]), typeof(string))
                            .SetValueFor("ZIP", CASSHelper.GetStringValue(dr["ZIP"]), typeof(string))
                            .SetValueFor("CARRT", CASSHelper.GetStringValue(dr["CARRT"]), typeof(string))
                            .SetValueFor("DPC", dpc, typeof(string))
                            .SetValueFor("LOT", CASSHelper.GetStringValue(dr["LOT"]), typeof(string))
                            .SetValueFor("CASSBARCODE", CASSHelper.GetIntValue(dr["CASSBARCODE"]), typeof(int))
                            .SetValueFor("CASSVER", cassVer, typeof(int));
                    });

                    // A row is accepted only when CASSVER is set and positive and no validation
                    // status is present. A row with CASSVER 0, or with a status, goes to the
                    // rejected list.
                    if (cassVer != NullDefault.IntDefault && cassVer > 0 && validStatus == NullDefault.StringDefault)
                    {
                        //UPDATE CONTACT TABLE FIRST
                        var cntctBuilder = Builder.CreateUpdateBuilderFor<IContact>();
                        cntctData(cntctBuilder);
                        cntctBuilder
                            .SetValueFor("CASSVALIDATIONDT", CASSHelper.GetDateTimeValueWithNull(dr["CASSVALIDATIONDT"]), typeof(DateTime))
                            .SetValueFor("CASSVALIDATIONSTATUS", System.DBNull.Value, typeof(string))
                            .SetValueFor("CASSVALIDATIONDESC", System.DBNull.Value, typeof(string));
                        // The contact update is keyed by CNTCTKEY.
                        cntctBuilder.Where.SetValueFor("CNTCTKEY", cntctKey, typeof(int), false);

                        //TABLES THAT HOLD CONTACT VALUES
                        var sendBillToBuilder = Builder.CreateUpdateBuilderFor<ISendBillTo>();
                        cntctData(sendBillToBuilder);
                        // The send-to tables are matched on ADDRESSCONTACTKEY against the same
                        // contact key.
                        sendBillToBuilder.Where.SetValueFor("ADDRESSCONTACTKEY", cntctKey, typeof(int), false);

                        var sendNoticesToBuilder = Builder.CreateUpdateBuilderFor<ISendNoticesTo>();
                        cntctData(sendNoticesToBuilder);
                        sendNoticesToBuilder.Where.SetValueFor("ADDRESSCONTACTKEY", cntctKey, typeof(int), false);

                        var sendCopiesToBuilder = Builder.CreateUpdateBuilderFor<ISendCopiesTo>();
                        cntctData(sendCopiesToBuilder);
                        sendCopiesToBuilder.Where.SetValueFor("ADDRESSCONTACTKEY", cntctKey, typeof(int), false);
                    }
                    else
                    {
                        // Rejected rows are kept for the second, status-only pass.
                        exceptions.Add(dr);
                    }
                }

                // execute builders
                r += ExecuteBuilders(Builder.GetAll());

                // Clearing here keeps the accepted-row builders out of the rejected-row batch
                // queued next.
                Builder.Clear();

                foreach (DataRow dr in exceptions)
                {
                    int cntctKey = CASSHelper.GetIntValue(dr["CNTCTKEY"]);
                    string validStatus = CASSHelper.GetStringValue(dr["CASSVALIDATIONSTATUS"]);
                    string validDesc = CASSHelper.GetStringValue(dr["CASSVALIDATIONDESC"]);
                    // A description longer than 50 characters keeps only the first 50; for
                    // example, a 60-character text is cut to 50.
                    if (validDesc.Length > 50)
                    {
                        validDesc = validDesc.Substring(0, 50);
                    }

                    //UPDATE CONTACT TABLE FIRST
                    var cntctBuilder = Builder.CreateUpdateBuilderFor<IContact>();
                    cntctBuilder
                        .SetValueFor("CASSVALIDATIONDT", CASSHelper.GetDateTimeValueWithNull(dr["CASSVALIDATIONDT"]), typeof(DateTime))
                        .SetValueFor("CASSVER", CASSHelper.GetIntValue(dr["CASSVER"]), typeof(int))
                        .SetValueFor("CASSVALIDATIONSTATUS", validStatus, typeof(string))
                        .SetValueFor("CASSVALIDATIONDESC", validDesc, typeof(string));
                    cntctBuilder.Where.SetValueFor("CNTCTKEY", cntctKey, typeof(int), false);
                }
                
                // execute exceptions builder
                if (exceptions.Count > 0)
                {
                    // The second batch runs only when at least one row was rejected.
                    r += ExecuteBuilders(Builder.GetAll());

                    Builder.Clear();
                }
            }
            catch (System.Exception ex)
            {
                r += new Result(3, ResultSeverity.ERROR, "UNHANDLED exception occoured in UpdateContacts()", ex);
                // Builders queued before the exception are dropped so they do not run with the
                // next batch.
                Builder.Clear();
            }

            ServerApplication.LogEntry("CASSSetup:UpdateContacts()", ResultSeverity.INFORMATION, 0, "Finished Update Contact Addresses in the database Process");
            return r;
        }

        /// <summary>
        /// Executes each builder and keeps going after a failure. Failures are added to the
        /// returned result and written to the process log under the current task's schedule key.
        /// </summary>
        private Result ExecuteBuilders(IEnumerable<ITableInfoSqlBuilder> builder)
        {
            var result = Result.Success;
            int noOfRows = 0;

            foreach (var currentBuilder in builder)
            {
                ServerApplication.LogEntry("CASSSetup", ResultSeverity.INFORMATION, 0, $"Executing builder for {currentBuilder.Table}");
                // noOfRows is refilled by each Execute call and then used in that builder's
                // success message.
                var res = currentBuilder.Execute(true, ref noOfRows);
                if (res.HasFailed)
                {
                    // The log write result is asserted, and the builder's failure joins the
                    // returned result.
                    LogExceptionsIntoProcessLog(UserExceptionProcessType.MOBILE, res, _task.Schedule.ScheduleKey).Assert();
                    result += res;
                }
                else
                    ServerApplication.LogEntry("CASSSetup", ResultSeverity.INFORMATION, 0, $"Successfully updated {noOfRows} record(s) on {currentBuilder.Table}");
            }

            return result;
        }

        /// <summary>
        /// Writes CASS results for service addresses with the four parent-key constraints turned
        /// off. Accepted rows get the full cleaned address plus derived street-number columns, and
        /// rejected rows get only validation fields. The finally then adds suffix codes that are
        /// still missing and turns the constraints back on.
        /// </summary>
        protected Result UpdateAddresses(DataSet lookupData)
        {
            Result r = Result.Success;
            ServerApplication.LogEntry("CASSSetup:UpdateAddresses()", ResultSeverity.INFORMATION, 0, "Started Update Service Addresses in the database Process");            
            try
            {
                IList<DataRow> exceptions = new List<DataRow>();
                for (int i = 0; i < lookupData.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = lookupData.Tables[0].Rows[i];
                    int addrKey = CASSHelper.GetIntValue(dr["ADDRKEY"]);
                    string stno = CASSHelper.GetStringValue(dr["STNO"]);
                    
                    // Direction and suffix are uppercased. A value equal to
                    // NullDefault.StringDefault becomes a single space, and POSTDIR and STSUB get
                    // the same treatment.
                    string predir = CASSHelper.GetStringValue(dr["PREDIR"]).ToUpper();
                    if (predir == NullDefault.StringDefault)
                    {
                        predir = " ";
                    }
                    
                    string stname = CASSHelper.GetStringValue(dr["STNAME"]);
                    
                    string suffix = CASSHelper.GetStringValue(dr["SUFFIX"]).ToUpper();
                    if (suffix == NullDefault.StringDefault)
                    {
                        suffix = " ";
                    }

                    string postdir = CASSHelper.GetStringValue(dr["POSTDIR"]).ToUpper();
                    if (postdir == NullDefault.StringDefault)
                    {
                        postdir = " ";
                    }

                    string stsub = CASSHelper.GetStringValue(dr["STSUB"]);
                    if (stsub == NullDefault.StringDefault)
                    {
                        stsub = " ";
                    }

                    string validFlag = CASSHelper.GetStringValue(dr["CASSISVALID"]);

                    string validStatus = CASSHelper.GetStringValue(dr["CASSVALIDATIONSTATUS"]);
                    _addressKey = addrKey;
                    // A row is accepted only when CASSISVALID is exactly "Y" and no validation
                    // status is present; "y" or a set status sends it to the rejected list.
                    if (validFlag != NullDefault.StringDefault && validFlag == "Y" && validStatus == NullDefault.StringDefault)
                    {
                        // One reused address object. FullStreetNumber and StreetNumberSortAs are
                        // read while this builder is being filled, before the next row changes the
                        // street number.
                        var usAddr = GetUnLoadedAddressObject(stno);

                        // update property address
                        IUpdateSqlBuilder addrBuilder = Builder.CreateUpdateBuilderFor<IAddress>();
                        addrBuilder
                            .SetValueFor("STNO", stno, typeof(string))
                            .SetValueFor("PREDIR", predir, typeof(string))
                            .SetValueFor("STNAME", stname, typeof(string))
                            .SetValueFor("SUFFIX", suffix, typeof(string))
                            .SetValueFor("POSTDIR", postdir, typeof(string))
                            .SetValueFor("STSUB", stsub, typeof(string))
                            .SetValueFor("CITY", CASSHelper.GetStringValue(dr["CITY"]), typeof(string))
                            .SetValueFor("STATE", CASSHelper.GetStringValue(dr["STATE"]), typeof(string))
                            .SetValueFor("ZIP", CASSHelper.GetStringValue(dr["ZIP"]), typeof(string))
                            .SetValueFor("CASSISVALID", validFlag, typeof(string))
                            .SetValueFor("CASSVALIDATIONDT", CASSHelper.GetDateTimeValueWithNull(dr["CASSVALIDATIONDT"]), typeof(DateTime))
                            .SetValueFor("CASSVALIDATIONSTATUS", DBNull.Value, typeof(string))
                            .SetValueFor("CASSVALIDATIONDESC", DBNull.Value, typeof(string))
                            .SetValueFor("FULLSTNO", usAddr.FullStreetNumber, typeof(string))
                            .SetValueFor("STNOSORTAS", usAddr.StreetNumberSortAs, typeof(int));
                        // The address update is keyed by ADDRKEY.
                        addrBuilder.Where.SetValueFor("ADDRKEY", addrKey, typeof(int), false);
                    }
                    else
                    {
                        exceptions.Add(dr);
                    }
                }

                // update invalid foreign keys
                try
                {
                    // temporarly disable all foreign keys
                    r += EnableForeignKeys("PROPERTY", "ADDRESS", false);
                    // Turned off in the same order in which the finally turns them back on:
                    // ADDRESS, ADDRSTNM, STREETSUFFIX, DIRECTION.
                    r += EnableForeignKeys("PROPERTY", "ADDRSTNM", false);
                    r += EnableForeignKeys("PROPERTY", "STREETSUFFIX", false);
                    r += EnableForeignKeys("PROPERTY", "DIRECTION", false);

                    // Uppercases the suffix and direction codes before the queued address updates
                    // run.
                    r += UpdateAddressTableSpecialColumns();
                    if (!r.IsSuccess)
                    {
                        r += new Result(0, ResultSeverity.ERROR, " operation failed in UpdateAddressTableSpecialColumns()." + Converter.ResultToString(r));
                        // Returning here still runs the finally, so missing suffixes are added and
                        // constraints re-enabled even when the uppercase step fails.
                        return r;
                    }

                    // Past the early return, r is known to be successful, so this block always
                    // runs.
                    if (r.IsSuccess)
                    {
                        // execute address updates
                        r += ExecuteBuilders(Builder.GetAll());

                        // Clears the accepted-row builders before the rejected-row builders are
                        // queued.
                        Builder.Clear();
                        
                        // update invalid addresses
                        foreach (DataRow dr in exceptions)
                        {
                            int addrKey = CASSHelper.GetIntValue(dr["ADDRKEY"]);
                            string validFlag = CASSHelper.GetStringValue(dr["CASSISVALID"]);
                            string validStatus = CASSHelper.GetStringValue(dr["CASSVALIDATIONSTATUS"]);
                            string validDesc = CASSHelper.GetStringValue(dr["CASSVALIDATIONDESC"]);
                            if (validDesc.Length > 50)
                            {
                                validDesc = validDesc.Substring(0, 50);
                            }

                            // Rejected addresses get only date, flag, status and a description cut
                            // to 50 characters.
                            var addrBuilder = Builder.CreateUpdateBuilderFor<IAddress>();
                            addrBuilder
                                .SetValueFor("CASSVALIDATIONDT", CASSHelper.GetDateTimeValueWithNull(dr["CASSVALIDATIONDT"]), typeof(DateTime))
                                .SetValueFor("CASSISVALID", validFlag, typeof(string))
                                .SetValueFor("CASSVALIDATIONSTATUS", validStatus, typeof(string))
                                .SetValueFor("CASSVALIDATIONDESC", validDesc, typeof(string));
                            addrBuilder.Where.SetValueFor("ADDRKEY", addrKey, typeof(int), false);
                        }

                        // execute invalid address builders
                        if (exceptions.Count > 0)
                        {
                            // The second batch runs only when at least one address was rejected.
                            r += ExecuteBuilders(Builder.GetAll());

                            Builder.Clear();
                        }
                    }
                }
                finally
                {
                    // add missing suffixes
                    r += AddMissingSuffixes();
                    
                    // re-enable all foreign keys
                    r += EnableForeignKeys("PROPERTY", "ADDRESS", true);
                    // This runs on every exit from the inner try, including the early return and
                    // exceptions. Each re-enable result joins r.
                    r += EnableForeignKeys("PROPERTY", "ADDRSTNM", true);
                    r += EnableForeignKeys("PROPERTY", "STREETSUFFIX", true);
                    r += EnableForeignKeys("PROPERTY", "DIRECTION", true);
                }
            }
            catch (System.Exception ex)
            {
                r += new Result(3, ResultSeverity.ERROR, "UNHANDLED exception occoured in UpdateAddresses()", ex);
                // Builders left from the failed pass are dropped so they do not run in a later
                // call.
                Builder.Clear();
            }
           
            ServerApplication.LogEntry("CASSSetup:UpdateAddresses()", ResultSeverity.INFORMATION, 0, "Finished Update Service Addresses in the database Process");
            return r;
        }

        /// <summary>
        /// Address object created once and reused for every row, to compute derived street-number
        /// values.
        /// </summary>
        private IUSAddress _address;
        /// <summary>
        /// Lazily creates the address component, sets the street number and returns the shared
        /// instance. Callers must read its derived values before the next call changes the street
        /// number.
        /// </summary>
        private IUSAddress GetUnLoadedAddressObject(string stno)
        {
            if (_address == null)
            {
                _address = ServerApplication.NewComponent<IAddress>() as IUSAddress;
                if (_address is null)
                {
                    // A component that is not an IUSAddress leads to an error result being
                    // asserted.
                    new Result(this, 0, ResultSeverity.ERROR, "Only USAddresses are currently supported for validation").Assert();
                }
            }
            _address.StreetNumber = stno;
            return _address;
        }

        /// <summary>
        /// Same accept/reject split as UpdateContacts, but each accepted row updates only the
        /// contact table, in a single builder that also clears the validation status and
        /// description.
        /// </summary>
        protected Result UpdateMovedContacts(DataSet lookupData)
        {
            Result r = Result.Success;
            ServerApplication.LogEntry("CASSSetup", ResultSeverity.INFORMATION, 0, "Started Update Moved Contact Addresses in the database Process");
            try
            {
                IList<DataRow> exceptions = new List<DataRow>();
                for (int i = 0; i < lookupData.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = lookupData.Tables[0].Rows[i];
                    int cntctKey = CASSHelper.GetIntValue(dr["CNTCTKEY"]);
                    string dpc = CASSHelper.GetStringValue(dr["DPC"]);
                    int cassVer = CASSHelper.GetIntValue(dr["CASSVER"]);
                    string validStatus = CASSHelper.GetStringValue(dr["CASSVALIDATIONSTATUS"]);
                    string validDesc = CASSHelper.GetStringValue(dr["CASSVALIDATIONDESC"]);
                    _contactKey = cntctKey;

                    // Truncation matches UpdateContacts: the description is cut to 50 characters
                    // and DPC to 4.
                    if (validDesc.Length > 50)
                    {
                        validDesc = validDesc.Substring(0, 50);
                    }
                    if (dpc.Length > 4)
                    {
                        dpc = dpc.Substring(0, 4);
                    }

                    // Same acceptance rule: CASSVER set and positive, with no validation status.
                    if (cassVer != NullDefault.IntDefault && cassVer > 0 && validStatus == NullDefault.StringDefault)
                    {
                        IUpdateSqlBuilder cntctBuilder = Builder.CreateUpdateBuilderFor<IContact>();
                        cntctBuilder
                            .SetValueFor("ADDR1", CASSHelper.GetStringValue(dr["ADDR1"]), typeof(string))
                            .SetValueFor("ADDR2", CASSHelper.GetStringValue(dr["ADDR2"]), typeof(string))
                            .SetValueFor("CITY", CASSHelper.GetStringValue(dr["CITY"]), typeof(string))
                            .SetValueFor("STATE", CASSHelper.GetStringValue(dr["STATE"]), typeof(string))
                            .SetValueFor("ZIP", CASSHelper.GetStringValue(dr["ZIP"]), typeof(string))
                            .SetValueFor("CARRT", CASSHelper.GetStringValue(dr["CARRT"]), typeof(string))
                            .SetValueFor("DPC", dpc, typeof(string))
                            .SetValueFor("LOT", CASSHelper.GetStringValue(dr["LOT"]), typeof(string))
                            .SetValueFor("CASSBARCODE", CASSHelper.GetIntValue(dr["CASSBARCODE"]), typeof(int))
                            .SetValueFor("CASSVER", cassVer, typeof(int))
                            .SetValueFor("CASSVALIDATIONDT", CASSHelper.GetDateTimeValueWithNull(dr["CASSVALIDATIONDT"]), typeof(DateTime))
                            .SetValueFor("CASSVALIDATIONSTATUS", DBNull.Value, typeof(string))
                            .SetValueFor("CASSVALIDATIONDESC", DBNull.Value, typeof(string));
                        cntctBuilder.Where.SetValueFor("CNTCTKEY", cntctKey, typeof(int), false);
                    }
                    else
                    {
                        // Rejected rows are updated in the second pass.
                        exceptions.Add(dr);
                    }
                }
                // execute builders
                r += ExecuteBuilders(Builder.GetAll());

                // The accepted batch has run; the Builder is emptied for the rejected rows.
                Builder.Clear();

                foreach (DataRow dr in exceptions)
                {
                    int cntctKey = CASSHelper.GetIntValue(dr["CNTCTKEY"]);
                    string validStatus = CASSHelper.GetStringValue(dr["CASSVALIDATIONSTATUS"]);
                    string validDesc = CASSHelper.GetStringValue(dr["CASSVALIDATIONDESC"]);

                    if (validDesc.Length > 50)
                    {
                        validDesc = validDesc.Substring(0, 50);
                    }

                    // Rejected contacts get validation date, version, status and the truncated
                    // description only.
                    var cntctBuilder = Builder.CreateUpdateBuilderFor<IContact>();
                    cntctBuilder
                        .SetValueFor("CASSVALIDATIONDT", CASSHelper.GetDateTimeValueWithNull(dr["CASSVALIDATIONDT"]), typeof(DateTime))
                        .SetValueFor("CASSVER", CASSHelper.GetIntValue(dr["CASSVER"]), typeof(int))
                        .SetValueFor("CASSVALIDATIONSTATUS", validStatus, typeof(string))
                        .SetValueFor("CASSVALIDATIONDESC", validDesc, typeof(string));
                    cntctBuilder.Where.SetValueFor("CNTCTKEY", cntctKey, typeof(int), false);
                }
                // execute exceptions builder
                if (exceptions.Count > 0)
                {
                    r += ExecuteBuilders(Builder.GetAll());

                    Builder.Clear();
                }
            }
            catch (System.Exception ex)
            {
                r += new Result(3, ResultSeverity.ERROR, "UNHANDLED exception occoured in UpdateMovedContacts()", ex);
                // Pending builders are discarded after an exception.
                Builder.Clear();
            }
            ServerApplication.LogEntry("CASSSetup", ResultSeverity.INFORMATION, 0, "Finished Update Moved Contact Addresses in the database Process");
            return r;
        }

        /// <summary>
        /// Seasonal version of UpdateContacts working on SEAS* columns. Accepted rows update the
        /// contact and the three send-to tables; rejected rows update only the seasonal validation
        /// fields.
        /// </summary>
        protected Result UpdateSeasonalContacts(DataSet lookupData)
        {
            Result r = Result.Success;
            ServerApplication.LogEntry("CASSSetup:UpdateSeasonalContacts()", ResultSeverity.INFORMATION, 0, "Started Update Seasonal Contact Addresses in the database Process");
            try
            {
                IList<DataRow> exceptions = new List<DataRow>();
                for (int i = 0; i < lookupData.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = lookupData.Tables[0].Rows[i];
                    int cntctKey = CASSHelper.GetIntValue(dr["CNTCTKEY"]);
                    string seasonalDpc = CASSHelper.GetStringValue(dr["SEASDPC"]);
                    int seasonalCassVer = CASSHelper.GetIntValue(dr["SEASCASSVER"]);
                    string validStatus = CASSHelper.GetStringValue(dr["SEASCASSVALIDATIONSTATUS"]);
                    string validDesc = CASSHelper.GetStringValue(dr["SEASCASSVALIDATIONDESC"]);
                    if (validDesc.Length > 50)
                    {
                        validDesc = validDesc.Substring(0, 50);
                    }
                    if (seasonalDpc.Length > 4)
                    {
                        seasonalDpc = seasonalDpc.Substring(0, 4);
                    }

                    // Declared per row, so it captures this row and its truncated seasonal DPC; it
                    // applies ten SEAS* columns to each builder it is given.
                    var cntctData = new Action<IUpdateSqlBuilder>(sqlBuilder =>
                    {
                        sqlBuilder
                            .SetValueFor("SEASADDR1", CASSHelper.GetStringValue(dr["SEASADDR1"]), typeof(string))
                            .SetValueFor("SEASADDR2", CASSHelper.GetStringValue(dr["SEASADDR2"]), typeof(string))
                            .SetValueFor("SEASCITY", CASSHelper.GetStringValue(dr["SEASCITY"]), typeof(string))
                            .SetValueFor("SEASSTATE", CASSHelper.GetStringValue(dr["SEASSTATE"]), typeof(string))
                            .SetValueFor("SEASZIP", CASSHelper.GetStringValue(dr["SEASZIP"]), typeof(string))
                            .SetValueFor("SEASCARRT", CASSHelper.GetStringValue(dr["SEASCARRT"]), typeof(string))
                            .SetValueFor("SEASDPC", seasonalDpc, typeof(string))
                            .SetValueFor("SEASLOT", CASSHelper.GetStringValue(dr["SEASLOT"]), typeof(string))
                            .SetValueFor("SEASCASSBARCODE", CASSHelper.GetIntValue(dr["SEASCASSBARCODE"]), typeof(int))
                            .SetValueFor("SEASCASSVER", seasonalCassVer, typeof(int));
                    });

                    // A row is accepted only when SEASCASSVER is set and positive and there is no
                    // seasonal validation status.
                    if (seasonalCassVer != NullDefault.IntDefault && seasonalCassVer > 0 && validStatus == NullDefault.StringDefault)
                    {
                        //UPDATE CONTACT TABLE FIRST
                        var cntctBuilder = Builder.CreateUpdateBuilderFor<IContact>();
                        cntctData(cntctBuilder);
                        cntctBuilder
                            .SetValueFor("SEASCASSVALIDATIONDT", CASSHelper.GetDateTimeValueWithNull(dr["SEASCASSVALIDATIONDT"]), typeof(DateTime))
                            .SetValueFor("SEASCASSVALIDATIONSTATUS", DBNull.Value, typeof(string))
                            .SetValueFor("SEASCASSVALIDATIONDESC", DBNull.Value, typeof(string));
                        cntctBuilder.Where.SetValueFor("CNTCTKEY", cntctKey, typeof(int), false);

                        //TABLES THAT HOLD CONTACT VALUES
                        var sendBillToBuilder = Builder.CreateUpdateBuilderFor<ISendBillTo>();
                        cntctData(sendBillToBuilder);
                        sendBillToBuilder.Where.SetValueFor("ADDRESSCONTACTKEY", cntctKey, typeof(int), false);

                        var sendNoticesToBuilder = Builder.CreateUpdateBuilderFor<ISendNoticesTo>();
                        cntctData(sendNoticesToBuilder);
                        sendNoticesToBuilder.Where.SetValueFor("ADDRESSCONTACTKEY", cntctKey, typeof(int), false);

                        var sendCopiesToBuilder = Builder.CreateUpdateBuilderFor<ISendCopiesTo>();
                        cntctData(sendCopiesToBuilder);
                        sendCopiesToBuilder.Where.SetValueFor("ADDRESSCONTACTKEY", cntctKey, typeof(int), false);
                    }
                    else
                    {
                        exceptions.Add(dr);
                    }
                }
                // execute builders
                r += ExecuteBuilders(Builder.GetAll());

                // Clears the accepted batch before queuing the rejected rows.
                Builder.Clear();

                foreach (DataRow dr in exceptions)
                {
                    int cntctKey = CASSHelper.GetIntValue(dr["CNTCTKEY"]);
                    string validStatus = CASSHelper.GetStringValue(dr["SEASCASSVALIDATIONSTATUS"]);
                    string validDesc = CASSHelper.GetStringValue(dr["SEASCASSVALIDATIONDESC"]);
                    if (validDesc.Length > 50)
                    {
                        validDesc = validDesc.Substring(0, 50);
                    }

                    // Rejected rows get only the seasonal validation date, status and a
                    // description cut to 50 characters.
                    var cntctBuilder = Builder.CreateUpdateBuilderFor<IContact>();
                    cntctBuilder
                        .SetValueFor("SEASCASSVALIDATIONDT", CASSHelper.GetDateTimeValueWithNull(dr["SEASCASSVALIDATIONDT"]), typeof(DateTime))
                        .SetValueFor("SEASCASSVALIDATIONSTATUS", validStatus, typeof(string))
                        .SetValueFor("SEASCASSVALIDATIONDESC", validDesc, typeof(string));
                    cntctBuilder.Where.SetValueFor("CNTCTKEY", cntctKey, typeof(int), false);
                }

                // execute exception builder
                if (exceptions.Count > 0)
                {
                    r += ExecuteBuilders(Builder.GetAll());

                    Builder.Clear();
                }
            }
            catch (System.Exception ex)
            {
                r += new Result(3, ResultSeverity.ERROR, "UNHANDLED exception occoured in UpdateSeasonalContacts()", ex);
                Builder.Clear();
            }

            ServerApplication.LogEntry("CASSSetup:UpdateSeasonalContacts()", ResultSeverity.INFORMATION, 0, "Finished Update Seasonal Contact Addresses in the database Process");
            return r;
        }

        /// <summary>
        /// Seasonal version of UpdateMovedContacts: each accepted row gets one contact builder for
        /// the SEAS* columns, and the send-to tables are not touched.
        /// </summary>
        protected Result UpdateMovedSeasonalContacts(DataSet lookupData)
        {
            Result r = Result.Success;
            ServerApplication.LogEntry("CASSSetup:UpdateMovedSeasonalContacts()", ResultSeverity.INFORMATION, 0, "Started Update Moved Seasonal Contact Addresses in the database Process");
            try
            {
                IList<DataRow> exceptions = new List<DataRow>();
                for (int i = 0; i < lookupData.Tables[0].Rows.Count; i++)
                {
                    DataRow dr = lookupData.Tables[0].Rows[i];
                    int cntctKey = CASSHelper.GetIntValue(dr["CNTCTKEY"]);
                    string dpc = CASSHelper.GetStringValue(dr["SEASDPC"]);
                    int cassVer = CASSHelper.GetIntValue(dr["SEASCASSVER"]);
                    string validStatus = CASSHelper.GetStringValue(dr["SEASCASSVALIDATIONSTATUS"]);
                    string validDesc = CASSHelper.GetStringValue(dr["SEASCASSVALIDATIONDESC"]);

                    if (validDesc.Length > 50)
                    {
                        validDesc = validDesc.Substring(0, 50);
                    }
                    if (dpc.Length > 4)
                    {
                        dpc = dpc.Substring(0, 4);
                    }

                    // Same acceptance rule applied to the seasonal version and status.
                    if (cassVer != NullDefault.IntDefault && cassVer > 0 && validStatus == NullDefault.StringDefault)
                    {
                        IUpdateSqlBuilder cntctBuilder = Builder.CreateUpdateBuilderFor<IContact>();
                        cntctBuilder
                            .SetValueFor("SEASADDR1", CASSHelper.GetStringValue(dr["SEASADDR1"]), typeof(string))
                            .SetValueFor("SEASADDR2", CASSHelper.GetStringValue(dr["SEASADDR2"]), typeof(string))
                            .SetValueFor("SEASCITY", CASSHelper.GetStringValue(dr["SEASCITY"]), typeof(string))
                            .SetValueFor("SEASSTATE", CASSHelper.GetStringValue(dr["SEASSTATE"]), typeof(string))
                            .SetValueFor("SEASZIP", CASSHelper.GetStringValue(dr["SEASZIP"]), typeof(string))
                            .SetValueFor("SEASCARRT", CASSHelper.GetStringValue(dr["SEASCARRT"]), typeof(string))
                            .SetValueFor("SEASDPC", dpc, typeof(string))
                            .SetValueFor("SEASLOT", CASSHelper.GetStringValue(dr["SEASLOT"]), typeof(string))
                            .SetValueFor("SEASCASSBARCODE", CASSHelper.GetIntValue(dr["SEASCASSBARCODE"]), typeof(int))
                            .SetValueFor("SEASCASSVER", cassVer, typeof(int))
                            .SetValueFor("SEASCASSVALIDATIONSTATUS", DBNull.Value, typeof(string))
                            .SetValueFor("SEASCASSVALIDATIONDESC", DBNull.Value, typeof(string));
                        cntctBuilder.Where.SetValueFor("CNTCTKEY", cntctKey, typeof(int), false);
                    }
                    else
                    {
                        exceptions.Add(dr);
                    }
                }
                // execute builders
                r += ExecuteBuilders(Builder.GetAll());

                // Emptied before the rejected-row pass.
                Builder.Clear();
                foreach (DataRow dr in exceptions)
                {
                    int cntctKey = CASSHelper.GetIntValue(dr["CNTCTKEY"]);
                    string validStatus = CASSHelper.GetStringValue(dr["SEASCASSVALIDATIONSTATUS"]);
                    string validDesc = CASSHelper.GetStringValue(dr["SEASCASSVALIDATIONDESC"]);

                    if (validDesc.Length > 50)
                    {
                        validDesc = validDesc.Substring(0, 50);
                    }

                    var cntctBuilder = Builder.CreateUpdateBuilderFor<IContact>();
                    // Rejected rows write the seasonal version, status and a description cut to 50
                    // characters.
                    cntctBuilder
                        .SetValueFor("SEASCASSVER", CASSHelper.GetIntValue(dr["SEASCASSVER"]), typeof(int))
                        .SetValueFor("SEASCASSVALIDATIONSTATUS", validStatus, typeof(string))
                        .SetValueFor("SEASCASSVALIDATIONDESC", validDesc, typeof(string));
                    cntctBuilder.Where.SetValueFor("CNTCTKEY", cntctKey, typeof(int), false);
                }
                // execute exceptions builder
                if (exceptions.Count > 0)
                {
                    r += ExecuteBuilders(Builder.GetAll());

                    Builder.Clear();
                }
            }
            catch (System.Exception ex)
            {
                r += new Result(3, ResultSeverity.ERROR, "UNHANDLED exception occoured in UpdateMovedSeasonalContacts()", ex);
                Builder.Clear();
            }
            ServerApplication.LogEntry("CASSSetup:UpdateMovedSeasonalContacts()", ResultSeverity.INFORMATION, 0, "Finished Update Moved Seasonal Contact Addresses in the database Process");
            return r;
        }

        /// <summary>
        /// Runs one non-select statement inside the user's transaction. It commits when everything
        /// succeeded and rolls back otherwise. If the transaction cannot be started, the statement
        /// is not run.
        /// </summary>
        protected Result ExecuteNonSelectQuery(string p_sSqlQuery, IAccessUser p_objUser, DBParameterCollection p_objParameterCollection)
        {
            Result r = Result.Success;
            // The begin result is added to r, so a failed begin skips execution and both commit
            // and rollback.
            r += p_objUser.BeginTransaction("ExecuteNonSelectQuery");
            if (r.IsSuccess)
            {
                try
                {
                    r += DataServices.ExecSQLNonSelect(p_objUser.GetProvider(), p_sSqlQuery, p_objParameterCollection);
                }
                catch (Exception e)
                {
                    r += new Result(0, ResultSeverity.ERROR, "Exception occurred in ExecuteNonSelectQuery()", e);
                }
                // An exception raised by the statement has already been turned into an error, so
                // it leads to rollback as well.
                if (r.IsSuccess)
                {
                    r += p_objUser.CommitTransaction("ExecuteNonSelectQuery");
                }
                else
                {
                    r += p_objUser.RollBackTransaction("ExecuteNonSelectQuery");
                }
            }
            return r;
        }

        /// <summary>
        /// Fills p_SPReturn with the result of the query through the user's provider, adding a
        /// generic error when the call fails.
        /// </summary>
        protected Result ExecuteQuery(IAccessUser user, string p_SQLString, ref DataSet p_SPReturn)
        {
            Result r = Result.Success;
            r += DataServices.ExecSQL(user.GetProvider(), p_SQLString, null, ref p_SPReturn);
            if (!r.IsSuccess)
            {
                r += new Result(0, ResultSeverity.ERROR, "SQL Query failed in ExecuteQuery().");
            }
            return r;
        }

        /// <summary>
        /// Runs four uppercase updates in order: suffix codes, address suffix and directions,
        /// street-name suffixes, direction codes. It stops after the first failure.
        /// </summary>
        protected Result UpdateAddressTableSpecialColumns()
        {
            Result r = Result.Success;
            ServerApplication.LogEntry("CASSSetup:UpdateAddressTableSpecialColumns()", ResultSeverity.INFORMATION, 0, "Started Update Address Table Special Columns in the database Process");
            
            ArrayList list = new ArrayList();
            list.Add(GetStreetSuffixCode_UpdateQuery());
            list.Add(GetAddressStreetSuffix_UpdateQuery());
            list.Add(GetStreetNameStreetSuffix_UpdateQuery());
            list.Add(GetDirectionCode_UpdateQuery());

            // Once any query fails, r stays failed and the loop breaks, so the later queries are
            // skipped.
            foreach (StringBuilder sqlStr in list)
            {
                r += DataServices.ExecSQLNonSelect(Provider, sqlStr.ToString(), null);
                if (!r.IsSuccess)
                {
                    break;
                }
            }

            ServerApplication.LogEntry("CASSSetup:UpdateAddressTableSpecialColumns()", ResultSeverity.INFORMATION, 0, "Finished Update Address Table Special Columns in the database Process");
            return r;
        }

        /// <summary>
        /// Adds a street suffix record for each distinct address suffix that has no matching code.
        /// Each new record uses the suffix as both code and description, and adding stops at the
        /// first failure.
        /// </summary>
        protected Result AddMissingSuffixes()
        {
            Result r = Result.Success;
            ServerApplication.LogEntry("CASSSetup:AddMissingSuffixes()", ResultSeverity.INFORMATION, 0, "Started adding missing street suffixes in the database process");
            IList<string> missingSuffixes = new List<string>();
            r += LoadMissingSuffixList(ref missingSuffixes);

            if (r.IsSuccess)
            {
                foreach (string missingSuffix in missingSuffixes)
                {
                    IStreetSuffix oSuffix = ServerApplication.NewComponent<IStreetSuffix>();
                    oSuffix.Code = missingSuffix;
                    oSuffix.Description = missingSuffix;
                    // Code and description are both the suffix text; for example, "BLVD" gets
                    // description "BLVD".
                    r += oSuffix.Add();
                    if (r.HasFailed)
                    {
                        break;
                    }
                }
            }
            ServerApplication.LogEntry("CASSSetup:AddMissingSuffixes()", ResultSeverity.INFORMATION, 0, "Finished adding missing street suffixes in the database process");
            return r;
        }

        /// <summary>
        /// Calls the stored procedure metadata.p_EnableParentForeignKeys with owner, table name and
        /// "Y" or "N", through the User's default provider.
        /// </summary>
        private Result EnableForeignKeys(string p_sOwner, string p_sTableName, bool enabled)
        {
            Result r = Result.Success;
            ServerApplication.LogEntry("CASSSetup:EnableForeignKeys()", ResultSeverity.INFORMATION, 0, $"Started EnableForeignKeys for {p_sOwner}.{p_sTableName} {(enabled ? "true" : "false")}");
            DBParameterCollection param = new DBParameterCollection();
            param.Add(new DBParameter("ownerName", p_sOwner, DBParameter.ParameterDestination.Input));
            param.Add(new DBParameter("tableName", p_sTableName, DBParameter.ParameterDestination.Input));
            param.Add(new DBParameter("enabled", enabled ? "Y" : "N", DBParameter.ParameterDestination.Input));
            int rows = 0;
            // r is replaced by the procedure result; the affected row count is not used.
            r = DataServices.ExecSqlNonSelect(Provider,
                new DBStmtAndAll("metadata.p_EnableParentForeignKeys", param, DBStatementType.StoredProcedure),
                out rows);
            ServerApplication.LogEntry("CASSSetup:EnableForeignKeys()", ResultSeverity.INFORMATION, 0, "Completed EnableForeignKeys");
            return r;
        }

        /// <summary>
        /// Uppercases every street suffix code so it can match the uppercased address suffixes.
        /// </summary>
        private StringBuilder GetStreetSuffixCode_UpdateQuery()
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("UPDATE PROPERTY.STREETSUFFIX SET CODE = UPPER(CODE)");
            return sbSQL;
        }

        /// <summary>
        /// Runs the missing-suffix query and appends each row's first column as text to the
        /// caller's list.
        /// </summary>
        private Result LoadMissingSuffixList(ref IList<string> missingSuffixes)
        {
            Result r = Result.Success;
            DataSet ds = new DataSet();
            r += ExecuteQuery(this.User, GetMissingStreetSuffixCode_SelectQuery(), ref ds);
            if (r.IsSuccess && ds.Tables[0].Rows.Count > 0)
            {
                for (int i = 0; i < ds.Tables[0].Rows.Count; i++)
                {
                    // ItemArray[0] is the SUFFIX column of the DISTINCT select.
                    missingSuffixes.Add(ds.Tables[0].Rows[i].ItemArray[0].ToString());
                }
            }
            return r;
        }

        /// <summary>
        /// Selects each distinct address suffix that does not appear among the street suffix codes.
        /// </summary>
        private String GetMissingStreetSuffixCode_SelectQuery()
        {
            StringBuilder sQuery = new StringBuilder();
            sQuery.Append("SELECT DISTINCT pa.SUFFIX FROM PROPERTY.ADDRESS pa ");
            sQuery.Append("WHERE pa.SUFFIX NOT IN (SELECT psf.CODE FROM PROPERTY.STREETSUFFIX psf) ");
            return sQuery.ToString();
        }

        /// <summary>
        /// Uppercases suffix, post-direction and pre-direction on every address row.
        /// </summary>
        private StringBuilder GetAddressStreetSuffix_UpdateQuery()
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("UPDATE PROPERTY.ADDRESS SET SUFFIX = UPPER(SUFFIX), POSTDIR = UPPER(POSTDIR), PREDIR = UPPER(PREDIR)");
            return sbSQL;
        }

        /// <summary>
        /// Uppercases the suffix on every street name row.
        /// </summary>
        private StringBuilder GetStreetNameStreetSuffix_UpdateQuery()
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("UPDATE PROPERTY.ADDRSTNM SET SUFFIX = UPPER(SUFFIX)");
            return sbSQL;
        }

        /// <summary>
        /// Uppercases every direction code.
        /// </summary>
        private StringBuilder GetDirectionCode_UpdateQuery()
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Append("UPDATE PROPERTY.DIRECTION SET CODE = UPPER(CODE)");
            return sbSQL;
        }
    }
}
