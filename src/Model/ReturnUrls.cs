using Newtonsoft.Json;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// ReturnUrls
    /// </summary>
    public class ReturnUrls
    {
        /// <summary>
        ///     Specify an URI where the payment was successful, ex: https://merchant.com/orders/ 174230745749/success?state=DONE
        /// </summary>
        [JsonProperty("successUrl")]
        public System.Uri SuccessUrl { get; set; }
        
        /// <summary>
        ///     Specify an URI where the payment was
        /// </summary>
        [JsonProperty("failUrl")]
        public System.Uri FailUrl { get; set; }
        
        /// <summary>
        ///     Specify the callback URI where Genoapay's server can communicate/send payment result details.
        ///     ex: https://merchant.com/paymentResult
        /// </summary>
        [JsonProperty("callbackUrl")]
        public System.Uri CallbackUrl { get; set; }
    }
}
