// Stand-in for the application server's data layer: one PostgreSQL connection per signed-in user (Npgsql),
// reporting the SQL Server platform whose SQL the module writes (GETDATE() is defined by the database shim).
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using Welririx.Core.Data.StmtHandler;

namespace Welririx.Core.Data
{
    public enum PlatformVendor { Sql, Oracle }

    public enum ProviderType { UCCOrcl, Batch }

    public enum ComparisonOperator { Equal, NotEqual, EQUAL_TO, NOT_EQUAL_TO }

    public enum ArrayComparisonOperator { In }

    public enum OrderByDirection { DESCENDING }

    public class CDBProvider
    {
        private readonly string _connectionString;
        private NpgsqlConnection _connection;

        public CDBProvider(string connectionString)
        {
            _connectionString = connectionString;
        }

        public PlatformVendor PlatformVendor => PlatformVendor.Sql;
        public ProviderType DBProviderType => ProviderType.Batch;
        public TransactionHandler TransactionHandler { get; } = new TransactionHandler();
        public SqlDialect Dialect { get; } = new SqlDialect();

        internal NpgsqlConnection Connection
        {
            get
            {
                if (_connection == null)
                {
                    _connection = new NpgsqlConnection(_connectionString);
                    _connection.Open();
                }
                return _connection;
            }
        }

        internal NpgsqlCommand CreateCommand(string sql, CommandType type, IEnumerable<NpgsqlParameter> parameters)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, Connection, TransactionHandler.Transaction) { CommandType = type };
            cmd.Parameters.AddRange(parameters.ToArray());
            return cmd;
        }

        internal void BeginTransaction() => TransactionHandler.Begin(Connection);
    }

    /// <summary>Named transactions on one connection: a Begin inside an open one nests, the outermost Commit commits.</summary>
    public class TransactionHandler
    {
        private int _depth;

        internal NpgsqlTransaction Transaction { get; private set; }

        public bool IsOpen => Transaction != null;

        internal void Begin(NpgsqlConnection connection)
        {
            if (_depth++ == 0)
                Transaction = connection.BeginTransaction();
        }

        internal void Commit()
        {
            if (Transaction != null && --_depth == 0)
                End(Transaction.Commit);
        }

        internal void RollBack()
        {
            if (Transaction != null)
                End(Transaction.Rollback);
        }

        private void End(Action finish)
        {
            _depth = 0;
            NpgsqlTransaction transaction = Transaction;
            Transaction = null;
            finish();
            transaction.Dispose();
        }
    }

    public class SqlDialect
    {
        private static string Render(ComparisonOperator op) =>
            op == ComparisonOperator.Equal || op == ComparisonOperator.EQUAL_TO ? "=" : "<>";

        public string RenderCurrentDateFunction() => "GETDATE()";

        public string RenderNullDateExpression(string column, string nullValue, ComparisonOperator op, string value) =>
            RenderNullExpression(column, nullValue, op, value);

        public string RenderNullExpression(string column, string nullValue, ComparisonOperator op, string value) =>
            $"COALESCE({column}, {nullValue}) {Render(op)} {value}";

        public string RenderUpperExpression(string column, ArrayComparisonOperator op, IEnumerable<string> values) =>
            $"UPPER({column}) IN ({string.Join(", ", values)})";
    }

    public class DBParameter
    {
        public enum ParameterDestination { Input }

        public DBParameter(string name, object value, ParameterDestination destination)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }
        public object Value { get; }
    }

    public class DBParameterCollection : List<DBParameter> { }

    public static class DataServices
    {
        public static Result ExecSQL(CDBProvider provider, string sql, DBParameterCollection parameters, ref DataSet data)
        {
            try
            {
                using NpgsqlCommand cmd = provider.CreateCommand(sql, CommandType.Text, ToNpgsql(parameters));
                new NpgsqlDataAdapter(cmd).Fill(data);
                return Result.Success;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.ERROR, "ExecSQL failed: " + sql, e);
            }
        }

        public static Result ExecSQLNonSelect(CDBProvider provider, string sql, DBParameterCollection parameters) =>
            Execute(provider, sql, CommandType.Text, ToNpgsql(parameters), out _);

        public static Result ExecSqlNonSelect(CDBProvider provider, DBStmtAndAll statement, out int rows) =>
            Execute(provider, statement.Statement, CommandType.StoredProcedure, ToNpgsql(statement.Parameters), out rows);

        internal static Result Execute(CDBProvider provider, string sql, CommandType type, IEnumerable<NpgsqlParameter> parameters, out int rows)
        {
            rows = 0;
            try
            {
                using NpgsqlCommand cmd = provider.CreateCommand(sql, type, parameters);
                rows = cmd.ExecuteNonQuery();
                return Result.Success;
            }
            catch (Exception e)
            {
                return new Result(0, ResultSeverity.ERROR, "Statement failed: " + sql, e);
            }
        }

        private static IEnumerable<NpgsqlParameter> ToNpgsql(DBParameterCollection parameters) =>
            (parameters ?? new DBParameterCollection()).Select(p => new NpgsqlParameter(p.Name, p.Value ?? DBNull.Value));
    }

    /// <summary>A condition or a sort on a property path such as "Schedule.Task.Moniker" (the first part names the root).</summary>
    public class IDOperativeByCommonID
    {
        public IDOperativeByCommonID(string module, string path, ComparisonOperator op, object value)
        {
            Path = path;
            Operator = op;
            Value = value;
        }

        public IDOperativeByCommonID(string module, string path, OrderByDirection direction)
        {
            Path = path;
        }

        public string Path { get; }
        public ComparisonOperator Operator { get; }
        public object Value { get; }

        public object ValueOf(object root) =>
            Path.Split('.').Skip(1).Aggregate(root, (o, name) => o?.GetType().GetProperty(name).GetValue(o));

        public bool Matches(object root) =>
            Equals(ValueOf(root), Value) == (Operator == ComparisonOperator.EQUAL_TO || Operator == ComparisonOperator.Equal);
    }

    public class DBOperativeCollection : List<IDOperativeByCommonID> { }
}

namespace Welririx.Core.Data.Mapping
{
    public enum MappingScope { All }
}

namespace Welririx.Core.Data.StmtHandler
{
    public enum DBStatementType { StoredProcedure }

    public class DBStmtAndAll
    {
        public DBStmtAndAll(string statement, DBParameterCollection parameters, DBStatementType type)
        {
            Statement = statement;
            Parameters = parameters;
        }

        public string Statement { get; }
        public DBParameterCollection Parameters { get; }
    }
}
