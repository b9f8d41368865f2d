/*
 * Checks the rules behind the batch jobs against the database that DbTest empties before each
 * test. Most tests seed contacts or addresses with chosen validation, change and expiry dates.
 * They then run CASSSetup.Run with a task type and run option and read back which rows were
 * certified. Two tests call the protected UpdateContacts and UpdateSeasonalContacts through the
 * Updates subclass with a hand-made DataSet, so they check only what is written, without the
 * engine. Constraints and lookup rows that DbTest does not clear are removed in finally blocks.
 */
using System.Data;
using Welririx.Core;
using Welririx.Core.BatchProcessing;
using Xunit;

namespace Welririx.Resources.Tests
{
    /// <summary>The rules that the batch jobs rest on.</summary>
    public class RuleTests : DbTest
    {
        /// <summary>
        /// Lists, in ascending key order, the contacts whose validation date lies within the last
        /// hour, which separates this run's certifications from the 2020 and 2021 dates seeded
        /// below. string_agg gives NULL over no rows, so the result is then null.
        /// </summary>
        private static string Certified() =>
            Row("SELECT string_agg(cntctkey::text, ',' ORDER BY cntctkey) FROM resources.contact WHERE cassvalidationdt > LOCALTIMESTAMP - interval '1 hour'")[0] as string;

        /// <summary>
        /// From the seeded rows, Invalidated takes 40 (never certified) and 41 (changed after
        /// certification), but not 43 (failed, unchanged since). Validated takes the certified 41
        /// and 42, and All takes 40 to 43. Contact 44 is left out under every option because it has
        /// expired.
        /// </summary>
        [Theory]
        [InlineData("Invalidated", "40,41")]
        [InlineData("Validated", "41,42")]
        [InlineData("All", "40,41,42,43")]
        public void RunOptionChoosesTheContactsToCertify(string option, string expected)
        {
            Contact(40, "1 a st", "akron", "OH", "44301");
            for (int key = 41; key <= 44; key++)
                Contact(key, "1 a st", "akron", "OH", "44301");
            // 41 was certified and changed since; 42 is certified; 43 failed; 44 is 41 expired.
            Exec("UPDATE resources.contact SET cassver = 1, cassvalidationdt = '2020-01-01', moddttm = '2021-01-01' WHERE cntctkey IN (41, 44);" +
                 "UPDATE resources.contact SET expdate = '2022-01-01' WHERE cntctkey = 44;" +
                 "UPDATE resources.contact SET cassver = CASE cntctkey WHEN 42 THEN 1 ELSE 0 END, cassvalidationdt = '2021-01-01', moddttm = '2020-01-01' WHERE cntctkey IN (42, 43)");

            // Task type 1 is the contact certification job, as RunTests shows.
            Assert.True(new CASSSetup().Run(BatchTask("1", option)).IsSuccess);

            Assert.Equal(expected, Certified());
        }

        [Fact]
        public void ContactTypeArrayLimitsTheContactsCertified()
        {
            Contact(50, "1 a st", "akron", "OH", "44301", "owner");
            Contact(51, "1 a st", "akron", "OH", "44301", "TENANT");

            // Contact 50 was stored as lower-case owner yet is the one certified, so the type
            // filter is expected to ignore case; TENANT is left out.
            Assert.True(new CASSSetup { ContactTypeArray = new[] { "OWNER" } }.Run(BatchTask("1", "All")).IsSuccess);

            Assert.Equal("50", Certified());
        }

        /// <summary>
        /// Exposes the protected update methods so a test can hand them a prepared DataSet.
        /// </summary>
        private class Updates : CASSSetup
        {
            public Result Contacts(DataSet data) => UpdateContacts(data);
            public Result Seasonals(DataSet data) => UpdateSeasonalContacts(data);
        }

        [Fact]
        public void SeasonalRowWithAStatusIsAnExceptionEvenWithoutADescription()
        {
            Contact(62, "1 a st", "akron", "OH", "44301");
            Exec("UPDATE resources.contact SET seasaddr1 = '2 b st' WHERE cntctkey = 62");
            DataSet data = new DataSet();
            data.Tables.Add(Table("SELECT cntctkey, seasaddr1, seasaddr2, seascity, seasstate, seaszip, seascarrt, seasdpc, seaslot, seascassbarcode, " +
                                  "seascassvalidationdt, seascassver, seascassvalidationstatus, seascassvalidationdesc FROM resources.contact"));
            // The values follow the selected columns: seascassver 1 with status E9 and no
            // description.
            data.Tables[0].Rows[0].ItemArray = new object[] { 62, "9 Z ST", null, "AKRON", "OH", "44301", null, null, null, null, null, 1, "E9", null };

            Assert.True(new Updates().Seasonals(data).IsSuccess);

            // The status alone must make the row an exception: seasaddr1 keeps 2 b st instead of
            // taking 9 Z ST, and E9 is stored.
            DataRow row = Row("SELECT seasaddr1, seascassvalidationstatus FROM resources.contact WHERE cntctkey = 62");
            Assert.Equal(("2 b st", "E9"), (row[0], row[1]));
        }

