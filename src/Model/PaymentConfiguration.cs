using Newtonsoft.Json;
using System.Collections.Generic;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// PaymentConfiguration
    /// </summary>
    public class PaymentConfiguration
    {
        /// <summary>
        ///     Payment scheme name
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        
        /// <summary>
        ///     Description
        /// </summary>
        [JsonProperty("description")]
        public string Description { get; set; }
        
        /// <summary>
        ///     Minimum amount for the payment scheme
        /// </summary>
        [JsonProperty("minimumAmount")]
        public decimal MinimumAmount { get; set; }
        
        /// <summary>
        ///     Maximum amount for the payment scheme
        /// </summary>
        [JsonProperty("maximumAmount")]
        public decimal MaximumAmount { get; set; }
        
        /// <summary>
        ///     Payment configuration availability
        /// </summary>
        [JsonProperty("availability")]
        public IEnumerable<PaymentAvaibility> Availability { get; set; }
    }
}
