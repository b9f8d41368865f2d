using System;
using System.Reflection;
using Welririx.Core;
using Welririx.Core.Business;
using System.IO;
using System.Data;

namespace Welririx.Resources
{
    /// <summary>
    /// This is the abstraction class around the plugin classes. All the real work is performed by the interface code.
    /// </summary>
    public class CASSHelper
    {
        private string _error = "";
        private int _contactsValidated;
        private int _seasonalsValidated;
        private int _addressesValidated;

        /// <summary>
        /// Only LoadProvider sets this, and only when setup is enabled. While disabled it stays
        /// null, and every Validate, ProcessMoves and MailPresort call returns Success without
        /// touching its arguments or counters.
        /// </summary>
        private ICASSInterface _helper;
        private CASSSetup _cassSetup;
        private bool _supportsMoveUpdates = NullDefault.BoolDefault;

        public string Error
        {
            get { return _error; }
            set { _error = value; }
        }

        public int ContactsValidated
        {
            get { return _contactsValidated; }
            set { _contactsValidated = value; }
        }

        public int SeasonalsValidated
        {
            get { return _seasonalsValidated; }
            set { _seasonalsValidated = value; }
        }

        public int AddressesValidated
        {
            get { return _addressesValidated; }
            set { _addressesValidated = value; }
        }

        public bool SupportsMoveUpdates
        {
            get { return _supportsMoveUpdates; }
            set { _supportsMoveUpdates = value; }
        }




        #region Constructor
        /// <summary>
        /// The provider loads here, so a provider that cannot be loaded makes construction itself
        /// throw ResultException. The processing classes create the helper inside a try block.
        /// </summary>
        public CASSHelper(CASSSetup setup)
        {
            _cassSetup = setup;
            LoadProvider();
        }


        #endregion

        #region Methods

        /// This method allows us to make the call to build the interace helper class
        /// and make sure it's loaded. 
        public void LoadProvider()
        {

            // The path is built before the try so the failure message can name it. Path.Combine
            // returns the second part alone when that part is rooted.
            string assemblyName = Path.Combine(_cassSetup.CassAssemblyPath, _cassSetup.CassAssembly);
            try
            {
                if (_cassSetup.Enabled)
                {
                    Assembly assem = Assembly.LoadFrom(assemblyName);
                    // CreateInstance ignores case in the type name and returns null when no such
                    // type exists. That null then fails at LoadConfiguration and, like a type that
                    // does not implement ICASSInterface, surfaces as the ResultException below.
                    _helper = (ICASSInterface)assem.CreateInstance(_cassSetup.CassMoniker, true);

                    // Read the configuration file.
                    _helper.LoadConfiguration();

                    // This is copied once at load, so later changes inside the plugin are not seen
                    // through SupportsMoveUpdates.
                    _supportsMoveUpdates = _helper.SupportsMoveUpdates;
                }
            }
            catch (Exception x)
            {
                // The caught exception is kept as the inner exception, and the severity is
                // Critical.
                Result result = new Result("CASSHelper.LoadProvider",
                    -1,
                    ResultSeverity.Critical,
                    string.Format("Failed to load provider assembly from path '{0}'", assemblyName),
                    x);
                throw new ResultException(result);
            }
        }

        /// This interface functions allows the user to call validation on a single Address
        /// <param name="addr"></param>
        public Result ValidateAddress(Welririx.Property.IAddress addr)
        {
            Result objResult = Result.Success;

            ServerApplication.LogEntry("CASSHelper:ValidateAddress()", ResultSeverity.Debug, 0, "Started Validate Address Process");

            if (_cassSetup.Enabled)
            {
                // Reached only when Enabled is true but no provider was loaded; a failed load
                // throws from the constructor instead.
                if (_helper != null)
                {
                    objResult = _helper.ValidateAddress(addr);
                    // Error mirrors the plugin after each call, so it holds only the last call's
                    // message.
                    _error = _helper.Error;
                }
                else
                    objResult = new Result(CASSSetup.CassResultCodes.FAILEDRunTimeValidation, ResultSeverity.Error, "UNHANDLED exception occurred in ValidateAddress().");
            }
            ServerApplication.LogEntry("CASSHelper:ValidateAddress()", ResultSeverity.Debug, 0, "Finished Validate Address Process");

            return objResult;

        }

