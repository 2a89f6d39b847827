namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Contracts
{
    /// <summary>
    /// Holds configuration for Genoapay API
    /// </summary>
    public interface IGenoapayConfiguration
    {
        /// <summary>
        /// The merchant's Genoapay API base url
        /// </summary>
        string APIBaseUrl { get; }
        /// <summary>
        /// The relative or absolute url to listen to Genoapay server calls on the merchant's end
        /// </summary>
        string CallbackUrl { get; }
        /// <summary>
        /// The client identifier assigned to the merchant
        /// </summary>
        string ClientId { get; }
        /// <summary>
        /// The client secret, which will be provided to the merchant at the time of 
        ///             integration
        /// </summary>
        string ClientSecret { get; }
        /// <summary>
        /// The relative or absolute url to handle the cancelled payment on the merchant's end
        /// </summary>
        string FailUrl { get; }
        /// <summary>
        /// Indicates whether the provided Genoapay configuration is valid or not
        /// </summary>
        bool IsValid { get; }
        /// <summary>
        /// The relative or absolute url to handle the successful payment on the merchant's end
        /// </summary>
        string SuccessUrl { get; }
        /// <summary>
        /// Payment type either Genoapay or LatitudePay
        /// </summary>
        string PaymentType { get; }
    }
}
