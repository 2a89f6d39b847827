using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Dto;
using System.Collections.Generic;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Contracts
{
    /// <summary>
    /// Contract for configuration provider implementations
    /// </summary>
    public interface IGenoapayConfigurationProvider
    {
        /// <summary>
        /// Creates the specified settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        IGenoapayConfiguration Create(IDictionary<string, string> settings = null);

        /// <summary>
        /// Creates IGenoapayConfiguration instance by using system keyword.
        /// </summary>
        /// <param name="paymentMethod">The payment method.</param>
        IGenoapayConfiguration Create(BasePaymentMethod paymentMethod);
    }
}
