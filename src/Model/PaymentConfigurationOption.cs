namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model
{
    /// <summary>
    /// PaymentConfigurationOption
    /// </summary>
    public class PaymentConfigurationOption
    {
        /// <summary>
        ///     Total amount
        /// </summary>
        public decimal TotalAmount { get; set; }

        /// <summary>
        /// DisplayInModal
        /// </summary>
        public bool DisplayInModal { get; set; }
    }
}