        /// This interface functions allows the user to call validation on a single Contact
        /// <param name="contact"></param>
        public Result ValidateContact(IContact contact, string type)
        {
            Result objResult = Result.Success;

            ServerApplication.LogEntry("CASSHelper:ValidateContact()", ResultSeverity.Debug, 0, "Started Validate Contact Address Process");

            if (_cassSetup.Enabled)
            {
                if (_helper != null)
                {
                    objResult = _helper.ValidateContact(contact, type);
                    _error = _helper.Error;
                }
                else
                    objResult = new Result(CASSSetup.CassResultCodes.FAILEDRunTimeValidation, ResultSeverity.Error, "UNHANDLED exception occurred in ValidateContact().");
            }
            ServerApplication.LogEntry("CASSHelper:ValidateContact()", ResultSeverity.Debug, 0, "Finished Validate Contact Address Process");

            return objResult;

        }

        /// This interface functions allows the user to call validation on a Contact Collection
        /// <param name="contactCollection"></param>
        public Result ValidateContactCollection(IContactCollection contactCollection, string type)
        {
            Result objResult = Result.Success;

            ServerApplication.LogEntry("CASSHelper:ValidateContactCollection()", ResultSeverity.Debug, 0, string.Format("Started Validation of {0} Addresses Process", type));

            if (_cassSetup.Enabled)
            {
                if (_helper != null)
                {
                    objResult = _helper.ValidateContactCollection(contactCollection, type);
                    _error = _helper.Error;
                    // Counters are copied only when the plugin ran. When setup is disabled they
                    // keep the previous call's values, which are zero on a new helper.
                    _contactsValidated = _helper.ContactsValidated;
                    _seasonalsValidated = _helper.SeasonalsValidated;
                }
                else
                    objResult = new Result(CASSSetup.CassResultCodes.FAILEDBatchValidation, ResultSeverity.Error, "UNHANDLED exception occurred in ValidateContactCollection().");
            }

            // Any type other than the exact, case-sensitive "Contact" logs the seasonal count.
            int noOfAddresses = type == "Contact" ? _contactsValidated : _seasonalsValidated;
            ServerApplication.LogEntry("CASSHelper:ValidateContactCollection()", ResultSeverity.Debug, 0, string.Format("Finished Validation of {0} Addresses Process, with {1} Addresses Validated", type, noOfAddresses));

            return objResult;

        }

        /// This interface functions allows the user to call validation on a Contact Collection
        /// <param name="lookupData"></param>
        public Result ValidateContactCollection(DataSet lookupData, string type)
        {
	        Result objResult = Result.Success;

            ServerApplication.LogEntry("CASSHelper:ValidateContactCollection()", ResultSeverity.Debug, 0, string.Format("Started Validation of {0} Addresses Process", type));

	        if (_cassSetup.Enabled)
	        {
		        if (_helper != null)
		        {
			        objResult = _helper.ValidateContactCollection(lookupData, type);
			        _error = _helper.Error;
			        // Both counters are refreshed on every call. After a Contact call followed by
			        // a Seasonal call, both hold the plugin's values from the second call.
			        _contactsValidated = _helper.ContactsValidated;
			        _seasonalsValidated = _helper.SeasonalsValidated;
		        }
		        else
			        objResult = new Result(CASSSetup.CassResultCodes.FAILEDBatchValidation, ResultSeverity.Error, "UNHANDLED exception occurred in ValidateContactCollection().");
	        }
			   
			int noOfAddresses = type == "Contact" ? _contactsValidated : _seasonalsValidated;
            ServerApplication.LogEntry("CASSHelper:ValidateContactCollection()", ResultSeverity.Debug, 0, string.Format("Finished Validation of {0} Addresses Process, with {1} Addresses Validated", type, noOfAddresses));
	        return objResult;
        }