        [Fact]
        public void CertifiedContactsKeepFourDpcCharactersAndExceptionsFiftyDescriptionCharacters()
        {
            Contact(60, "1 a st", "akron", "OH", "44301");
            Contact(61, "1 a st", "akron", "OH", "44301");
            DataSet data = new DataSet();
            data.Tables.Add(Table("SELECT cntctkey, addr1, addr2, city, state, zip, carrt, dpc, lot, cassbarcode, cassvalidationdt, cassver, " +
                                  "cassvalidationstatus, cassvalidationdesc FROM resources.contact ORDER BY cntctkey"));
            // Row 60 is certified (cassver 1) with a five-character DPC; row 61 is an exception
            // with a 72-character description.
            data.Tables[0].Rows[0].ItemArray = new object[] { 60, "1 A ST", null, "AKRON", "OH", "44301", "C001", "12345", null, null, null, 1, null, null };
            data.Tables[0].Rows[1].ItemArray = new object[] { 61, "1 A ST", null, "AKRON", "OH", "44301", null, null, null, null, null, 0, "E9", new string('d', 72) };

            Assert.True(new Updates().Contacts(data).IsSuccess);

            // Both writes are expected to succeed, with the DPC cut to 1234 and the description
            // cut to its first 50 characters.
            Assert.Equal("1234", Row("SELECT dpc FROM resources.contact WHERE cntctkey = 60")[0]);
            Assert.Equal(new string('d', 50), Row("SELECT cassvalidationdesc FROM resources.contact WHERE cntctkey = 61")[0]);
        }

        [Fact]
        public void FailingBuilderIsLoggedUnderTheScheduleAndTheOthersStillRun()
        {
            Contact(70, "100 old mill rd", "worthington", "OH", "43004");
            Contact(71, "5 main st", "badtown", "OH", "44301");
            // PostgreSQL compares text with case, so the seeded lower-case badtown passes this
            // check, and only a write of BADTOWN by the job breaks it.
            Exec("ALTER TABLE resources.contact ADD CONSTRAINT test_no_badtown CHECK (city <> 'BADTOWN')");
            try
            {
                var task = BatchTask("2");

                // Type 2 is the move update job. Contact 70 must still move to 200 NEW MILL RD
                // although the update for 71 fails, and the failure must be logged under this
                // schedule's key with the constraint's name.
                Result r = new CASSSetup().Run(task);

                Assert.False(r.IsSuccess);
                Assert.Contains(BatchProcessingLog.Entries, e => e.Schedule == task.Schedule.ScheduleKey && e.ErrorMessage.Contains("test_no_badtown"));
                Assert.Equal("200 NEW MILL RD", Row("SELECT addr1 FROM resources.contact WHERE cntctkey = 70")[0]);
            }
            finally
            {
                // DbTest only deletes rows, so the constraint would stay for later tests if it
                // were not dropped here.
                Exec("ALTER TABLE resources.contact DROP CONSTRAINT test_no_badtown");
            }
        }

        [Fact]
        public void FailingUpperCasePassFailsTheJobAndLeavesForeignKeysEnabled()
        {
            // The two direction codes differ only in case, which the test expects to make the
            // upper-case pass fail.
            Exec("INSERT INTO property.direction VALUES ('n', 'North'), ('N', 'North');" +
                 "INSERT INTO property.address (addrkey, stno, stname, city, state, zip) VALUES (80, '1', 'main', 'dublin', 'OH', '43017')");
            try
            {
                Result r = new CASSSetup().Run(BatchTask("3", "All"));

                Assert.Contains("operation failed in UpdateAddressTableSpecialColumns()", r.ToString());
                // The failed job must leave cassisvalid empty on the address.
                Assert.Equal(System.DBNull.Value, Row("SELECT cassisvalid FROM property.address")[0]);
                // PostgreSQL enforces foreign keys with triggers, and tgenabled 'O' is their
                // normal enabled state, so a count of 0 means no trigger on a property table was
                // left disabled.
                Assert.Equal(0L, Row("SELECT count(*) FROM pg_trigger WHERE tgrelid::regclass::text LIKE 'property.%' AND tgenabled <> 'O'")[0]);
            }
            finally
            {
                // property.direction is not among the tables DbTest empties.
                Exec("DELETE FROM property.direction");
            }
        }
    }
}
