/*
 * Holds the seven settings a payment method needs, set once through the constructor. The setters
 * are protected, so only subclasses can change the values after construction. IsValid checks only
 * that every value is present, not that URLs are well formed. GenoapayConfigurationProvider passes
 * empty strings for missing parameters, so a missing setting shows up as IsValid being false
 * rather than as a null.
 */
namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Configuration
{
    using Contracts;

    /// <seealso cref="IGenoapayConfiguration" />
    public class GenoapayConfiguration : IGenoapayConfiguration
    {
        /// <summary>
        /// Gets the client identifier.
        /// </summary>
        /// <value>
        /// The client identifier.
        /// </value>
        public string ClientId { get; protected set; }
        /// <summary>
        /// Gets the client secret.
        /// </summary>
        /// <value>
        /// The client secret.
        /// </value>
        public string ClientSecret { get; protected set; }
        /// <summary>
        /// Gets the success URL.
        /// </summary>
        /// <value>
        /// The success URL.
        /// </value>
        public string SuccessUrl { get; protected set; }
        /// <summary>
        /// Gets the fail URL.
        /// </summary>
        /// <value>
        /// The fail URL.
        /// </value>
        public string FailUrl { get; protected set; }
        /// <summary>
        /// Gets the callback URL.
        /// </summary>
        /// <value>
        /// The callback URL.
        /// </value>
        public string CallbackUrl { get; protected set; }
        /// <summary>
        /// Gets the API base URL.
        /// </summary>
        /// <value>
        /// The API base URL.
        /// </value>
        public string APIBaseUrl { get; protected set; }
        /// <summary>
        /// Gets the payment type.
        /// </summary>
        /// <value>
        /// The payment type.
        /// </value>
        public string PaymentType { get; protected set; }

        /// <summary>
        /// Computed on every read from the current property values, so a subclass that changes a
        /// setting changes the result.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Any null, empty or whitespace-only value fails the check. For example, a
                // ClientSecret of " " with all else filled returns false. PaymentType counts as
                // well, so a configuration missing only its payment type is invalid.
                if (string.IsNullOrWhiteSpace(APIBaseUrl) ||
                    string.IsNullOrWhiteSpace(ClientId) ||
                    string.IsNullOrWhiteSpace(ClientSecret) ||
                    string.IsNullOrWhiteSpace(SuccessUrl) ||
                    string.IsNullOrWhiteSpace(FailUrl) ||
                    string.IsNullOrWhiteSpace(CallbackUrl) ||
                    string.IsNullOrWhiteSpace(PaymentType))
                {
                    return false;
                }

                // Reached only when all seven values contain some non-whitespace text.
                return true;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GenoapayConfiguration"/> class.
        /// </summary>
        /// <param name="clientId">The client identifier.</param>
        /// <param name="clientSecret">The client secret.</param>
        /// <param name="successUrl">The success relative URL.</param>
        /// <param name="failUrl">The fail relative URL.</param>
        /// <param name="callbackUrl">The callback URL.</param>
        /// <param name="apiBaseUrl">The API base URL.</param>
        /// <param name="paymentType">The payment type.</param>
        public GenoapayConfiguration(string clientId, string clientSecret, string successUrl, string failUrl, string callbackUrl, string apiBaseUrl, string paymentType)
        {
            // Values are stored as given, with no trimming, null check or URL parsing; checking is
            // left to IsValid.
            ClientId = clientId;
            ClientSecret = clientSecret;
            SuccessUrl = successUrl;
            FailUrl = failUrl;
            CallbackUrl = callbackUrl;
            APIBaseUrl = apiBaseUrl;
            PaymentType = paymentType;
        }
    }
}
