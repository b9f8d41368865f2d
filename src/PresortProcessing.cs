/*
 * Passes caller-supplied presort data to a CASSHelper built from this setup and records the first
 * table's row count, but not a validated count. An exception is combined into the result as error
 * code 0x05 rather than replacing it.
 */
#region Using Directives

using System;
using System.Data;
using Welririx.Core;

#endregion

namespace Welririx.Resources
{
    [Serializable()]
   public class PresortProcessing : CASSSetup
    {
        /// <summary>
        /// Starting point to the mail presort processing.
        /// </summary>
        /// <returns></returns>
        public Result ProcessMailPresort(ref DataSet presortData)
        {
	        Result objResult = Result.Success;

            try
            {
                CASSHelper cassHelper = new CASSHelper(this);

                objResult = cassHelper.MailPresort(ref presortData);

                _numberOfContacts = presortData.Tables[0].Rows.Count;
            }
            catch (Exception e)
            {
                objResult += new Result(0x05, ResultSeverity.Error,
                       "UNHANDLED exception occurred in PresortProcessing(). " +
                        e.Message, e);
            }
	        return objResult;
        }
    }
}
