/*
 * Runs a move update pass. It selects unexpired contacts and their seasonal addresses with
 * vendor-specific SQL, then hands both DataSets to the CASS plugin through
 * CASSHelper.ProcessMoves. It records row and validated counts in the inherited counters and
 * writes moved records back only when every combined result so far succeeded. Exceptions after the
 * queries are folded into the result as a failed batch move update.
 */
#region Using Directives

using System;
using System.Data;
using Welririx.Core.AccessControl;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;

#endregion

namespace Welririx.Resources
{
    [Serializable()]
    public class MoveProcessing : CASSSetup
    {
        /// This function processes the Move Updates via the plugin
        /// <param name="oCurrentUser"></param>
        public Result ProcessMoveUpdates(IAccessUser oCurrentUser )
        {
            Result objResult = Result.Success;
            CDBProvider provider = oCurrentUser.GetProvider();
            string sqlContacts = NullDefault.StringDefault, sqlSeasonalContacts = NullDefault.StringDefault;

            // Only SQL Server and Oracle get queries; for any other vendor both strings stay at
            // NullDefault.StringDefault and are passed on unchanged. Both queries keep only
            // contacts whose EXPDATE is null or later than now.
            if (provider.PlatformVendor == PlatformVendor.Sql)
	        {
				sqlContacts = "Select CNTCTKEY, ADDR1, ADDR2, CITY, STATE, ZIP, CARRT, DPC, LOT, CASSBARCODE, CASSVALIDATIONDT, CASSVER, CASSVALIDATIONSTATUS, CASSVALIDATIONDESC From Resources.Contact WHERE (EXPDATE IS NULL OR EXPDATE > GETDATE())";
				sqlSeasonalContacts = "Select CNTCTKEY, SEASADDR1, SEASADDR2, SEASCITY, SEASSTATE, SEASZIP, SEASCARRT, SEASDPC, SEASLOT, SEASCASSBARCODE, SEASCASSVALIDATIONDT, SEASCASSVER, SEASCASSVALIDATIONSTATUS, SEASCASSVALIDATIONDESC From Resources.Contact WHERE (EXPDATE IS NULL OR EXPDATE > GETDATE()) AND (SEASZIP <> '' AND SEASZIP IS NOT NULL)";
	        }
	        else if (provider.PlatformVendor == PlatformVendor.Oracle)
            {
				sqlContacts = "Select CNTCTKEY, ADDR1, ADDR2, CITY, STATE, ZIP, CARRT, DPC, LOT, CASSBARCODE, CASSVALIDATIONDT, CASSVER, CASSVALIDATIONSTATUS, CASSVALIDATIONDESC From Resources.Contact WHERE (EXPDATE IS NULL OR EXPDATE > SYSDATE)";
				sqlSeasonalContacts = "Select CNTCTKEY, SEASADDR1, SEASADDR2, SEASCITY, SEASSTATE, SEASZIP, SEASCARRT, SEASDPC, SEASLOT, SEASCASSBARCODE, SEASCASSVALIDATIONDT, SEASCASSVER, SEASCASSVALIDATIONSTATUS, SEASCASSVALIDATIONDESC From Resources.Contact WHERE (EXPDATE IS NULL OR EXPDATE > SYSDATE) AND (SEASZIP <> '' OR SEASZIP IS NOT NULL)";
            }

            DataSet resultContact = new DataSet();
            DataSet seasonalContact = new DataSet();

			// The seasonal query and the plugin call run even when the contact query fails; that
			// failure only shows in objResult, where it blocks the write-back below.
			objResult += ExecuteQuery(oCurrentUser, sqlContacts, ref resultContact);
			objResult += ExecuteQuery(oCurrentUser, sqlSeasonalContacts, ref seasonalContact);
            
            try
            {
                CASSHelper cassHelper = new CASSHelper(this);
                objResult += cassHelper.ProcessMoves(resultContact, seasonalContact);

                // If a DataSet holds no table, Tables[0] throws here, and the catch turns that
                // into a FAILEDBatchMoveUpdate result.
                _numberOfContacts = resultContact.Tables[0].Rows.Count;
                _numberOfSeasonals = seasonalContact.Tables[0].Rows.Count;

                _contactsUpdated = cassHelper.ContactsValidated;
                _seasonalsUpdated = cassHelper.SeasonalsValidated;

                if (objResult.IsSuccess)
                {
					// Both updates run even if the first reports failure, since neither is
					// conditioned on the other.
					objResult += UpdateMovedContacts(resultContact);
                    objResult += UpdateMovedSeasonalContacts(seasonalContact);
                }
                
            }
            catch (Exception e)
            {
                objResult += new Result(CassResultCodes.FAILEDBatchMoveUpdate, ResultSeverity.Error,
                       "UNHANDLED exception occurred in ProcessMoveUpdates(). " +
                        e.Message, e);
            }

            return objResult;
        }
    }
}
