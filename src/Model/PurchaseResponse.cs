using Newtonsoft.Json;
using System;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// PurchaseResponse
    /// </summary>
    public class PurchaseResponse
    {
        /// <summary>
        ///     Unique token identity for this transaction
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }

        /// <summary>
        ///     Payment URL to pay by User Agent
        /// </summary>
        [JsonProperty("paymentUrl")]
        public string PaymentUrl { get; set; }
        
        /// <summary>
        ///     Expiry date/time
        /// </summary>
        [JsonProperty("expiryDate")]
        public DateTime ExpiryDate { get; set; }
    }
}
