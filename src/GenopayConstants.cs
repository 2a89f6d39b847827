namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    /// <summary>
    /// GenopayConstants
    /// </summary>
    public class GenopayConstants
    {
        /// <summary>
        /// GenoapaySystemName
        /// </summary>
        public const string GenoapaySystemName = "Genoapay";

        /// <summary>
        /// LatitudepaySystemName
        /// </summary>
        public const string LatitudepaySystemName = "Latitudepay";

        /// <summary>
        /// GenoapayClientId
        /// </summary>
        public const string ClientIdParameter = "ClientId";

        /// <summary>
        /// GenoapayClientSecret
        /// </summary>
        public const string ClientSecretParameter = "ClientSecret";

        /// <summary>
        /// APIBaseUrlParameter
        /// </summary>
        public const string APIBaseUrlParameter = "APIBaseUrlParameter";

        /// <summary>
        /// SuccessUrlParameter
        /// </summary>
        public const string SuccessUrlParameter = "SuccessUrlParameter";

        /// <summary>
        /// FailUrlParameter
        /// </summary>
        public const string FailUrlParameter = "FailUrlParameter";

        /// <summary>
        /// CallbackUrlParameter
        /// </summary>
        public const string CallbackUrlParameter = "CallbackUrlParameter";

        /// <summary>
        /// PaymentTypeParameter
        /// </summary>
        public const string PaymentTypeParameter = "PaymentTypeParameter";

        /// <summary>
        /// CartOrderNumberTempField
        /// </summary>
        public const string CartOrderNumberTempField= "OrderNumberTemp";
    }
}
