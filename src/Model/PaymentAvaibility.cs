using Newtonsoft.Json;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// PaymentAvaibility
    /// </summary>
    public class PaymentAvaibility
    {
        /// <summary>
        ///     Country
        /// </summary>
        [JsonProperty("country")]
        public string Country { get; set; }

        /// <summary>
        ///     Country code
        /// </summary>
        [JsonProperty("countryCode")]
        public string CountryCode { get; set; }

        /// <summary>
        ///     Currency
        /// </summary>
        [JsonProperty("currency")]
        public string Currency { get; set; }
        
        /// <summary>
        ///     Currency symbol
        /// </summary>
        [JsonProperty("currencySymbol")]
        public string CurrencySymbol { get; set; }
    }
}
