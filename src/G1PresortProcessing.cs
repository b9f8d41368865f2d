/*
 * Presort processor over CASSSetup whose only working path passes a caller-supplied DataSet to
 * CASSHelper.MailPresort. It then records the first table's row count and the helper's validated
 * count. The user-based overloads return success without doing anything, and a private writer
 * dumps an ArrayList of integers to a text file.
 */
#region Using Directives

using System;
using System.Collections;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;
using System.IO;

#endregion

namespace Welririx.Resources
{
    [Serializable] 
    internal class G1PresortProcessing : CASSSetup
    {
        private const string m_Billing = "Welririx.Billing.Bill";
        private string _TemplateToUse = "Generic Template";

        /// <summary>
        /// This overload and the next two ignore their arguments and leave any ref lists untouched.
        /// </summary>
        public Result ProcessMailPresort(IAccessUser oCurrentUser)
        {
            return Result.Success;
        }

        public Result ProcessMailPresort(IAccessUser oCurrentUser, ArrayList arrBills, ref ArrayList presortList, ref ArrayList exceptionList)
        {
            return Result.Success;
        }

        public Result ProcessMailPresort(IAccessUser oCurrentUser, DataTable tableBillOutput, ref DataTable presortList)
        {
            return Result.Success;
        }

        public Result ProcessMailPresort(ref DataSet presortData)
        {
            Result objResult = Result.Success;

            ServerApplication.LogEntry("G1PresortProcessing:ProcessMailPresort()", ResultSeverity.Debug, 0, "Started mail presort process based on provided data");

            try
            {
                CASSHelper cassHelper = new CASSHelper(this);
                objResult = cassHelper.MailPresort(ref presortData);

                _numberOfContacts = presortData.Tables[0].Rows.Count;
                _contactsUpdated = cassHelper.ContactsValidated;

            }
            catch(Exception e)
            {
                // Assignment rather than +=, so the exception replaces any result already returned
                // by the helper.
                objResult = new Result(0, ResultSeverity.Fatal, e.Message);
            }
            ServerApplication.LogEntry("G1PresortProcessing:ProcessMailPresort()", ResultSeverity.Debug, 0, "Finished mail presort process based on provided data");

            return objResult;
        }

        /// <summary>
        /// Overwrites fName under ServerApplication.Path. It first writes a header of template,
        /// contact count, list size and current time, then one 'name[i] = value' line per element.
        /// </summary>
        private void WriteOutput(string fName, string arrayName, ArrayList arrayList)
        {
            using (StreamWriter outfile = new StreamWriter(Welririx.Core.ServerApplication.Path + "\\" + fName))
            {
                
                outfile.WriteLine("_TemplateToUse = " + _TemplateToUse + 
												", _NumberOfContacts = " + _numberOfContacts + 
												", " + arrayName + ".Count = "+ arrayList.Count + 
												", DateTime = " + DateTime.Now);
                
                for (int jj = 0; jj < arrayList.Count; jj++)
                {
                    // The unboxing cast throws InvalidCastException for any element that is not a
                    // boxed int.
                    outfile.WriteLine(arrayName + "[" + jj + "] = " + (int)arrayList[jj]);
                }
            }
        }
    }
}
