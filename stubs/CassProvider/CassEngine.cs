// Stand-in for the CASS engine plug-in, which needs the postal service's data and can't be had here. It computes
// from its input alone: an address passes when its street line, city, two-letter state and five-digit ZIP (or
// ZIP+4) are all there. Its settings (SupportsMoveUpdates and a forwarding list) are in CassProvider.json beside it.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Property;
using Welririx.Resources;

namespace CassProvider
{
    public class CassEngine : ICASSInterface
    {
        private static readonly string[] ContactColumns = { "ADDR1", "ADDR2", "CITY", "STATE", "ZIP" };
        private static readonly string[] AddressColumns = { "STNO", "PREDIR", "STNAME", "SUFFIX", "POSTDIR", "STSUB", "CITY", "STATE", "ZIP" };

        private Settings _settings = new Settings();

        public string Error { get; private set; } = string.Empty;
        public int ContactsValidated { get; private set; }
        public int AddressesValidated { get; private set; }
        public int SeasonalsValidated { get; private set; }
        public bool SupportsMoveUpdates => _settings.SupportsMoveUpdates;

        public Result LoadConfiguration()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(CassEngine).Assembly.Location), "CassProvider.json");
            _settings = JsonSerializer.Deserialize<Settings>(File.ReadAllText(file));
            return Result.Success;
        }

        public Result ValidateAddress(IAddress addr) =>
            Single(CertifyAddress(c => addr[c], (c, v) => addr[c] = v), CASSErrors.INVALIDUSAddress);

        public Result ValidateContact(IContact contact, string type) =>
            Single(CertifyContact(c => contact[c], (c, v) => contact[c] = v, Prefix(type)), CASSErrors.INVALIDAddress);

        /// <summary>The stand-in has no carrier-route data: the component's contact columns get the one rule.</summary>
        public Result ValidateComponent(IComponent component, bool validateCarrierRoute, params string[] args) =>
            Single(CertifyContact(c => component[c], (c, v) => component[c] = v, string.Empty), CASSErrors.INVALIDAddress);

        public Result ValidateContactCollection(IContactCollection contactCollection, string type) =>
            CountContacts(type, contactCollection.Count(c => CertifyContact(col => c[col], (col, v) => c[col] = v, Prefix(type))));

        public Result ValidateContactCollection(DataSet lookupData, string type) =>
            CountContacts(type, CertifyRows(lookupData, Prefix(type)));

        public Result ValidateBillCollection(DataSet uncertifiedBillData)
        {
            ContactsValidated = CertifyRows(uncertifiedBillData, string.Empty);
            return Result.Success;
        }

        public Result ValidateAddressCollection(DataSet lookupData)
        {
            AddressesValidated = lookupData.Tables[0].Rows.Cast<DataRow>().Count(r => CertifyAddress(Get(r), Set(r)));
            return Result.Success;
        }

        /// <summary>Applies the forwarding list to contacts and seasonal contacts, then certifies them.</summary>
        public Result ProcessMoves(DataSet moveData, DataSet moveSeasonal)
        {
            if (!SupportsMoveUpdates)
                return new Result(CASSErrors.GENERICExceptions, ResultSeverity.Error, Error = "Move updates are not supported by this engine.");
            foreach ((DataSet data, string prefix) in new[] { (moveData, string.Empty), (moveSeasonal, "SEAS") })
            {
                foreach (DataRow row in data.Tables[0].Rows)
                {
                    string street = Text(row[prefix + "ADDR1"]).ToUpper();
                    string zip = Text(row[prefix + "ZIP"]);
                    Forward move = _settings.Forwarding.FirstOrDefault(f => f.OldStreet == street && zip.StartsWith(f.OldZip));
                    if (move != null)
                        (row[prefix + "ADDR1"], row[prefix + "CITY"], row[prefix + "STATE"], row[prefix + "ZIP"]) = (move.NewStreet, move.NewCity, move.NewState, move.NewZip);
                }
            }
            ContactsValidated = CertifyRows(moveData, string.Empty);
            SeasonalsValidated = CertifyRows(moveSeasonal, "SEAS");
            return Result.Success;
        }

        /// <summary>Hands back a new DataSet whose rows are ordered by ZIP, then carrier route.</summary>
        public Result MailPresort(ref DataSet presortData)
        {
            DataTable table = presortData.Tables[0];
            DataTable ordered = table.Clone();
            foreach (DataRow row in table.AsEnumerable().OrderBy(r => Text(r["ZIP"])).ThenBy(r => Text(r["CARRT"])))
                ordered.ImportRow(row);
            presortData = new DataSet();
            presortData.Tables.Add(ordered);
            ContactsValidated = table.Rows.Count;
            return Result.Success;
        }

        private static string Prefix(string type) => type == "Seasonal" ? "SEAS" : string.Empty;

        private Result CountContacts(string type, int passed)
        {
            if (type == "Seasonal")
                SeasonalsValidated = passed;
            else
                ContactsValidated = passed;
            return Result.Success;
        }

        private Result Single(bool passed, long code) =>
            passed ? Result.Success : new Result(code, ResultSeverity.Error, Error);

        private int CertifyRows(DataSet data, string prefix) =>
            data.Tables[0].Rows.Cast<DataRow>().Count(r => CertifyContact(Get(r), Set(r), prefix));

        // A column that the row does not have reads as empty and is not written.
        private static Func<string, object> Get(DataRow row) => c => row.Table.Columns.Contains(c) ? row[c] : DBNull.Value;

        private static Action<string, object> Set(DataRow row) => (c, v) =>
        {
            if (row.Table.Columns.Contains(c))
                row[c] = v;
        };

        private bool CertifyContact(Func<string, object> get, Action<string, object> set, string prefix)
        {
            string street = Text(get(prefix + "ADDR1"));
            string failure = Check(street, get(prefix + "CITY"), get(prefix + "STATE"), get(prefix + "ZIP"));
            if (failure == null)
            {
                string number = new string(street.TakeWhile(char.IsDigit).ToArray());
                set(prefix + "DPC", number.PadLeft(2, '0')[^2..]);
            }
            return Record(get, set, prefix, ContactColumns, failure, prefix + "CASSVER", 1, 0);
        }

        private bool CertifyAddress(Func<string, object> get, Action<string, object> set)
        {
            bool hasStreet = Text(get("STNO")) != string.Empty && Text(get("STNAME")) != string.Empty;
            string failure = Check(hasStreet ? Text(get("STNAME")) : string.Empty, get("CITY"), get("STATE"), get("ZIP"));
            return Record(get, set, string.Empty, AddressColumns, failure, "CASSISVALID", "Y", "N");
        }

        /// <summary>The one rule: the first part that is missing or malformed, as "code|description", or null.</summary>
        private static string Check(string street, object city, object state, object zip)
        {
            if (street == string.Empty)
                return "E101|The street address line is missing.";
            if (Text(city) == string.Empty)
                return "E102|The city is missing.";
            if (!Regex.IsMatch(Text(state), "^[A-Za-z]{2}$"))
                return $"E103|The state '{Text(state)}' is not a two-letter state abbreviation.";
            if (!Regex.IsMatch(Text(zip), @"^\d{5}(-?\d{4})?$"))
                return $"E104|The ZIP code '{Text(zip)}' is not a five-digit ZIP or a ZIP+4 code.";
            return null;
        }

        private bool Record(Func<string, object> get, Action<string, object> set, string prefix, string[] columns, string failure, string versionColumn, object pass, object fail)
        {
            set(prefix + "CASSVALIDATIONDT", DateTime.Now);
            if (failure == null)
            {
                foreach (string column in columns.Select(c => prefix + c).Where(c => get(c) is string))
                    set(column, Text(get(column)).ToUpper());
                set(versionColumn, pass);
                set(prefix + "CASSVALIDATIONSTATUS", DBNull.Value);
                set(prefix + "CASSVALIDATIONDESC", DBNull.Value);
                return true;
            }
            string[] parts = failure.Split('|');
            set(versionColumn, fail);
            set(prefix + "CASSVALIDATIONSTATUS", parts[0]);
            set(prefix + "CASSVALIDATIONDESC", parts[1]);
            Error = parts[1];
            return false;
        }

        private static string Text(object value) => (value as string ?? string.Empty).Trim();

        private class Settings
        {
            public bool SupportsMoveUpdates { get; set; }
            public List<Forward> Forwarding { get; set; } = new List<Forward>();
        }

        private class Forward
        {
            public string OldStreet { get; set; }
            public string OldZip { get; set; }
            public string NewStreet { get; set; }
            public string NewCity { get; set; }
            public string NewState { get; set; }
            public string NewZip { get; set; }
        }
    }
}
