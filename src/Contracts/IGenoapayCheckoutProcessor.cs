using EPiServer.Commerce.Order;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Contracts
{
    /// <summary>
    /// Contract for all payment checkout processor classes using Genoapay payment service
    /// </summary>
    public interface IGenoapayCheckoutProcessor
    {
        /// <summary>
        /// Checkouts using genoapay LatitudePay service
        /// </summary>
        PaymentProcessingResult ProcessPaymentCheckout(ICart cart, IPayment payment, IGenoapayConfiguration genoapayConfiguration);
    }
}
