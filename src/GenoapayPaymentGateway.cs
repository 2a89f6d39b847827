/*
 * Acts as the commerce payment gateway that hands a cart's payment to the checkout processor, with
 * settings built from the gateway's configured Settings. The IOrderGroup overload checks that the
 * payment belongs to one of the order's forms, saves the cart, and returns the processor's result.
 * The older Payment overload walks up from the payment to its order group and calls that overload.
 * When a redirect URL comes back, it redirects the current HTTP response.
 */
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Contracts;
using EPiServer.Commerce.Order;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Plugins.Payment;
using System.Linq;
using System.Web;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    public class GenoapayPaymentGateway : AbstractPaymentGateway, IPaymentPlugin
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(GenoapayPaymentGateway));
        private readonly IOrderRepository _orderRepository;
        private readonly IGenoapayConfigurationProvider _genoapayConfigurationProvider;
        private readonly IGenoapayCheckoutProcessor _genoapayCheckoutProcessor;

        /// <summary>
        /// Without arguments, the dependencies are resolved from the service locator.
        /// </summary>
        public GenoapayPaymentGateway() :
            this(
                ServiceLocator.Current.GetInstance<IOrderRepository>(),
                ServiceLocator.Current.GetInstance<IGenoapayConfigurationProvider>(),
                ServiceLocator.Current.GetInstance<IGenoapayCheckoutProcessor>()
            )
        {
        }

        public GenoapayPaymentGateway(
            IOrderRepository orderRepository,
            IGenoapayConfigurationProvider genoapayConfigurationProvider,
            IGenoapayCheckoutProcessor genoapayCheckoutProcessor)
        {
            _orderRepository = orderRepository;
            _genoapayConfigurationProvider = genoapayConfigurationProvider;
            _genoapayCheckoutProcessor = genoapayCheckoutProcessor;
        }

        public PaymentProcessingResult ProcessPayment(IOrderGroup orderGroup, IPayment payment)
        {
            if (payment == null)
            {
                return PaymentProcessingResult.CreateUnsuccessfulResult(Utils.Translate("PaymentNotSpecified"));
            }

            // The payment must appear in one of the order group's forms, or processing stops with
            // a translated error.
            var orderForm = orderGroup.Forms.FirstOrDefault(f => f.Payments.Contains(payment));
            if (orderForm == null)
            {
                return PaymentProcessingResult.CreateUnsuccessfulResult(Utils.Translate("PaymentNotAssociatedOrderForm"));
            }

            var cart = orderGroup as ICart;

            // The cart is saved before the provider is called, so it is stored even when checkout
            // later fails.
            _orderRepository.Save(cart);

            return _genoapayCheckoutProcessor.ProcessPaymentCheckout(cart, payment, _genoapayConfigurationProvider.Create(this.Settings));
        }

        public override bool ProcessPayment(Mediachase.Commerce.Orders.Payment payment, ref string message)
        {
            // The payment's parent is its order form, and the form's parent is the order group.
            var orderGroup = payment.Parent.Parent;

            var result = ProcessPayment(orderGroup, payment);

            if (!string.IsNullOrEmpty(result.RedirectUrl))
            {
                // Response.Redirect with one argument also ends the response. In a normal request,
                // the message and return below are then not reached.
                HttpContext.Current.Response.Redirect(result.RedirectUrl);
            }

            message = result.Message;

            return result.IsSuccessful;
        }
    }
}
