/*
 * Runs each task type through CASSSetup.Run as the Batch Manager would, and checks the result, the
 * rows written and the batch log. Type 1 certifies contacts and their seasonal addresses and
 * copies them to the send-to tables. Type 2 applies move updates, type 3 certifies property
 * addresses and street suffixes, and an unknown type fails.
 */
using System.Data;
using Welririx.Core;
using Welririx.Core.BatchProcessing;
using Xunit;

namespace Welririx.Resources.Tests
{
    /// <summary>Each task type as the Batch Manager runs it: CASSSetup.Run with a batch task.</summary>
    public class RunTests : DbTest
    {
        [Fact]
        public void UnknownTaskTypeFailsAndIsLoggedUnderItsSchedule()
        {
            // No type 9 exists, so Run must fail with the type in its message and log the failure
            // under the task's schedule key.
            var task = BatchTask("9");

            Result r = new CASSSetup().Run(task);

            Assert.False(r.IsSuccess);
            Assert.Contains("The type 9 is not a supported type", r.ToString());
            Assert.Contains(BatchProcessingLog.Entries, e => e.Schedule == task.Schedule.ScheduleKey && e.ErrorMessage.Contains("type 9"));
        }

        [Fact]
        public void CertifyContactsWritesContactsSendToTablesAndExceptions()
        {
            // The padded, lower-case street line should come back trimmed and upper-cased; contact
            // 12 has an empty city and should fail with E102.
            Contact(10, " 1234 main st ", "columbus", "oh", "43215");
            Exec("UPDATE resources.contact SET seasaddr1 = '55 beach rd', seascity = 'naples', seasstate = 'FL', seaszip = '34102' WHERE cntctkey = 10");
            Contact(12, "9 elm st", "", "OH", "43215");
            // The two send-to rows point at contact 10 through addresscontactkey, and their old
            // addr1 should be overwritten with the contact's certified values.
            Exec("INSERT INTO billing.sendbillto (addresscontactkey, addr1) VALUES (10, 'old'); INSERT INTO billing.sendcopiesto (addresscontactkey, addr1) VALUES (10, 'old')");
            var task = BatchTask("1");
            CASSSetup setup = new CASSSetup();

            Result r = setup.Run(task);

            // No run option: a warning, the option saved to the task as Invalidated, and the run goes on.
            Assert.True(r.IsSuccess, r.ToString());
            Assert.Contains("CassValidationRunOption is not supplied", r.ToString());
            Assert.Equal("Invalidated", task.Schedule.Task.GetCondition<CassTaskCondition>().CassValidationRunOption);
            // Two contacts are read and only contact 10 has a seasonal address; only contact 10
            // passes, so each updated count is 1.
            Assert.Equal((2, 1, 1, 1), (setup.NumberOfContacts, setup.NumberOfSeasonals, setup.ContactsUpdated, setup.SeasonalsUpdated));
            DataRow passed = Row("SELECT * FROM resources.contact WHERE cntctkey = 10");
            Assert.Equal(("1234 MAIN ST", "COLUMBUS", "OH", "34", 1, "55 BEACH RD", 1),
                (passed["addr1"], passed["city"], passed["state"], passed["dpc"], passed["cassver"], passed["seasaddr1"], passed["seascassver"]));
            foreach (string table in new[] { "sendbillto", "sendcopiesto" })
            {
                DataRow copy = Row($"SELECT addr1, dpc, seasaddr1 FROM billing.{table}");
                Assert.Equal(("1234 MAIN ST", "34", "55 BEACH RD"), (copy[0], copy[1], copy[2]));
            }
            // A failed contact keeps its address as entered but gets cassver 0, the error code,
            // its description and a validation date.
            DataRow failed = Row("SELECT * FROM resources.contact WHERE cntctkey = 12");
            Assert.Equal(("9 elm st", 0, "E102", "The city is missing."), (failed["addr1"], failed["cassver"], failed["cassvalidationstatus"], failed["cassvalidationdesc"]));
            Assert.NotEqual(System.DBNull.Value, failed["cassvalidationdt"]);
        }

