/*
 * Tests scheduling the Certify Contacts, Certify Addresses and Move Updates tasks through
 * CASSSetup, and reading them back through GetCASSTaskLog. Each test assigns the static
 * BatchManagerConfig.DefaultServerName before it constructs CASSSetup, and the Log helper turns
 * the task log into one string so a single assertion can check its order and contents.
 */
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.ConfigurationNew.Derived.BatchManager;
using Welririx.Core.Security;
using Xunit;

namespace Welririx.Resources.Tests
{
    /// <summary>The admin screen's calls: Schedule* and GetCASSTaskLog on the Batch Manager.</summary>
    public class ScheduleTests : DbTest
    {
        /// <summary>
        /// Each row becomes TaskName:Status:flag, where the flag is True once EndTime is later than
        /// DateTime.MinValue. Rows are joined with ';', for example "Certify
        /// Contacts:Success:True".
        /// </summary>
        private static string Log(CASSSetup setup, bool supportsMoveUpdates) => string.Join(";",
            setup.GetCASSTaskLog(UserSecurityService.CurrentUser, supportsMoveUpdates).Rows.Cast<DataRow>()
                .Select(r => $"{r["TaskName"]}:{r["Status"]}:{(System.DateTime)r["EndTime"] > System.DateTime.MinValue}"));

        [Fact]
        public void ScheduleCreatesAndRunsATaskThenQueuesTheExistingTaskAgain()
        {
            BatchManagerConfig.DefaultServerName = "schedule-again";
            Contact(90, "1 a st", "akron", "OH", "44301");
            CASSSetup setup = new CASSSetup();

            Assert.True(setup.ScheduleCertifyContacts(UserSecurityService.CurrentUser).IsSuccess);
            Assert.StartsWith("Success creating schedule task for Certify Contacts.", setup.CassMessage);
            Assert.Equal(1, Row("SELECT cassver FROM resources.contact")[0]);

            // Clearing cassver lets the next assertion, which expects 1 again, show that
            // scheduling the existing task ran it a second time.
            Exec("UPDATE resources.contact SET cassver = NULL");
            Assert.True(setup.ScheduleCertifyContacts(UserSecurityService.CurrentUser).IsSuccess);
            Assert.StartsWith("Success updating task schedule for Certify Contacts.", setup.CassMessage);
            Assert.Equal(1, Row("SELECT cassver FROM resources.contact")[0]);
            Assert.Equal("Certify Contacts:Success:True", Log(setup, true));
        }

        [Fact]
        public void TaskLogListsContactsThenMoveUpdatesWhenSupportedThenAddresses()
        {
            BatchManagerConfig.DefaultServerName = "task-log";
            CASSSetup setup = new CASSSetup();
            setup.ScheduleCertifyAddresses(UserSecurityService.CurrentUser);
            setup.ScheduleMoveUpdates(UserSecurityService.CurrentUser);
            setup.ScheduleCertifyContacts(UserSecurityService.CurrentUser);

            // The log is read in the order Contacts, Move Updates, Addresses, not in the order the
            // tasks were scheduled. Contacts reports the default-value message as its status.
            Assert.Equal("Certify Contacts:CassValidationRunOption is not supplied in CassTaskCondition and will be updated with the default 'Invalidated' value:True;" +
                         "Move Updates:Success:True;Certify Addresses:Success:True", Log(setup, true));
            // With supportsMoveUpdates false, only two entries remain, and Certify Contacts is
            // still first.
            Assert.Equal("Certify Contacts", Log(setup, false).Split(':')[0]);
            Assert.Equal(2, Log(setup, false).Split(';').Length);
        }

        [Fact]
        public void WithoutADefaultServerNothingIsScheduledOrListed()
        {
            BatchManagerConfig.DefaultServerName = null;
            CASSSetup setup = new CASSSetup();

            Result r = setup.ScheduleMoveUpdates(UserSecurityService.CurrentUser);

            // With no server, the failure text is carried by the Result while CassMessage stays
            // empty, and the log has no rows.
            Assert.Equal(("There is no such server", ""), (r.ToString(), setup.CassMessage));
            Assert.Equal("", Log(setup, true));
        }
    }
}