        /// This interface functions allows the user to call validation on a Service Address Collection
        /// <param name="lookupData"></param>
        public Result ValidateAddressCollection(DataSet lookupData)
        {
            Result objResult = Result.Success;
            ServerApplication.LogEntry("CASSHelper:ValidateAddressCollection()", ResultSeverity.Debug, 0, "Started Validation of Service Addresses Process");

            if (_cassSetup.Enabled)
            {
                if (_helper != null)
                {
                    objResult = _helper.ValidateAddressCollection(lookupData);
                    _error = _helper.Error;
                    // Only the address counter changes here; the contact and seasonal counters
                    // keep their earlier values.
                    _addressesValidated = _helper.AddressesValidated;
                }
                else
                    objResult = new Result(CASSSetup.CassResultCodes.FAILEDBatchValidation, ResultSeverity.Error, "UNHANDLED exception occurred in ValidateAddressCollection().");
            }

            ServerApplication.LogEntry("CASSHelper:ValidateAddressCollection()", ResultSeverity.Debug, 0, string.Format("Finished Validation of Service Addresses Process, with {0} Addresses Validated", _addressesValidated));
            return objResult;
        }

        /// This interface functions allows the user to call validation on a Bill Collection
        /// <param name="uncertifiedBillData"></param>
        public Result ValidateBillCollection(DataSet uncertifiedBillData)
        {
            Result objResult = Result.Success;
            ServerApplication.LogEntry("CASSHelper:ValidateBillCollection()", ResultSeverity.Debug, 0, "Started Validate of Bill Addresses Process");

            if (_cassSetup.Enabled)
            {
                if (_helper != null)
                {
                    objResult = _helper.ValidateBillCollection(uncertifiedBillData);
                    _error = _helper.Error;
                    // Bill validation reports its count through ContactsValidated, which the
                    // finishing log line reuses.
                    _contactsValidated = _helper.ContactsValidated;
                }
                else
                    objResult = new Result(CASSSetup.CassResultCodes.FAILEDBatchValidation, ResultSeverity.Error, "UNHANDLED exception occurred in ValidateBillCollection().");
            }

            ServerApplication.LogEntry("CASSHelper:ValidateBillCollection()", ResultSeverity.Debug, 0, string.Format("Finished Validation of Bill Addresses Process, with {0} Addresses Validated", _contactsValidated));
            return objResult;

        }

        /// This interface functions allows the user to call validation on a user defined component collection
        /// <param name="validateCarrierRoute"></param>
        /// <param name="args"></param>
        public Result ValidateComponent(Welririx.Core.Business.IComponent component, bool validateCarrierRoute, params string[] args)
        {
	        
            Result objResult = Result.Success;

            ServerApplication.LogEntry("CASSHelper:ValidateComponent()", ResultSeverity.Debug, 0, "Started Validate Component Address Process");

            if (_cassSetup.Enabled)
	        {
		        if (_helper != null)
		        {
			        // args is forwarded as an array; with no extra arguments it is empty, not
			        // null.
			        objResult = _helper.ValidateComponent(component, validateCarrierRoute, args);
			        _error = _helper.Error;
		        }
		        else
			        objResult = new Result(CASSSetup.CassResultCodes.FAILEDRunTimeValidation, ResultSeverity.Error, "UNHANDLED exception occurred in ValidateComponent().");
	        }

            ServerApplication.LogEntry("CASSHelper:ValidateComponent()", ResultSeverity.Debug, 0, "Finished Addresses Move Process");

            return objResult;
        }

        public Result ProcessMoves(DataSet moveData, DataSet moveSeasonal)
        {
            Result objResult = Result.Success;
            ServerApplication.LogEntry("CASSHelper:ProcessMoves()", ResultSeverity.Debug, 0, "Started Addresses Move Process");

            if (_cassSetup.Enabled)
            {
                if (_helper != null)
                {
                    // Both data sets go to the plugin in one call. They are not passed by ref, so
                    // the plugin can change their rows but not replace them.
                    objResult = _helper.ProcessMoves(moveData, moveSeasonal);
                    _error = _helper.Error;
                    _contactsValidated = _helper.ContactsValidated;
                    _seasonalsValidated = _helper.SeasonalsValidated;
                }
                else
                    objResult = new Result(CASSSetup.CassResultCodes.FAILEDBatchMoveUpdate, ResultSeverity.Error, "UNHANDLED exception occurred in ProcessMoves().");
            }

            ServerApplication.LogEntry("CASSHelper:ProcessMoves()", ResultSeverity.Debug, 0, "Finished Addresses Move Process");

	        return objResult;
        }

