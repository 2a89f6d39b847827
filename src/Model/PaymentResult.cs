using Newtonsoft.Json;
using System;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// PaymentResult
    /// </summary>
    public class PaymentResult
    {
        /// <summary>
        ///     Token returned in the purchase request
        /// </summary>
        [JsonProperty("token")]
        public Guid Token { get; set; }
        
        /// <summary>
        ///     reference returned in the purchase request
        /// </summary>
        [JsonProperty("reference")]
        public string Reference { get; set; }
        
        /// <summary>
        ///     Optional message
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
        
        /// <summary>
        ///     Payment status.
        /// </summary>
        [JsonProperty("result")]
        public string Result { get; set; }
        
        /// <summary>
        ///     HMAC-SHA256 digital signature of the message using the password/secret key available in the confirmation email
        ///     received from Genoapay
        /// </summary>
        [JsonProperty("signature")]
        public string Signature { get; set; }
    }
}
