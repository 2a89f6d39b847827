// Stand-in for the Commerce host, written from this plug-in's calls: the typed DataSet of
// payment methods and their parameters, and the payment manager over an in-memory store.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Mediachase.Commerce.Orders.Dto;

namespace Mediachase.Commerce.Orders.Dto
{
    public class PaymentMethodDto : DataSet
    {
        public PaymentMethodDto()
        {
            var methods = new PaymentMethodDataTable();
            var parameters = new PaymentMethodParameterDataTable();
            Tables.Add(methods);
            Tables.Add(parameters);
            Relations.Add("PaymentMethodPaymentMethodParameter", methods.Columns["PaymentMethodId"], parameters.Columns["PaymentMethodId"]);
        }

        public PaymentMethodDataTable PaymentMethod => (PaymentMethodDataTable)Tables["PaymentMethod"];

        public PaymentMethodParameterDataTable PaymentMethodParameter => (PaymentMethodParameterDataTable)Tables["PaymentMethodParameter"];

        public class PaymentMethodDataTable : DataTable, IEnumerable<PaymentMethodRow>
        {
            public PaymentMethodDataTable() : base("PaymentMethod")
            {
                PrimaryKey = new[] { Columns.Add("PaymentMethodId", typeof(Guid)) };
                Columns.Add("LanguageId", typeof(string));
                Columns.Add("SystemKeyword", typeof(string));
                Columns.Add("Name", typeof(string));
                Columns.Add("Description", typeof(string));
                Columns.Add("IsActive", typeof(bool));
                Columns.Add("IsDefault", typeof(bool));
                Columns.Add("SupportsRecurring", typeof(bool));
                Columns.Add("Created", typeof(DateTime));
                Columns.Add("Modified", typeof(DateTime));
                Columns.Add("Ordering", typeof(int));
                Columns.Add("ClassName", typeof(string));
                Columns.Add("PaymentImplementationClassName", typeof(string));
            }

            public PaymentMethodRow NewPaymentMethodRow() => (PaymentMethodRow)NewRow();

            public void AddPaymentMethodRow(PaymentMethodRow row) => Rows.Add(row);

            public IEnumerator<PaymentMethodRow> GetEnumerator() => Rows.Cast<PaymentMethodRow>().GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

            protected override Type GetRowType() => typeof(PaymentMethodRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new PaymentMethodRow(builder);
        }

        public class PaymentMethodParameterDataTable : DataTable
        {
            public PaymentMethodParameterDataTable() : base("PaymentMethodParameter")
            {
                var methodId = Columns.Add("PaymentMethodId", typeof(Guid));
                PrimaryKey = new[] { methodId, Columns.Add("Parameter", typeof(string)) };
                Columns.Add("Value", typeof(string));
            }

            public PaymentMethodParameterRow AddPaymentMethodParameterRow(PaymentMethodRow method, string parameter, string value)
            {
                var row = (PaymentMethodParameterRow)NewRow();
                row["PaymentMethodId"] = method.PaymentMethodId;
                row.Parameter = parameter;
                row.Value = value;
                Rows.Add(row);
                return row;
            }

            protected override Type GetRowType() => typeof(PaymentMethodParameterRow);

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder) => new PaymentMethodParameterRow(builder);
        }

        public class PaymentMethodRow : DataRow
        {
            internal PaymentMethodRow(DataRowBuilder builder) : base(builder)
            {
            }

            public Guid PaymentMethodId { get => (Guid)this["PaymentMethodId"]; set => this["PaymentMethodId"] = value; }
            public string LanguageId { get => Field<string>("LanguageId"); set => this["LanguageId"] = value; }
            public string SystemKeyword { get => Field<string>("SystemKeyword"); set => this["SystemKeyword"] = value; }
            public string Name { get => Field<string>("Name"); set => this["Name"] = value; }
            public string Description { get => Field<string>("Description"); set => this["Description"] = value; }
            public bool IsActive { get => (bool)this["IsActive"]; set => this["IsActive"] = value; }
            public bool IsDefault { get => (bool)this["IsDefault"]; set => this["IsDefault"] = value; }
            public bool SupportsRecurring { get => (bool)this["SupportsRecurring"]; set => this["SupportsRecurring"] = value; }
            public DateTime Created { get => (DateTime)this["Created"]; set => this["Created"] = value; }
            public DateTime Modified { get => (DateTime)this["Modified"]; set => this["Modified"] = value; }
            public int Ordering { get => (int)this["Ordering"]; set => this["Ordering"] = value; }
            public string ClassName { get => Field<string>("ClassName"); set => this["ClassName"] = value; }
            public string PaymentImplementationClassName { get => Field<string>("PaymentImplementationClassName"); set => this["PaymentImplementationClassName"] = value; }

            public PaymentMethodParameterRow[] GetPaymentMethodParameterRows()
            {
                return GetChildRows("PaymentMethodPaymentMethodParameter").Cast<PaymentMethodParameterRow>().ToArray();
            }

            private T Field<T>(string column) => IsNull(column) ? default(T) : (T)this[column];
        }

        public class PaymentMethodParameterRow : DataRow
        {
            internal PaymentMethodParameterRow(DataRowBuilder builder) : base(builder)
            {
            }

            public string Parameter { get => (string)this["Parameter"]; set => this["Parameter"] = value; }
            public string Value { get => IsNull("Value") ? null : (string)this["Value"]; set => this["Value"] = value; }
        }
    }
}

namespace Mediachase.Commerce.Orders.Managers
{
    /// <summary>
    /// Keeps the site's payment methods in memory. Every read returns a copy holding the rows
    /// asked for, and SavePayment merges a copy's rows and parameters back into the store.
    /// Every method is offered in every market.
    /// </summary>
    public static class PaymentManager
    {
        private static readonly PaymentMethodDto Store = new PaymentMethodDto();

        public static PaymentMethodDto GetPaymentMethods(string languageId)
        {
            return Read(row => row.LanguageId == languageId);
        }

        public static PaymentMethodDto GetPaymentMethodBySystemName(string name, string languageId)
        {
            return Read(row => row.LanguageId == languageId && row.SystemKeyword == name);
        }

        public static PaymentMethodDto GetPaymentMethodsByMarket(string marketId, string languageId)
        {
            // The marketId is ignored here. Commerce's PaymentManager returns only the methods
            // enabled for that market.
            return GetPaymentMethods(languageId);
        }

        public static void SavePayment(PaymentMethodDto dto)
        {
            lock (Store)
            {
                // The store exists only in memory and is lost when the process ends. Commerce's
                // PaymentManager writes payment methods to the database.
                Store.Merge(dto);
                Store.AcceptChanges();
            }
            dto.AcceptChanges();
        }

        private static PaymentMethodDto Read(Func<PaymentMethodDto.PaymentMethodRow, bool> match)
        {
            lock (Store)
            {
                var copy = (PaymentMethodDto)Store.Copy();
                foreach (var row in copy.PaymentMethod.Where(r => !match(r)).ToList())
                {
                    row.Delete();
                }
                copy.AcceptChanges();
                return copy;
            }
        }
    }
}
