using Newtonsoft.Json;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// PurchaseRequest
    /// </summary>
    public class PurchaseRequest
    {
        /// <summary>
        ///     Customer's detail
        /// </summary>
        [JsonProperty("customer")]
        public Customer Customer { get; set; }
        
        /// <summary>
        ///     Shipping address.
        ///     If <see cref="Customer"/> <see cref="Customer.Address"/> is not supplied then this shipping address is required.
        /// </summary>
        [JsonProperty("shippingAddress")]
        public Address ShippingAddress { get; set; }
        
        /// <summary>
        ///     Billing address.
        ///     If <see cref="Customer"/> <see cref="Customer.Address"/> is not supplied then this shipping address is required.
        /// </summary>
        [JsonProperty("billingAddress")]
        public Address BillingAddress { get; set; }
        
        /// <summary>
        ///     Total tax amount
        /// </summary>
        [JsonProperty("taxAmount")]
        public Money TaxAmount { get; set; }
        
        /// <summary>
        ///     Order reference
        /// </summary>
        [JsonProperty("reference")]
        public string Reference { get; set; }
        
        /// <summary>
        ///     Total amount for this order
        /// </summary>
        [JsonProperty("totalAmount")]
        public Money TotalAmount { get; set; }
        
        /// <summary>
        ///     Return URL
        /// </summary>
        [JsonProperty("returnUrls")]
        public ReturnUrls ReturnUrls { get; set; }
        
        /// <summary>
        ///     List of products
        /// </summary>
        [JsonProperty("products", NullValueHandling = NullValueHandling.Ignore)]
        public Product[] Products { get; set; } = { };

        /// <summary>
        ///     List of shipping lines
        /// </summary>
        [JsonProperty("shippingLines", NullValueHandling = NullValueHandling.Ignore)]
        public ShippingLine[] ShippingLines { get; set; } = { };
    }
}
