/*
 * Declares a contract, with no implementation, whose methods take single objects, collections or
 * DataSets and report each outcome as a Result, next to read-only counters, an error string and a
 * move-update support flag.
 */
using System.Data;

using Welririx.Core;
using Welririx.Property;
using Welririx.Core.Data;
using Welririx.Core.Business;

namespace Welririx.Resources
{	
	public interface ICASSInterface
	{
		string Error
		{
			get;
		}
		
		int ContactsValidated
		{
			get;
		}
		
		int AddressesValidated
		{
			get;
		}
		
		int SeasonalsValidated
		{
			get;
		}
		
		bool SupportsMoveUpdates
		{
			get;
		}
		
		Result ValidateAddress(IAddress addr);
		
		Result ValidateContact(IContact contact, string type);
		
		Result ValidateContactCollection(IContactCollection contactCollection, string type);
		
		Result ValidateContactCollection(DataSet lookupData, string type);
		
		Result ValidateAddressCollection(DataSet lookupData);
		
		Result ValidateBillCollection(DataSet uncertifiedBillData);
		
		Result ValidateComponent(IComponent component, bool validateCarrierRoute, params string[] args);
		
		Result ProcessMoves(DataSet moveData, DataSet moveSeasonal);
		
		/// <summary>
		/// Because the DataSet is passed by ref, an implementation may hand the caller back a
		/// different DataSet instance.
		/// </summary>
		Result MailPresort(ref DataSet presortData);

		Result LoadConfiguration ();
	}
}
