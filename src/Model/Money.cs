using Newtonsoft.Json;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// Money
    /// </summary>
    public class Money
    {
        /// <summary>
        ///     Amount with decimal point
        /// </summary>
        [JsonProperty("amount")]
        public decimal Amount { get; set; }
        
        /// <summary>
        ///     Currency code
        /// </summary>
        [JsonProperty("currency")]
        public string Currency { get; set; }
    }
}
