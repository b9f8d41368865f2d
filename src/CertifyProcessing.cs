/*
 * Certifies stored contact and property addresses through the CASS plugin. Each run builds its SQL
 * from dialect-rendered fragments and the chosen CassValidationRunOption, then loads the rows into
 * DataSets and keys the tables. It passes them to a CASSHelper, copies row and validated counts
 * into the inherited counters, and writes the results back inside one named transaction on the
 * current user. That user supplies the provider, queries and transactions, so it must be set
 * before any run.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.Core.BatchManager.BatchTasks;

#endregion

namespace Welririx.Resources
{
    [Serializable()]
    public class CertifyProcessing : CASSSetup
    {
        private const string m_Billing = "Welririx.Billing.Bill";

        private IAccessUser _currentUser;
        public IAccessUser CurrentUser
        {
            get { return _currentUser; }
            set { _currentUser = value; }
        }

        /// <summary>
        /// Keeps the user that later supplies the provider and transactions, and stores the batch
        /// task in the inherited _task field.
        /// </summary>
        public CertifyProcessing(IAccessUser currentUser, IWelririxBatchTask task) : base()
        {
            _currentUser = currentUser;
            _task = task;
        }

        /// <summary>
        /// Validates the main and seasonal addresses of contacts in one pass. The steps are the
        /// contact query, the seasonal query, plugin validation, and then a transaction that saves
        /// both sets together or rolls back both. Once any step yields a failed Result, the later
        /// steps are skipped.
        /// </summary>
        public Result ProcessCertifyContacts(CassValidationRunOption cassValidationRunOption, IEnumerable<string> contactTypeArray)
        {
            Result objResult = Result.Success;
            CDBProvider provider = _currentUser.GetProvider();

            string dateFunc = provider.Dialect.RenderCurrentDateFunction();
            // Dialect fragment built from EXPDATE and the current date function; it fills
            // placeholder {0} in both queries below.
            string whereClauseExpirationDt = provider.Dialect.RenderNullDateExpression("EXPDATE", dateFunc, ComparisonOperator.Equal, dateFunc);

            #region Cass Validation Clause
            string whereClauseCassValidation;
            string seasonalWhereClauseCassValidation;

            // Each clause closes the group opened before {0} in the queries. With Validated the
            // contact query ends in '(({0}) AND (CASSVER = 1))', and with All it is just
            // '(({0}))'. Any other option, including Invalidated, picks rows with a null CASSVER
            // or a CASSVALIDATIONDT earlier than MODDTTM.
            switch (cassValidationRunOption)
            {
                case CassValidationRunOption.Validated:
                    whereClauseCassValidation = " AND (CASSVER = 1))";
                    seasonalWhereClauseCassValidation = " AND (SEASCASSVER = 1))";
                    break;
                case CassValidationRunOption.All:
                    whereClauseCassValidation = ")";
                    seasonalWhereClauseCassValidation = ")";
                    break;
                default:
                    whereClauseCassValidation = " AND (CASSVER IS NULL" +
                       " OR (CASSVALIDATIONDT < MODDTTM )))";
                    seasonalWhereClauseCassValidation = " AND (SEASCASSVER IS NULL" +
                       " OR (SEASCASSVALIDATIONDT < MODDTTM )))";
                    break;
            }
            #endregion

	        #region Address lines Not Blank
	        // One fragment per address part. The three are ORed in the query, so a row qualifies
	        // when any one of city, state or zip passes its test.
	        string whereClauseCityNotBlank = provider.Dialect.RenderNullExpression("CITY", "' '", ComparisonOperator.NotEqual, "' '");
			string whereClauseStateNotBlank = provider.Dialect.RenderNullExpression("STATE", "' '", ComparisonOperator.NotEqual, "' '");
			string whereClauseZipNotBlank = provider.Dialect.RenderNullExpression("ZIP", "' '", ComparisonOperator.NotEqual, "' '");

			string seasonalWhereClauseCityNotBlank = provider.Dialect.RenderNullExpression("SEASCITY", "' '", ComparisonOperator.NotEqual, "' '");
			string seasonalWhereClauseStateNotBlank = provider.Dialect.RenderNullExpression("SEASSTATE", "' '", ComparisonOperator.NotEqual, "' '");
			string seasonalWhereClauseZipNotBlank = provider.Dialect.RenderNullExpression("SEASZIP", "' '", ComparisonOperator.NotEqual, "' '");
	        #endregion

            #region Contact/Seasonal Clause
            string whereClauseContactType = NullDefault.StringDefault;

            // A null list adds no type filter. Otherwise each type is wrapped in quotes with its
            // apostrophes doubled, and a null entry becomes an empty quoted string, so O'Neil
            // becomes 'O''Neil'. The list then goes into the dialect's RenderUpperExpression IN
            // test on CONTACTTYPE.
            if (contactTypeArray != null)
            {
                List<string> contactTypeList = new List<string>(
                    contactTypeArray.Select(p => { return "'" + (p ?? string.Empty).Replace("'", "''") + "'"; }));

                whereClauseContactType = string.Format(" AND {0}",
					provider.Dialect.RenderUpperExpression("CONTACTTYPE", ArrayComparisonOperator.In, contactTypeList));
					
            }

			// Placeholders {2} to {4} are the address tests, and {5} is the type filter appended
			// after the closed validation group. For Validated this gives '... AND ((exp) AND
			// (CASSVER = 1))  AND <type test>'.
			string sqlSelectContacts = string.Format(@"
			SELECT CNTCTKEY, ADDR1, ADDR2, CITY, STATE, ZIP, CARRT, DPC, LOT, CASSBARCODE, 
			CASSVALIDATIONDT, CASSVER, CASSVALIDATIONSTATUS, CASSVALIDATIONDESC 
			FROM RESOURCES.CONTACT 
			WHERE ({2} OR {3} OR {4}) AND (({0}) {1} {5}"
                , whereClauseExpirationDt ,whereClauseCassValidation, whereClauseCityNotBlank, whereClauseStateNotBlank, whereClauseZipNotBlank, whereClauseContactType);

			// Same shape as the contact query, but over the SEAS columns with the seasonal
			// validation and address clauses; the contact type filter is shared.
			string sqlSelectSeasonalContacts = string.Format(@"
			SELECT CNTCTKEY, SEASADDR1, SEASADDR2, SEASCITY, SEASSTATE, SEASZIP, SEASCARRT, 
			SEASDPC, SEASLOT, SEASCASSBARCODE, SEASCASSVALIDATIONDT, SEASCASSVER, 
			SEASCASSVALIDATIONSTATUS, SEASCASSVALIDATIONDESC 
			FROM RESOURCES.CONTACT 
			WHERE ({2} OR {3} OR {4}) AND (({0}) {1} {5}",
			whereClauseExpirationDt, seasonalWhereClauseCassValidation, seasonalWhereClauseCityNotBlank, seasonalWhereClauseStateNotBlank, seasonalWhereClauseZipNotBlank, whereClauseContactType);
            #endregion
            DataSet dsContact = new DataSet();
            DataSet dsSeasonal = new DataSet();

            ServerApplication.LogEntry("CertifyProcessing:ProcessCertifyContacts()", ResultSeverity.Debug, 0, "Started selecting contact addresses");
            objResult += ExecuteQuery(_currentUser, sqlSelectContacts, ref dsContact);
            ServerApplication.LogEntry("CertifyProcessing:ProcessCertifyContacts()", ResultSeverity.Debug, 0, "Finished selecting contact addresses");

            if (objResult.IsSuccess)
            {
                ServerApplication.LogEntry("CertifyProcessing:ProcessCertifyContacts()", ResultSeverity.Debug, 0, "Started selecting seasonal contact addresses");
                objResult += ExecuteQuery(_currentUser, sqlSelectSeasonalContacts, ref dsSeasonal);
                ServerApplication.LogEntry("CertifyProcessing:ProcessCertifyContacts()", ResultSeverity.Debug, 0, "Finished selecting seasonal contact addresses");
            }
            if (objResult.IsSuccess)
            {
                try
                {
                    // Setting a primary key throws if CNTCTKEY holds nulls or duplicates, or if no
                    // table came back. The outer catch turns that into a fatal result before any
                    // validation runs.
                    dsContact.Tables[0].PrimaryKey = new DataColumn[] { dsContact.Tables[0].Columns["CNTCTKEY"] };
                    dsSeasonal.Tables[0].PrimaryKey = new DataColumn[] { dsSeasonal.Tables[0].Columns["CNTCTKEY"] };

                    // Creating the helper loads the provider assembly when the setup is enabled,
                    // and a load failure throws a ResultException that the outer catch records. If
                    // the setup is disabled, every helper call returns success and the counts stay
                    // at zero.
                    CASSHelper helper = new CASSHelper(this);

                    // Both calls run regardless of each other's outcome. Each call overwrites the
                    // helper's contact and seasonal counts with the plugin's values, so the counts
                    // read below are those reported after the seasonal call.
                    objResult += helper.ValidateContactCollection(dsContact, "Contact");
                    objResult += helper.ValidateContactCollection(dsSeasonal, "Seasonal");

                    _numberOfContacts = dsContact.Tables[0].Rows.Count;
                    _numberOfSeasonals = dsSeasonal.Tables[0].Rows.Count;

                    _contactsUpdated = helper.ContactsValidated;
                    _seasonalsUpdated = helper.SeasonalsValidated;

                    // A failed query or validation skips the transaction, so nothing is written
                    // back.
                    if (objResult.IsSuccess)
                    {
                        objResult += _currentUser.BeginTransaction("ProcessCertifyContacts");

                        if (objResult.IsSuccess)
                        {
                            try
                            {
                                // Both updates share one transaction, and a failure in either
                                // rolls back both. The commit happens only when every combined
                                // result so far succeeded.
                                objResult += UpdateContacts(dsContact);
                                objResult += UpdateSeasonalContacts(dsSeasonal);

                                if (objResult.IsSuccess)
                                {
                                    objResult += _currentUser.CommitTransaction("ProcessCertifyContacts");
                                }
                                else
                                {
                                    objResult += _currentUser.RollBackTransaction("ProcessCertifyContacts");
                                }
                            }
                            catch (Exception e)
                            {
                                // The exception is recorded before the rollback, so the returned
                                // result carries both outcomes.
                                objResult += new Result(0, ResultSeverity.Fatal, e);
                                objResult += _currentUser.RollBackTransaction("ProcessCertifyContacts");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    objResult += new Result(0, ResultSeverity.Fatal, e);
                }
            }
            return objResult;
        }

        /// <summary>
        /// Same flow as contact certification, but over PROPERTY.ADDRESS rows with one query and
        /// one update. Rows with an ADDRKEY of 1 or less are never selected.
        /// </summary>
        public Result ProcessCertifyAddresses(CassValidationRunOption cassValidationRunOption)
        {
            Result objResult = Result.Success;
            CDBProvider provider = _currentUser.GetProvider();

            #region Cass Validation Clause
            string whereClauseCassValidation;

            // As above, each clause closes the group opened before ADDRKEY. Validated matches
            // CASSISVALID = 'Y', and the default matches a null CASSISVALID or a CASSVALIDATIONDT
            // earlier than MODDTTM.
            switch (cassValidationRunOption)
            {
                case CassValidationRunOption.Validated:
                    whereClauseCassValidation = " AND (CASSISVALID = 'Y'))";
                    break;
                case CassValidationRunOption.All:
                    whereClauseCassValidation = ")";
                    break;
                default:
                    whereClauseCassValidation = " AND (CASSISVALID IS NULL" +
                       " OR (CASSVALIDATIONDT < MODDTTM )))";
                    break;
            }
            #endregion

            string dateFunc = provider.Dialect.RenderCurrentDateFunction();
            string whereClauseExpiryDt = provider.Dialect.RenderNullDateExpression("EXPDATE", dateFunc, ComparisonOperator.Equal, dateFunc);

            string sqlSelectAddresses =
                string.Format(
                    @"
			SELECT ADDRKEY, STNO, PREDIR, STNAME, SUFFIX, POSTDIR, STSUB, CITY, STATE, ZIP,
				   CASSVALIDATIONDT, CASSISVALID, CASSVALIDATIONSTATUS, CASSVALIDATIONDESC
			FROM PROPERTY.ADDRESS
			WHERE ((ADDRKEY > 1) AND ({0}) {1} ", whereClauseExpiryDt, whereClauseCassValidation);

            DataSet dsAddress = new DataSet();

            objResult += ExecuteQuery(_currentUser, sqlSelectAddresses, ref dsAddress);

            if (objResult.IsSuccess)
            {
                try
                {
                    // Keying on ADDRKEY throws for null or duplicate keys and lands in the outer
                    // catch, which keeps only the exception message.
                    dsAddress.Tables[0].PrimaryKey = new DataColumn[] { dsAddress.Tables[0].Columns["ADDRKEY"] };

                    CASSHelper cassHelper = new CASSHelper(this);

                    objResult += cassHelper.ValidateAddressCollection(dsAddress);

                    _numberOfAddresses = dsAddress.Tables[0].Rows.Count;
                    _addressesUpdated = cassHelper.AddressesValidated;

                    if (objResult.IsSuccess)
                    {
                        objResult += _currentUser.BeginTransaction("ProcessCertifyAddresses");

                        if (objResult.IsSuccess)
                        {
                            try
                            {
                                objResult += UpdateAddresses(dsAddress);

                                if (objResult.IsSuccess)
                                {
                                    objResult += _currentUser.CommitTransaction("ProcessCertifyAddresses");
                                }
                                else
                                {
                                    objResult += _currentUser.RollBackTransaction("ProcessCertifyAddresses");
                                }
                            }
                            catch (Exception e)
                            {
                                objResult += new Result(0, ResultSeverity.Fatal, e);
                                objResult += _currentUser.RollBackTransaction("ProcessCertifyAddresses");
                            }
                        }
                    }
                }
                catch (Exception e2)
                {
                    objResult += new Result(0, ResultSeverity.Fatal, e2.Message);
                }
            }
            return objResult;
        }

        /// <summary>Returns success without certifying any bills.</summary>
        /// <param name="arrBills">Takes an arraylist of bills to certify.</param>
        public Result ProcessCertifyBills(ArrayList arrBills)
        {
            return Result.Success;
        }
    }
}
