/*
 * Checks CASSHelper and CASSSetup.MailPresort on in-memory data, with no database, as other
 * modules call them. Rows builds a one-table DataSet whose ten columns carry an optional prefix,
 * such as SEAS for seasonal addresses. Each test then reads back what was written into those rows,
 * into a contact, or into the helper's and setup's counters. Two tests cover the engine assembly
 * path: a disabled setup never loads it, and an enabled one throws when it cannot.
 */
using System;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Xunit;

namespace Welririx.Resources.Tests
{
    /// <summary>CASSHelper's calls to the engine and CASSSetup.MailPresort, as other modules make them.</summary>
    public class HelperTests
    {
        /// <summary>
        /// Each string array fills columns in order from ADDR1, so a four-value row leaves CARRT
        /// and every later column empty (DBNull). The typed CASSVER and CASSVALIDATIONDT columns
        /// let the asserts compare against ints and dates.
        /// </summary>
        private static DataSet Rows(string prefix, params string[][] rows)
        {
            DataTable table = new DataTable();
            foreach (string column in new[] { "ADDR1", "CITY", "STATE", "ZIP", "CARRT", "DPC", "CASSVER", "CASSVALIDATIONDT", "CASSVALIDATIONSTATUS", "CASSVALIDATIONDESC" })
                table.Columns.Add(prefix + column, column == "CASSVER" ? typeof(int) : column == "CASSVALIDATIONDT" ? typeof(DateTime) : typeof(string));
            foreach (string[] row in rows)
                table.Rows.Add(row);
            DataSet data = new DataSet();
            data.Tables.Add(table);
            return data;
        }

        [Fact]
        public void ContactAndSeasonalCollectionsAreCertifiedAndCountedApart()
        {
            CASSHelper helper = new CASSHelper(new CASSSetup());
            // The second contact's zip has only four digits and is expected to fail with E104,
            // while the lower-case state oh of the first still passes.
            DataSet contacts = Rows("", new[] { "12 pine st", "kent", "oh", "44240" }, new[] { "3 oak st", "kent", "OH", "4424" });
            DataSet seasonals = Rows("SEAS", new[] { "318 gulf blvd", "naples", "FL", "34102-1234" });

            Assert.True(helper.ValidateContactCollection(contacts, "Contact").IsSuccess);
            Assert.True(helper.ValidateContactCollection(seasonals, "Seasonal").IsSuccess);

            // Two contact rows with one failure are expected to give ContactsValidated 1, and the
            // seasonal collection counts only in SeasonalsValidated, so the type argument decides
            // which counter rises.
            Assert.Equal((1, 1), (helper.ContactsValidated, helper.SeasonalsValidated));
            Assert.Equal(("12 PINE ST", "12", 1), (contacts.Tables[0].Rows[0]["ADDR1"], contacts.Tables[0].Rows[0]["DPC"], contacts.Tables[0].Rows[0]["CASSVER"]));
            Assert.Equal((0, "E104"), (contacts.Tables[0].Rows[1]["CASSVER"], contacts.Tables[0].Rows[1]["CASSVALIDATIONSTATUS"]));
            Assert.Equal(("318 GULF BLVD", 1), (seasonals.Tables[0].Rows[0]["SEASADDR1"], seasonals.Tables[0].Rows[0]["SEASCASSVER"]));
        }

        [Fact]
        public void SingleContactFailsWithTheEnginesMessage()
        {
            CASSHelper helper = new CASSHelper(new CASSSetup());
            IContact contact = ServerApplication.NewComponent<IContact>();
            (contact["ADDR1"], contact["CITY"], contact["STATE"], contact["ZIP"]) = ("12 pine st", "kent", "Ohio", "44240");

            // The state is spelled out, so the helper is expected to fail, leave CASSVER at 0 and
            // keep the engine's message word for word in Error.
            Result r = helper.ValidateContact(contact, "Contact");

            Assert.False(r.IsSuccess);
            Assert.Equal((0, "The state 'Ohio' is not a two-letter state abbreviation."), (contact["CASSVER"], helper.Error));
        }

        [Fact]
        public void DisabledCassLoadsNoEngineAndValidatesNothing()
        {
            // The path does not exist, yet the constructor must not throw, so a disabled setup
            // never loads the engine; the result must be the shared Result.Success itself and the
            // contact untouched.
            CASSSetup setup = new CASSSetup { Enabled = false, CassAssemblyPath = "/nowhere" };
            IContact contact = ServerApplication.NewComponent<IContact>();

            Result r = new CASSHelper(setup).ValidateContact(contact, "Contact");

            Assert.Same(Result.Success, r);
            Assert.Equal(DBNull.Value, contact["CASSVER"]);
        }

        [Fact]
        public void EngineThatWillNotLoadMakesTheHelperThrow()
        {
            CASSSetup setup = new CASSSetup { CassAssemblyPath = "/nowhere" };

            ResultException e = Assert.Throws<ResultException>(() => new CASSHelper(setup));

            // The expected path is the configured folder joined with CassProvider.dll.
            Assert.Contains("Failed to load provider assembly from path '/nowhere/CassProvider.dll'", e.Message);
        }

        [Theory]
        [InlineData("Group1", 3)]
        [InlineData("Satori", 0)]
        [InlineData("Anchor", 3)]
        public void MailPresortOrdersByZipThenCarrierRouteThroughTheProvidersClass(string provider, int updated)
        {
            // Sorting by ZIP then CARRT puts 43004/C9 first, then 45801/C1 before 45801/C2, giving
            // the order 2, 3, 1. Every provider should count 3 contacts, while Satori is expected
            // to report 0 updated.
            DataSet data = Rows("", new[] { "1 a st", "lima", "OH", "45801", "C2" }, new[] { "2 a st", "ada", "OH", "43004", "C9" }, new[] { "3 a st", "lima", "OH", "45801", "C1" });
            CASSSetup setup = new CASSSetup { CassProvider = provider };

            Assert.True(setup.MailPresort(ref data).IsSuccess);

            Assert.Equal("2 a st,3 a st,1 a st", string.Join(",", data.Tables[0].Rows.Cast<DataRow>().Select(r => r["ADDR1"])));
            Assert.Equal((3, updated), (setup.NumberOfContacts, setup.ContactsUpdated));
        }

        [Fact]
        public void UnknownPresortProviderFailsAndLeavesTheDataAsItWas()
        {
            DataSet data = Rows("", new[] { "1 a st", "lima", "OH", "45801", "C2" }, new[] { "2 a st", "ada", "OH", "43004", "C9" });
            DataSet given = data;
            CASSSetup setup = new CASSSetup { CassProvider = "Other" };

            // MailPresort takes the DataSet by ref; on an unsupported provider the reference must
            // still point to the given DataSet, with its rows in their old order and both counters
            // at 0.
            Result r = setup.MailPresort(ref data);

            Assert.Equal((false, "The provider Other is not supported in CASSSetup"), (r.IsSuccess, r.ToString()));
            Assert.Same(given, data);
            Assert.Equal("1 a st", data.Tables[0].Rows[0]["ADDR1"]);
            Assert.Equal((0, 0), (setup.NumberOfContacts, setup.ContactsUpdated));
        }
    }
}
