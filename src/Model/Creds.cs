namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// Creds
    /// </summary>
    public class Creds
    {
        /// <summary>
        /// ClientId
        /// </summary>
        public string ClientId { get; set; }
        
        /// <summary>
        /// ClientSecret
        /// </summary>
        public string ClientSecret { get; set; }
    }
}
