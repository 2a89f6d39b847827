/*
 * Registers the provider's payment method as an IPaymentMethod service and supplies its settings
 * row to the base class.
 */
using EPiServer.Commerce.Order;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Orders;
using System.Linq;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{ 
    [ServiceConfiguration(typeof(IPaymentMethod))]
    public class GenoapayPaymentMethod : BasePaymentMethod
    {
        public override Mediachase.Commerce.Orders.Dto.PaymentMethodDto.PaymentMethodRow GetPaymentMethod()
        {
            var paymentMethodDto = Utils.GetGenoapayPaymentMethod();
            // Returns null when the DTO or its table is missing, and the first row otherwise. An
            // empty table also gives null through FirstOrDefault.
            if (paymentMethodDto == null)
            {
                return null;
            }
            var paymentMethodDataTable = paymentMethodDto.PaymentMethod;
            if (paymentMethodDataTable == null)
            {
                return null;
            }

            return paymentMethodDataTable.FirstOrDefault();
        }
    }
}
