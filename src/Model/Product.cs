using Newtonsoft.Json;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// Product
    /// </summary>
    public class Product
    {
        /// <summary>
        ///     Product name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        ///     Actual price for this individual item
        /// </summary>
        [JsonProperty("price")]
        public Money Price { get; set; }
        
        /// <summary>
        ///     Product SKU
        /// </summary>
        [JsonProperty("sku")]
        public string Sku { get; set; }

        /// <summary>
        ///     Number of quantity
        /// </summary>
        [JsonProperty("quantity")]
        public decimal Quantity { get; set; }
        
        /// <summary>
        ///     true if tax is included for the product otherwise false
        /// </summary>
        [JsonProperty("taxIncluded")]
        public bool TaxIncluded { get; set; }
    }
}
