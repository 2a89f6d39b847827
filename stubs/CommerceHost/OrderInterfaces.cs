// Stand-in for the Commerce host, written from this plug-in's calls: the order abstractions,
// their extensions and the host's default in-memory order services.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EPiServer.Commerce.Storage;
using Mediachase.Commerce;
using Mediachase.Commerce.Orders;

namespace EPiServer.Commerce.Storage
{
    public interface IExtendedProperties
    {
        Hashtable Properties { get; }
    }
}

namespace EPiServer.Commerce.Order
{
    public interface IOrderGroup : IExtendedProperties
    {
        Guid CustomerId { get; }
        string Name { get; }
        Currency Currency { get; set; }
        ICollection<IOrderForm> Forms { get; }
    }

    public interface ICart : IOrderGroup
    {
    }

    public interface IOrderForm
    {
        ICollection<IPayment> Payments { get; }
        ICollection<IShipment> Shipments { get; }
    }

    public interface IPayment
    {
        Guid PaymentMethodId { get; set; }
        string PaymentMethodName { get; set; }
        decimal Amount { get; set; }
        string Status { get; set; }
        string TransactionType { get; set; }
        IOrderAddress BillingAddress { get; set; }
    }

    public interface IShipment
    {
        IOrderAddress ShippingAddress { get; set; }
        ICollection<ILineItem> LineItems { get; }
    }

    public interface ILineItem
    {
        string Code { get; set; }
        string DisplayName { get; set; }
        decimal PlacedPrice { get; set; }
        decimal Quantity { get; set; }
    }

    public interface IOrderAddress
    {
        string FirstName { get; set; }
        string LastName { get; set; }
        string Email { get; set; }
        string DaytimePhoneNumber { get; set; }
        string EveningPhoneNumber { get; set; }
        string Line1 { get; set; }
        string Line2 { get; set; }
        string City { get; set; }
        string CountryCode { get; set; }
        string PostalCode { get; set; }
        string RegionName { get; set; }
    }

    public interface IOrderRepository
    {
        void Save(IOrderGroup order);
        T LoadCart<T>(Guid customerId, string name) where T : class, ICart;
    }

    public interface IOrderGroupFactory
    {
        IPayment CreatePayment(IOrderGroup orderGroup, Type paymentType);
    }

    public interface IOrderGroupCalculator
    {
        Money GetTotal(IOrderGroup orderGroup);
    }

    public interface IOrderNumberGenerator
    {
        string GenerateOrderNumber(IOrderGroup orderGroup);
    }

    public interface IPaymentMethod
    {
        Guid PaymentMethodId { get; }
        string SystemKeyword { get; }
        string Name { get; }
        string Description { get; }
        bool ValidateData();
        IPayment CreatePayment(decimal amount, IOrderGroup orderGroup);
    }

    public interface IPaymentPlugin
    {
        IDictionary<string, string> Settings { get; set; }
        PaymentProcessingResult ProcessPayment(IOrderGroup orderGroup, IPayment payment);
    }

    public class PaymentProcessingResult
    {
        private PaymentProcessingResult(bool isSuccessful, string message, string redirectUrl)
        {
            IsSuccessful = isSuccessful;
            Message = message;
            RedirectUrl = redirectUrl;
        }

        public bool IsSuccessful { get; }
        public string Message { get; }
        public string RedirectUrl { get; }

        public static PaymentProcessingResult CreateSuccessfulResult(string message, string redirectUrl = null)
        {
            return new PaymentProcessingResult(true, message, redirectUrl);
        }

        public static PaymentProcessingResult CreateUnsuccessfulResult(string message)
        {
            return new PaymentProcessingResult(false, message, null);
        }
    }

    public static class OrderGroupExtensions
    {
        public static IEnumerable<ILineItem> GetAllLineItems(this IOrderGroup orderGroup)
        {
            return orderGroup.Forms.SelectMany(f => f.Shipments).SelectMany(s => s.LineItems);
        }

        public static IShipment GetFirstShipment(this IOrderGroup orderGroup)
        {
            return orderGroup.Forms.First().Shipments.First();
        }

        public static Money GetTotal(this IOrderGroup orderGroup, IOrderGroupCalculator calculator)
        {
            return calculator.GetTotal(orderGroup);
        }

        /// <summary>
        /// Creates a payment of the order group's default type, OtherPayment.
        /// </summary>
        public static IPayment CreatePayment(this IOrderGroup orderGroup, IOrderGroupFactory factory)
        {
            return factory.CreatePayment(orderGroup, typeof(OtherPayment));
        }

        public static IPayment CreatePayment(this IOrderGroup orderGroup, IOrderGroupFactory factory, Type paymentType)
        {
            return factory.CreatePayment(orderGroup, paymentType);
        }
    }
}

namespace EPiServer.Commerce.Order.Internal
{
    /// <summary>
    /// Keeps carts in memory, one per customer and cart name.
    /// </summary>
    public class InMemoryOrderRepository : IOrderRepository
    {
        private readonly ConcurrentDictionary<string, IOrderGroup> _orders = new ConcurrentDictionary<string, IOrderGroup>();

        public void Save(IOrderGroup order)
        {
            // Carts live only in this dictionary for the life of the process, and saving again
            // replaces the entry. Commerce's order repository writes them to the database.
            _orders[order.CustomerId + "/" + order.Name] = order;
        }

        public T LoadCart<T>(Guid customerId, string name) where T : class, ICart
        {
            _orders.TryGetValue(customerId + "/" + name, out var order);
            return order as T;
        }
    }

    public class DefaultOrderGroupFactory : IOrderGroupFactory
    {
        public IPayment CreatePayment(IOrderGroup orderGroup, Type paymentType)
        {
            return (IPayment)Activator.CreateInstance(paymentType);
        }
    }

    /// <summary>
    /// The total is the sum of placed price times quantity over all line items.
    /// </summary>
    public class DefaultOrderGroupCalculator : IOrderGroupCalculator
    {
        public Money GetTotal(IOrderGroup orderGroup)
        {
            // Only line items count here. Commerce's order group calculator also adds shipping
            // costs and taxes to the total.
            return new Money(orderGroup.GetAllLineItems().Sum(l => l.PlacedPrice * l.Quantity), orderGroup.Currency);
        }
    }

    public class DefaultOrderNumberGenerator : IOrderNumberGenerator
    {
        private static int _last;

        public string GenerateOrderNumber(IOrderGroup orderGroup)
        {
            return "PO" + Interlocked.Increment(ref _last);
        }
    }
}
