// Stand-in for the application server's sign-in service: the host signs one user in over the configured database.
using System;
using Welririx.Core.AccessControl;
using Welririx.Core.Data;

namespace Welririx.Core.AccessControl
{
    public interface IAccessUser
    {
        CDBProvider UsersDefaultProvider { get; }

        CDBProvider GetProvider();

        Result BeginTransaction(string name);

        Result CommitTransaction(string name);

        Result RollBackTransaction(string name);
    }

    public class AccessUser : IAccessUser
    {
        public AccessUser(string connectionString)
        {
            UsersDefaultProvider = new CDBProvider(connectionString);
        }

        public CDBProvider UsersDefaultProvider { get; }

        public CDBProvider GetProvider() => UsersDefaultProvider;

        public Result BeginTransaction(string name) => Try(name, () => UsersDefaultProvider.BeginTransaction());

        public Result CommitTransaction(string name) => Try(name, UsersDefaultProvider.TransactionHandler.Commit);

        public Result RollBackTransaction(string name) => Try(name, UsersDefaultProvider.TransactionHandler.RollBack);

        private static Result Try(string name, Action action)
        {
            try
            {
                action();
                return Result.Success;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.ERROR, "Transaction " + name + " failed.", e);
            }
        }
    }
}

namespace Welririx.Core.Security
{
    public static class UserSecurityService
    {
        /// <summary>The connection setting: WELRIRIX_DB, by default the local PostgreSQL socket as the OS user.</summary>
        public static string ConnectionString =>
            Environment.GetEnvironmentVariable("WELRIRIX_DB")
            ?? $"Host=/var/run/postgresql;Database=welririx;Username={Environment.UserName}";

        public static IAccessUser CurrentUser { get; private set; }

        public static IAccessUser SignIn() => CurrentUser = new AccessUser(ConnectionString);
    }
}
