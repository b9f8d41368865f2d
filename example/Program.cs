// The host's part of the application server: signs a user in, then schedules a CASS task (the Batch Manager
// stand-in runs it at once) and prints the task log, or presorts the active contacts.
using System;
using System.Data;
using System.Linq;
using Welririx.Core;
using Welririx.Core.AccessControl;
using Welririx.Core.ConfigurationNew.Derived.BatchManager;
using Welririx.Core.Data;
using Welririx.Core.Security;
using Welririx.Resources;

// SignIn also keeps this user as UserSecurityService.CurrentUser, which the Batch Manager uses
// when a task carries no user of its own.
IAccessUser user = UserSecurityService.SignIn();
// GetDefaultServer returns null while DefaultServerName is unset, so the name is set here before
// any scheduling call.
BatchManagerConfig.DefaultServerName = Environment.MachineName;
CASSSetup setup = new CASSSetup();
// Only the first argument picks the action. No argument, or one that is not listed, leaves
// schedule null, and "presort" is checked separately below.
Func<IAccessUser, Result> schedule = args.FirstOrDefault() switch
{
    "contacts" => setup.ScheduleCertifyContacts,
    "moves" => setup.ScheduleMoveUpdates,
    "addresses" => setup.ScheduleCertifyAddresses,
    _ => null
};

if (schedule != null)
{
    Result r = schedule(user);
    Console.WriteLine($"Result: {r}");
    Console.WriteLine($"Message: {setup.CassMessage}");
    // The row indexer throws on a column the table lacks, so the log table must have TaskKey,
    // TaskName, EndTime and Status.
    foreach (DataRow row in setup.GetCASSTaskLog(user, new CASSHelper(setup).SupportsMoveUpdates).Rows)
        Console.WriteLine($"Task {row["TaskKey"]} {row["TaskName"]}: ended {row["EndTime"]}, status: {row["Status"]}");
}
else if (args.FirstOrDefault() == "presort")
{
    DataSet contacts = new DataSet();
    DataServices.ExecSQL(user.GetProvider(), "SELECT CNTCTKEY, ADDR1, CITY, STATE, ZIP, CARRT FROM RESOURCES.CONTACT " +
        "WHERE EXPDATE IS NULL OR EXPDATE > GETDATE()", null, ref contacts).Assert();
    // contacts goes by ref because MailPresort may hand back a different DataSet, and the loop
    // below prints whatever comes back.
    Result r = setup.MailPresort(ref contacts);
    Console.WriteLine($"Result: {r}; contacts: {setup.NumberOfContacts}, updated: {setup.ContactsUpdated}");
    foreach (DataRow row in contacts.Tables[0].Rows)
        Console.WriteLine(string.Join(" | ", row.ItemArray));
}
else
{
    Console.WriteLine("usage: dotnet run --project example -- contacts | moves | addresses | presort");
    return 1;
}
// Exit code 0 does not mean the task or the presort succeeded; their results are only printed.
// Only a usage error returns 1.
return 0;
