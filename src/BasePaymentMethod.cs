/*
 * Serves as the base for payment methods whose settings come from one payment-method row, which a
 * subclass supplies. The constructor loads that row once and copies its id, keyword, name and
 * description into properties. CreatePayment then uses the same row to build a pending
 * authorization payment on an order group.
 */
using EPiServer.Commerce.Order;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Dto;
using System;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    public abstract class BasePaymentMethod : IPaymentMethod
    {
        private readonly IOrderGroupFactory _orderGroupFactory;
        private readonly PaymentMethodDto.PaymentMethodRow _paymentMethod;

        public BasePaymentMethod() : this(ServiceLocator.Current.GetInstance<IOrderGroupFactory>())
        {

        }

        protected BasePaymentMethod(IOrderGroupFactory orderGroupFactory)
        {
            // The _orderGroupFactory varaible is used in the CreatePayment(..) method below
            _orderGroupFactory = orderGroupFactory;

            // The abstract GetPaymentMethod is called while the base constructor runs. An override
            // therefore runs before the subclass constructor body and cannot rely on fields that
            // body sets.
            _paymentMethod = GetPaymentMethod();

            // When no row is found, the descriptive properties are left unset.
            if (_paymentMethod == null)
                return;

            PaymentMethodId = _paymentMethod.PaymentMethodId;
            SystemKeyword = _paymentMethod.SystemKeyword;
            Name = _paymentMethod.Name;
            Description = _paymentMethod.Description;
        }

        public abstract PaymentMethodDto.PaymentMethodRow GetPaymentMethod();

        public Guid PaymentMethodId { get; private set; }

        public virtual string SystemKeyword { get; private set; }

        public virtual string Name { get; private set; }

        public virtual string Description { get; private set; }

        public bool ValidateData()
        {
            return true;
        }

        public IPayment CreatePayment(decimal amount, IOrderGroup orderGroup)
        {
            // CreatePayment reads the stored row directly, so it needs a row to have been found.
            // Type.GetType returns null when the class name cannot be resolved, and the order
            // group's default payment type is created instead.
            var paymentType = Type.GetType(_paymentMethod.PaymentImplementationClassName);

            var payment = paymentType == null
                ? orderGroup.CreatePayment(_orderGroupFactory)
                : orderGroup.CreatePayment(_orderGroupFactory, paymentType);

            payment.PaymentMethodId = _paymentMethod.PaymentMethodId;
            payment.PaymentMethodName = _paymentMethod.Name;
            payment.Amount = amount;
            // Each new payment starts as a pending authorization. Its status and transaction type
            // are stored as enum names.
            payment.Status = PaymentStatus.Pending.ToString();
            payment.TransactionType = TransactionType.Authorization.ToString();

            return payment;
        }
    }
}
