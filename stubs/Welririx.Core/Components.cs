// Stand-in for the application server's components: contacts, property addresses, street suffixes and the
// billing send-to types, each keeping its values by its table's column names.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.Serialization;
using Npgsql;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Security;

namespace Welririx.Core.Business
{
    public interface IComponent
    {
        object this[string column] { get; set; }
    }

    public interface IComponentData { }

    public interface IContact : IComponent { }

    public interface IContactCollection : IEnumerable<IContact>
    {
        void Add(IContact contact);
    }

    public class ColumnComponent : IComponent
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string column]
        {
            get => _values.TryGetValue(column, out object value) ? value : DBNull.Value;
            set => _values[column] = value;
        }
    }

    public class Contact : ColumnComponent, IContact { }

    public class ContactCollection : List<IContact>, IContactCollection { }

    /// <summary>Base of the server's components; a derived component declares the licence it belongs to.</summary>
    public abstract class Component
    {
        protected Component() { }

        protected Component(SerializationInfo info, StreamingContext context) { }

        public abstract string SystemLicense { get; }

        public abstract IComponentData UnderlyingDataStore { get; }

        public abstract Result Add();

        public abstract Result Update();

        public abstract Result Delete();

        public CDBProvider GetProvider() => UserSecurityService.CurrentUser.GetProvider();
    }
}

namespace Welririx.Billing
{
    public interface ISendBillTo { }

    public interface ISendNoticesTo { }

    public interface ISendCopiesTo { }
}

namespace Welririx.Property
{
    using Welririx.Core.Business;

    public interface IAddress : IComponent { }

    public interface IUSAddress : IAddress
    {
        string StreetNumber { get; set; }

        /// <summary>The street number as written, trimmed and upper-cased.</summary>
        string FullStreetNumber { get; }

        /// <summary>The leading digits of the street number, for sorting; 0 when there are none.</summary>
        int StreetNumberSortAs { get; }
    }

    public interface IStreetSuffix
    {
        string Code { get; set; }

        string Description { get; set; }

        Result Add();
    }

    public class USAddress : ColumnComponent, IUSAddress
    {
        public string StreetNumber
        {
            get => this["STNO"] as string;
            set => this["STNO"] = value;
        }

        public string FullStreetNumber => (StreetNumber ?? string.Empty).Trim().ToUpper();

        public int StreetNumberSortAs =>
            int.TryParse(new string(FullStreetNumber.TakeWhile(char.IsDigit).ToArray()), out int number) ? number : 0;
    }

    public class StreetSuffix : IStreetSuffix
    {
        public string Code { get; set; }

        public string Description { get; set; }

        public Result Add() => DataServices.Execute(UserSecurityService.CurrentUser.GetProvider(),
            "INSERT INTO PROPERTY.STREETSUFFIX (CODE, DESCRIPTION) VALUES (@code, @description)", CommandType.Text,
            new[] { new NpgsqlParameter("code", Code), new NpgsqlParameter("description", Description) }, out _);
    }
}
