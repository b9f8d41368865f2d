using System.Linq;
using Welririx.Core;
using Welririx.Core.BatchProcessing;
using Xunit;

namespace Welririx.Resources.Tests
{
    public class RunTests : DbTest
    {
        [Fact]
        public void UnknownTaskTypeFailsAndIsLoggedUnderItsSchedule()
        {
            var task = BatchTask("9");

            Result r = new CASSSetup().Run(task);

            Assert.False(r.IsSuccess);
            Assert.Contains("The type 9 is not a supported type", r.ToString());
            Assert.Contains(BatchProcessingLog.Entries, e => e.Schedule == task.Schedule.ScheduleKey && e.ErrorMessage.Contains("type 9"));
        }
    }
}
