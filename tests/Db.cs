/*
 * Gives every database test class a shared starting state and small SQL helpers. xUnit builds a
 * new instance for each test, so the constructor signs in, sets the default batch server name and
 * empties the seven contact, billing and property tables before every test. All helpers run
 * through one static Npgsql connection, which Command opens on first use and keeps open. The
 * assembly attribute below turns off parallel test runs, so no two tests use that connection or
 * those tables at once. BatchTask saves a task and a schedule for it, then wraps them as the batch
 * task that CASSSetup.Run takes.
 */
using System.Data;
using Npgsql;
using Welririx.Core.BatchManager.BatchTasks;
using Welririx.Core.BatchProcessing;
using Welririx.Core.ConfigurationNew.Derived.BatchManager;
using Welririx.Core.Security;
using Welririx.Resources;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Welririx.Resources.Tests
{
    /// <summary>The host's part for the tests: a signed-in user, a default server, empty tables and batch tasks.</summary>
    public abstract class DbTest
    {
        protected DbTest()
        {
            UserSecurityService.SignIn();
            BatchManagerConfig.DefaultServerName = "local";
            Exec("DELETE FROM resources.contact; DELETE FROM billing.sendbillto; DELETE FROM billing.sendnoticesto; " +
                 "DELETE FROM billing.sendcopiesto; DELETE FROM property.address; DELETE FROM property.addrstnm; DELETE FROM property.streetsuffix");
        }

        /// <summary>
        /// Opened lazily by the first Command call and not closed here, so it lasts for the whole
        /// test run.
        /// </summary>
        private static NpgsqlConnection _connection;

        private static NpgsqlCommand Command(string sql, object[] values)
        {
            if (_connection == null)
            {
                _connection = new NpgsqlConnection(UserSecurityService.ConnectionString);
                _connection.Open();
            }
            NpgsqlCommand cmd = new NpgsqlCommand(sql, _connection);
            // The parameters carry no names, so Npgsql binds them by position to the $1, $2 ...
            // placeholders in the SQL, as Contact's insert uses them.
            foreach (object value in values)
                cmd.Parameters.Add(new NpgsqlParameter { Value = value });
            return cmd;
        }

        protected static void Exec(string sql, params object[] values)
        {
            using NpgsqlCommand cmd = Command(sql, values);
            cmd.ExecuteNonQuery();
        }

        protected static DataRow Row(string sql, params object[] values)
        {
            DataTable table = Table(sql, values);
            // Gives null when the query returns no rows, so callers that index the result at once
            // depend on a row existing.
            return table.Rows.Count > 0 ? table.Rows[0] : null;
        }

        protected static DataTable Table(string sql, params object[] values)
        {
            using NpgsqlCommand cmd = Command(sql, values);
            DataTable table = new DataTable();
            new NpgsqlDataAdapter(cmd).Fill(table);
            return table;
        }

        protected static void Contact(int key, string addr1, string city, string state, string zip, string type = "OWNER")
        {
            Exec("INSERT INTO resources.contact (cntctkey, contacttype, addr1, city, state, zip) VALUES ($1, $2, $3, $4, $5, $6)",
                key, type, addr1, city, state, zip);
        }

        /// <summary>A task of the given type, added with an enabled schedule, as the Batch Manager hands it to Run.</summary>
        protected static WelririxBatchTask BatchTask(string type, string runOption = null)
        {
            // The condition carries the run option; when none is given it is null, which RunTests
            // expects Run to report as a warning.
            ITask task = Welririx.Core.ServerApplication.NewComponent<ITask>();
            task.TaskName = "Test " + type;
            task.Moniker = "Welririx.Resources.CASSSetup";
            task.TaskType = type;
            task.SetCondition(new CassTaskCondition { CassValidationRunOption = runOption });
            task.Add();
            ISchedule schedule = Welririx.Core.ServerApplication.NewComponent<ISchedule>();
            schedule.Task = task;
            schedule.Add();
            return new WelririxBatchTask(schedule, UserSecurityService.CurrentUser);
        }
    }
}
