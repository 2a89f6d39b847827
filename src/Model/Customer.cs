using Newtonsoft.Json;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// Customer
    /// </summary>
    public class Customer
    {
        /// <summary>
        ///     Customer's mobile number
        /// </summary>
        [JsonProperty("mobileNumber")]
        public string MobileNumber { get; set; }

        /// <summary>
        ///     Customer's first name
        /// </summary>
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        /// <summary>
        ///     Customer's last name
        /// </summary>
        [JsonProperty("surname")]
        public string Surname { get; set; }

        /// <summary>
        ///     Customer's email address
        /// </summary>
        [JsonProperty("email")]
        public string Email { get; set; }

        /// <summary>
        ///     Customer's address
        /// </summary>
        [JsonProperty("address")]
        public Address Address { get; set; }
        
        /// <summary>
        ///     Customer's Date of Birth
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public string DateOfBirth { get; set; }
    }
}
