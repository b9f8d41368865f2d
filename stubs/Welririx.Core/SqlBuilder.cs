// Stand-in for the application server's SQL builders: parameterized UPDATE statements on the current user's provider.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Npgsql;
using Welririx.Billing;
using Welririx.Core.Business;
using Welririx.Core.Security;
using Welririx.Property;

namespace Welririx.Core.Data.StmtHandler.SqlBuilder
{
    public interface ITableInfoSqlBuilder
    {
        string Table { get; }

        Result Execute(bool inTransaction, ref int rows);
    }

    public interface IUpdateSqlBuilder : ITableInfoSqlBuilder
    {
        IUpdateSqlBuilder SetValueFor(string column, object value, Type type);

        IWhereSqlBuilder Where { get; }
    }

    public interface IWhereSqlBuilder
    {
        IWhereSqlBuilder SetValueFor(string column, object value, Type type, bool negate);
    }

    /// <summary>Keeps every builder it creates until Clear.</summary>
    public class SqlBuilderStorageService
    {
        private static readonly Dictionary<Type, string> Tables = new Dictionary<Type, string>
        {
            { typeof(IContact), "RESOURCES.CONTACT" },
            { typeof(ISendBillTo), "BILLING.SENDBILLTO" },
            { typeof(ISendNoticesTo), "BILLING.SENDNOTICESTO" },
            { typeof(ISendCopiesTo), "BILLING.SENDCOPIESTO" },
            { typeof(IAddress), "PROPERTY.ADDRESS" },
        };

        private readonly List<ITableInfoSqlBuilder> _builders = new List<ITableInfoSqlBuilder>();

        public IUpdateSqlBuilder CreateUpdateBuilderFor<T>()
        {
            UpdateSqlBuilder builder = new UpdateSqlBuilder(Tables[typeof(T)]);
            _builders.Add(builder);
            return builder;
        }

        public IEnumerable<ITableInfoSqlBuilder> GetAll() => _builders.ToList();

        public void Clear() => _builders.Clear();

        private class UpdateSqlBuilder : IUpdateSqlBuilder, IWhereSqlBuilder
        {
            private readonly List<(string Column, NpgsqlParameter Value)> _set = new List<(string, NpgsqlParameter)>();
            private readonly List<(string Column, NpgsqlParameter Value, bool Negate)> _where = new List<(string, NpgsqlParameter, bool)>();

            public UpdateSqlBuilder(string table)
            {
                Table = table;
            }

            public string Table { get; }

            public IWhereSqlBuilder Where => this;

            public IUpdateSqlBuilder SetValueFor(string column, object value, Type type)
            {
                _set.Add((column, Parameter(value, type)));
                return this;
            }

            public IWhereSqlBuilder SetValueFor(string column, object value, Type type, bool negate)
            {
                _where.Add((column, Parameter(value, type), negate));
                return this;
            }

            private NpgsqlParameter Parameter(object value, Type type) => new NpgsqlParameter
            {
                ParameterName = "p" + (_set.Count + _where.Count),
                DbType = type == typeof(int) ? DbType.Int32 : type == typeof(DateTime) ? DbType.DateTime2 : DbType.String,
                Value = value ?? DBNull.Value
            };

            public Result Execute(bool inTransaction, ref int rows)
            {
                string sql = $"UPDATE {Table} SET {string.Join(", ", _set.Select(s => $"{s.Column} = @{s.Value.ParameterName}"))}" +
                    $" WHERE {string.Join(" AND ", _where.Select(w => $"{w.Column} {(w.Negate ? "<>" : "=")} @{w.Value.ParameterName}"))}";
                return DataServices.Execute(UserSecurityService.CurrentUser.GetProvider(), sql, CommandType.Text,
                    _set.Select(s => s.Value).Concat(_where.Select(w => w.Value)), out rows);
            }
        }
    }
}
