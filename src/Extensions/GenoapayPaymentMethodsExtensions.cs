/*
 * Extension methods that pick a payment method and return its setup from GenoapayPaymentService,
 * wrapped in a Result. The market overload chooses the method from the market's countries, while
 * the payment-method overloads build the service from the method given. When displayInModel is
 * true, each passes a PaymentConfigurationOption with DisplayInModal set and a cart total. That
 * total is either passed in or computed from the current contact's default cart. Otherwise the
 * service's parameterless overload is called and no total is used.
 */
using System.Linq;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model;
using EPiServer.Commerce.Order;
using EPiServer.ServiceLocation;

using CSharpFunctionalExtensions;
using Mediachase.Commerce;
using Mediachase.Commerce.Customers;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Managers;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Extensions
{
    /// <summary>
    /// Extensions for IMarket and BasePaymentMethod
    /// </summary>
	public static class GenoapayPaymentMethodsExtensions
	{
        /// <summary>
        /// Method retrieves an instance of IMarket and, if any of its countries contains "aus", returns latitudepay payment configuration, otherwise genoapay payment configuration
        /// </summary>
        public static Result<PaymentConfiguration> GetPaymentConfiguration(this IMarket market, decimal total, bool displayInModel)
		{
            // The empty value is always replaced by one of the two branches below.
            var paymentMethodSystemName = string.Empty;

            // A lowercased substring test, so "AUS" or any country code containing "aus" selects
            // Latitudepay. A market listing both "NZL" and "AUS" also gets Latitudepay. An empty
            // country list falls through to Genoapay.
            if (market.Countries.Any(x => x.ToLower().Contains("aus")))
            {
                // The same constants are the SystemKeyword values registered by the initialization
                // module.
                paymentMethodSystemName = GenopayConstants.LatitudepaySystemName;
            }
            else
            {
                paymentMethodSystemName = GenopayConstants.GenoapaySystemName;
            }

            Result<PaymentConfiguration> paymentConfiguration;
            GenoapayPaymentService service = GenoapayPaymentService.Create(paymentMethodSystemName);
            // The total argument is only used on this branch; it is ignored when displayInModel is
            // false.
            if (displayInModel)
            {
                paymentConfiguration = service.GetPaymentConfiguration(new PaymentConfigurationOption() { DisplayInModal = true, TotalAmount = total });
            }
            else
            {
                paymentConfiguration = service.GetPaymentConfiguration();
            }

            return paymentConfiguration;
        }

        /// <summary>
        /// Method retrieves an instance of BasePaymentMethod, creates the payment service for it and returns payment config using the current cart total
        /// </summary>
        public static Result<PaymentConfiguration> GetPaymentConfiguration(this BasePaymentMethod basePaymentMethod, bool displayInModel)
        {
            // The service comes from the method itself, so no country check is made here.
            GenoapayPaymentService genoapayService = GenoapayPaymentService.Create(basePaymentMethod);
            Result<PaymentConfiguration> paymentConfiguration;
            if (displayInModel)
            {
                // The total comes from the current contact's cart saved under the default cart
                // name.
                var contactId = CustomerContext.Current.CurrentContactId;
                var orderRepository = ServiceLocator.Current.GetInstance<IOrderRepository>();
                var cart = orderRepository.LoadCart<ICart>(contactId, Cart.DefaultName);
                IOrderGroupCalculator calculator = ServiceLocator.Current.GetInstance<EPiServer.Commerce.Order.IOrderGroupCalculator>();
                // GetTotal returns Money; the decimal cast below keeps only the amount and drops
                // the currency. A contact with no saved cart has a total of zero.
                var total = cart == null ? 0m : (decimal)cart.GetTotal(calculator);

                paymentConfiguration = genoapayService.GetPaymentConfiguration(new PaymentConfigurationOption() { DisplayInModal = true, TotalAmount = total });
            }
            else
            {
                paymentConfiguration = genoapayService.GetPaymentConfiguration();
            }

            return paymentConfiguration;
        }

        /// <summary>
        /// Method retrieves an instance of BasePaymentMethod, creates the payment service for it and returns payment config
        /// </summary>
        public static Result<PaymentConfiguration> GetPaymentConfiguration(this BasePaymentMethod basePaymentMethod, decimal total, bool displayInModel)
        {
            // Same as the overload above, but the caller supplies the total, so no cart is loaded.
            GenoapayPaymentService genoapayService = GenoapayPaymentService.Create(basePaymentMethod);
            Result<PaymentConfiguration> paymentConfiguration;
            if (displayInModel)
            {
                paymentConfiguration = genoapayService.GetPaymentConfiguration(new PaymentConfigurationOption() { DisplayInModal = true, TotalAmount = total });
                return paymentConfiguration;
            }

            // Reached only when displayInModel is false, so total goes unused.
            paymentConfiguration = genoapayService.GetPaymentConfiguration();
            return paymentConfiguration;
        }
    }
}
