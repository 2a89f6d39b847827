using Newtonsoft.Json;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// ShippingLine
    /// </summary>
    public class ShippingLine
    {
        /// <summary>
        ///     Shipping carrier
        /// </summary>
        [JsonProperty("carrier")]
        public string Carrier { get; set; }

        /// <summary>
        ///     Shipping price
        /// </summary>
        [JsonProperty("price")]
        public Money Price { get; set; }
    }
}