        /// This interface functions allows the user to call validation on a Mail Address Collection
        /// <param name="presortData"></param>
        public Result MailPresort(ref DataSet presortData)
        {
            Result objResult = Result.Success;
            ServerApplication.LogEntry("CASSHelper:MailPresort()", ResultSeverity.Debug, 0, "Started Mail Addresses Presort Process");

            if (_cassSetup.Enabled)
            {
                if (_helper != null)
                {
                    // Passed by ref, so the plugin may hand back a different DataSet. Callers read
                    // row counts from whatever it returns.
                    objResult = _helper.MailPresort(ref presortData);
                    _error = _helper.Error;
                    _contactsValidated = _helper.ContactsValidated;
                }
                else
                    objResult = new Result(CASSSetup.CassResultCodes.FAILEDPresort, ResultSeverity.Error, "UNHANDLED exception occurred in MailPresort().");
            }

            ServerApplication.LogEntry("CASSHelper:MailPresort()", ResultSeverity.Debug, 0, "Finished Mail Addresses Presort Process");
            return objResult;
        }

        #region "Utility Methods"
        /// This function is require as there are problem with NULL values in the database, and is NULL via default
        /// Hence the test for any NULL values. 
        /// <param name="value"></param>
        public static string GetStringValue(string value)
        {
	        // A null reference becomes string.Empty; every other value is returned as given.
	        if (value != null)
		        return value;
	        return string.Empty;
        }

        /// This function is require as there are problem with DBNULL values in the database. 
        /// Hence the test for any DBNULL values. 
        /// <param name="value"></param>
        public static string GetStringValue(object value)
        {
	        // Only DBNull maps to the default. A plain null reference comes back as null, and any
	        // non-string value makes the cast throw InvalidCastException.
	        if (value != System.DBNull.Value)
		        return (string)value;
	        return NullDefault.StringDefault;
        }

        /// This function is require as there are problem with ZEROS in the database, and is ZERO 
        /// when NULL via default.
        /// Hence the test for any DBNULL values. 
        /// <param name="value"></param>
        public static int GetIntValue(object value)
        {
            // Only DBNull is replaced; a null reference goes to Converter.CastToInt unchanged.
            if (value != System.DBNull.Value)
                return Converter.CastToInt(value);
            return NullDefault.IntDefault;
        }

        /// This function is required as we can now not assume that the user has entered Cass
        /// data for this Address. We need to test on whether we get Null values we actually 
        /// return DBNull. This will prevent trying to update the db with an invalid variant value, Again.
        /// <param name="value"></param>
        public static object GetDateTimeValueWithNull(object value)
        {
            // DBNull passes through as DBNull rather than becoming DateTimeDefault, so it can be
            // written back as a database null. Any other value comes back as a boxed DateTime.
            object val = value;
            if (val != System.DBNull.Value)
                val = GetDateTimeValue(value);
            return val;
        }

        /// This function is require as there are problem with dates in the database, and is is Zero Date
        /// when NULL via default.
        /// Hence the test for any DBNULL values. 
        /// <param name="value"></param>
        public static DateTime GetDateTimeValue(object value)
        {
            // Convert.ToDateTime returns DateTime.MinValue for a null reference and throws
            // FormatException for a string it cannot parse.
            if (value != System.DBNull.Value)
                return Convert.ToDateTime(value);

            return NullDefault.DateTimeDefault;
        }
        #endregion

        /// This function is used when trying to load the Cass class details and it
        /// cannot find the required provider
        private Result GetProviderNotExistError()
        {
            _error = "The " + _cassSetup.CassProvider + " provider does not exist";
            return new Result(0, ResultSeverity.Fatal, _error);
        }

        #endregion
    }
}
