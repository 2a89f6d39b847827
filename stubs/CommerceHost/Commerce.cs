// Stand-in for the Commerce host, written from this plug-in's calls: markets, money, the
// site and customer contexts, the order classes and the payment gateway base class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using EPiServer.Commerce.Order;
using Newtonsoft.Json;

namespace Mediachase.Commerce
{
    public class MarketId
    {
        public MarketId(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }

    public interface IMarket
    {
        MarketId MarketId { get; }
        IEnumerable<string> Countries { get; }
    }

    public class MarketImpl : IMarket
    {
        public MarketImpl(MarketId marketId, params string[] countries)
        {
            MarketId = marketId;
            Countries = countries;
        }

        public MarketId MarketId { get; }
        public IEnumerable<string> Countries { get; }
    }

    public class Currency
    {
        public Currency(string currencyCode)
        {
            CurrencyCode = currencyCode;
        }

        public string CurrencyCode { get; }
    }

    public struct Money
    {
        public Money(decimal amount, Currency currency)
        {
            Amount = amount;
            Currency = currency;
        }

        public decimal Amount { get; }
        public Currency Currency { get; }

        public static explicit operator decimal(Money money)
        {
            return money.Amount;
        }
    }
}

namespace Mediachase.Commerce.Core
{
    public class SiteContext
    {
        public static SiteContext Current { get; } = new SiteContext();

        public string LanguageName { get; set; } = "en";
    }
}

namespace Mediachase.Commerce.Customers
{
    public class CustomerContext
    {
        public static CustomerContext Current { get; } = new CustomerContext();

        /// <summary>
        /// Here this is a new random id for each run. In Commerce it is the id of the signed-in
        /// contact or of the anonymous visitor.
        /// </summary>
        public Guid CurrentContactId { get; set; } = Guid.NewGuid();
    }
}

namespace Mediachase.Commerce.Orders
{
    /// <summary>
    /// This stub has only Pending. Commerce's PaymentStatus also has Processed and Failed.
    /// </summary>
    public enum PaymentStatus { Pending }

    /// <summary>
    /// This stub has only Authorization. Commerce's TransactionType also has values such as
    /// Capture, Sale, Credit and Void.
    /// </summary>
    public enum TransactionType { Authorization }

    /// <summary>
    /// A collection that tells each item added who its parent is.
    /// </summary>
    internal class ChildCollection<T> : Collection<T>
    {
        private readonly Action<T> _adopt;

        public ChildCollection(Action<T> adopt)
        {
            _adopt = adopt;
        }

        protected override void InsertItem(int index, T item)
        {
            _adopt(item);
            base.InsertItem(index, item);
        }
    }

    public abstract class OrderGroup : IOrderGroup
    {
        protected OrderGroup(string name, Guid customerId)
        {
            Name = name;
            CustomerId = customerId;
            Forms = new ChildCollection<IOrderForm>(f => { if (f is OrderForm form) form.Parent = this; });
        }

        public Guid CustomerId { get; }
        public string Name { get; }
        public Currency Currency { get; set; }
        public ICollection<IOrderForm> Forms { get; }
        public Hashtable Properties { get; } = new Hashtable();
    }

    public class Cart : OrderGroup, ICart
    {
        public const string DefaultName = "Default";

        public Cart(string name, Guid customerId) : base(name, customerId)
        {
        }
    }

    public class OrderForm : IOrderForm
    {
        public OrderForm()
        {
            Payments = new ChildCollection<IPayment>(p => { if (p is Payment payment) payment.Parent = this; });
        }

        [JsonIgnore]
        public OrderGroup Parent { get; set; }
        public ICollection<IPayment> Payments { get; }
        public ICollection<IShipment> Shipments { get; } = new List<IShipment>();
    }

    public class Payment : IPayment
    {
        [JsonIgnore]
        public OrderForm Parent { get; set; }
        public Guid PaymentMethodId { get; set; }
        public string PaymentMethodName { get; set; }
        public decimal Amount { get; set; }
        public string Status { get; set; }
        public string TransactionType { get; set; }
        public IOrderAddress BillingAddress { get; set; }
    }

    public class OtherPayment : Payment
    {
    }

    public class Shipment : IShipment
    {
        public IOrderAddress ShippingAddress { get; set; }
        public ICollection<ILineItem> LineItems { get; } = new List<ILineItem>();
    }

    public class LineItem : ILineItem
    {
        public string Code { get; set; }
        public string DisplayName { get; set; }
        public decimal PlacedPrice { get; set; }
        public decimal Quantity { get; set; }
    }

    public class OrderAddress : IOrderAddress
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string DaytimePhoneNumber { get; set; }
        public string EveningPhoneNumber { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string City { get; set; }
        public string CountryCode { get; set; }
        public string PostalCode { get; set; }
        public string RegionName { get; set; }
    }
}

namespace Mediachase.Commerce.Plugins.Payment
{
    public abstract class AbstractPaymentGateway
    {
        public IDictionary<string, string> Settings { get; set; }

        public abstract bool ProcessPayment(Mediachase.Commerce.Orders.Payment payment, ref string message);
    }
}
