/*
 * Exposes the payment method stored under the Latitudepay system name as a Commerce payment
 * method. It returns that method's first row in the current site language, or null when there is
 * none.
 */
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Orders.Dto;
using System.Linq;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    /// <summary>
    /// Latitudepay payment method
    /// </summary>
    [ServiceConfiguration(typeof(EPiServer.Commerce.Order.IPaymentMethod))]
    public class LatitudepayPaymentMethod : BasePaymentMethod
    {
        /// <summary>
        /// Get payment method
        /// </summary>
        /// <returns></returns>
        public override PaymentMethodDto.PaymentMethodRow GetPaymentMethod()
        {
            var latitudepayPaymentMethod = Utils.GetLatitudepayPaymentMethod();

            // Null when the lookup finds nothing or the result has no rows.
            return latitudepayPaymentMethod?.PaymentMethod?.FirstOrDefault();
        }
    }
}