        [Fact]
        public void MoveUpdateForwardsCertifiesAndRecordsFailingSeasonalAddresses()
        {
            // Contact 20's seasonal state is spelled out, so the forwarded main address is
            // certified while the seasonal one fails with E103 and stays as entered.
            Contact(20, "100 old mill rd", "worthington", "OH", "43004");
            Exec("UPDATE resources.contact SET seasaddr1 = '7 lake st', seascity = 'erie', seasstate = 'Pennsylvania', seaszip = '16501' WHERE cntctkey = 20");
            Contact(21, "1 a st", "akron", "OH", "44301");
            // Contact 21's seasonal address is blank, and the test expects no seasonal status to
            // be written for it.
            Exec("UPDATE resources.contact SET seasaddr1 = '', seaszip = '' WHERE cntctkey = 21");

            Result r = new CASSSetup().Run(BatchTask("2"));

            Assert.True(r.IsSuccess, r.ToString());
            DataRow moved = Row("SELECT * FROM resources.contact WHERE cntctkey = 20");
            Assert.Equal(("200 NEW MILL RD", "COLUMBUS", "43215", "00", 1), (moved["addr1"], moved["city"], moved["zip"], moved["dpc"], moved["cassver"]));
            Assert.Equal(("7 lake st", 0, "E103"), (moved["seasaddr1"], moved["seascassver"], moved["seascassvalidationstatus"]));
            Assert.Equal(System.DBNull.Value, Row("SELECT seascassvalidationstatus FROM resources.contact WHERE cntctkey = 21")[0]);
        }

        [Fact]
        public void CertifyAddressesCorrectsAddressesAndAddsMissingSuffixes()
        {
            // Address 30 should pass, 31 has a non-numeric zip and should fail with E104, and 33
            // was certified in 2020, changed in 2021 and expired in 2022, so the Invalidated run
            // must leave it alone. Address 32 is inserted with session_replication_role set to
            // replica, which skips triggers and so foreign key checks, letting its suffix pkwy
            // exist without a streetsuffix row.
            Exec("INSERT INTO property.streetsuffix VALUES ('st', 'Street'); INSERT INTO property.addrstnm VALUES (2, 'main', 'st');" +
                 "INSERT INTO property.address (addrkey, stno, stname, suffix, city, state, zip) VALUES (30, '12b', 'main', 'st', 'dublin', 'oh', '43017'), (31, '5', 'oak', NULL, 'dublin', 'OH', 'abc');" +
                 "INSERT INTO property.address (addrkey, stno, stname, suffix, city, state, zip, cassisvalid, cassvalidationdt, moddttm, expdate) VALUES (33, '3', 'elm', 'st', 'dublin', 'OH', '43017', 'Y', '2020-01-01', '2021-01-01', '2022-01-01');" +
                 "SET session_replication_role = replica; INSERT INTO property.address (addrkey, stno, stname, suffix, city, state, zip) VALUES (32, '77', 'river', 'pkwy', 'dublin', 'OH', '43017'); RESET session_replication_role");

            Result r = new CASSSetup().Run(BatchTask("3", "Invalidated"));

            Assert.True(r.IsSuccess, r.ToString());
            DataRow passed = Row("SELECT * FROM property.address WHERE addrkey = 30");
            // Worked values for address 30: stno 12b becomes 12B, its sort number is the leading
            // 12, fullstno repeats 12B and predir is a single space.
            Assert.Equal(("12B", "MAIN", "ST", " ", "DUBLIN", "Y", "12B", 12), (passed["stno"], passed["stname"], passed["suffix"], passed["predir"], passed["city"], passed["cassisvalid"], passed["fullstno"], passed["stnosortas"]));
            DataRow failed = Row("SELECT * FROM property.address WHERE addrkey = 31");
            Assert.Equal(("oak", "N", "E104"), (failed["stname"], failed["cassisvalid"], failed["cassvalidationstatus"]));
            Assert.Equal("elm", Row("SELECT stname FROM property.address WHERE addrkey = 33")[0]);
            // The missing suffix is expected to be added as PKWY with its code as description,
            // while the existing st becomes ST and keeps Street.
            Assert.Equal("PKWY=PKWY,ST=Street", Row("SELECT string_agg(code || '=' || description, ',' ORDER BY code) FROM property.streetsuffix")[0]);
            Assert.Equal("ST", Row("SELECT suffix FROM property.addrstnm")[0]);
            // As in RuleTests, no trigger on a property table may be left disabled.
            Assert.Equal(0L, Row("SELECT count(*) FROM pg_trigger WHERE tgrelid::regclass::text LIKE 'property.%' AND tgenabled <> 'O'")[0]);
        }
    }
}
