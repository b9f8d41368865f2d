/*
 * Runs a mail presort over caller-supplied data by passing it to a CASSHelper built from this
 * setup, then stores the first table's row count and the helper's validated count in the inherited
 * counters. Any exception, including a ResultException from loading the provider, replaces the
 * result with a fatal Result instead of propagating.
 */
#region Using Directives

using System;
using System.Data;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

#endregion

namespace Welririx.Resources
{
    [Serializable()]
	class AnchorPresortProcessing : CASSSetup
	{
		private string _TemplateToUse = "Generic Template";

		public Result ProcessMailPresort(ref DataSet presortData)
		{
			Result objResult = Result.Success;

			ServerApplication.LogEntry("AnchorPresortProcessing:ProcessMailPresort()", ResultSeverity.Debug, 0, "Started mail presort process based on provided data");

			try
			{
				CASSHelper cassHelper = new CASSHelper(this);

				objResult = cassHelper.MailPresort(ref presortData);

				_numberOfContacts = presortData.Tables[0].Rows.Count;
				_contactsUpdated = cassHelper.ContactsValidated;
			}
			catch (Exception e)
			{
				objResult = new Result(0, ResultSeverity.Fatal, e.Message);
			}

			ServerApplication.LogEntry("AnchorPresortProcessing:ProcessMailPresort()", ResultSeverity.Debug, 0, "Finished mail presort process based on provided data");
			return objResult;
		}
	}
}
