using Newtonsoft.Json;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// Address
    /// </summary>
    public class Address
    {
        /// <summary>
        ///     Address line 1
        /// </summary>
        [JsonProperty("addressLine1")]
        public string AddressLine1 { get; set; }
        
        /// <summary>
        ///     Address line 2
        /// </summary>
        [JsonProperty("addressLine2")]
        public string AddressLine2 { get; set; }

        /// <summary>
        ///     Suburb
        /// </summary>
        [JsonProperty("suburb")]
        public string Suburb { get; set; }
        
        /// <summary>
        ///     City/town
        /// </summary>
        [JsonProperty("cityTown")]
        public string CityTown { get; set; }

        /// <summary>
        ///     State
        /// </summary>
        [JsonProperty("state")]
        public string State { get; set; }
        
        /// <summary>
        ///     Post code
        /// </summary>
        [JsonProperty("postcode")]
        public string Postcode { get; set; }
        
        /// <summary>
        ///     Country code
        /// </summary>
        [JsonProperty("countryCode")]
        public string CountryCode { get; set; }
    }
}
