/*
 * Wraps the provider's payment API for checkout. Each instance holds one API client, built from a
 * base URL, client credentials and a payment type, plus a cached sign-in token. The static Create
 * overloads get those three values from the registered configuration provider, using its default
 * settings, a given payment method, or the parameter rows of a payment method looked up by system
 * name. Every operation, whether reading payment limits or creating a purchase, first calls Login.
 * Login reuses the cached token until it is within five minutes of expiry and otherwise fetches a
 * new one. A failed sign-in turns the operation into a failure result carrying the sign-in error,
 * and otherwise the API's own result is returned unchanged.
 */
using CSharpFunctionalExtensions;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Configuration;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Contracts;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model;
using EPiServer.Logging;
using EPiServer.ServiceLocation;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Mediachase.Commerce;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    /// <summary>
    /// Genoapay checkout processor
    /// </summary>
    public class GenoapayPaymentService
    {
        #region Fileds
        /// <summary>
        /// Request bodies are serialized into this log only when information logging is enabled, so
        /// the JSON work is skipped otherwise.
        /// </summary>
        private readonly ILogger _logger = EPiServer.Logging.LogManager.GetLogger(typeof(GenoapayPaymentService));

        /// <summary>
        /// Performs the HTTP calls; set once by a constructor and then used by Login and by both
        /// operations.
        /// </summary>
        private GenoapayPaymentAPI _genoapayPaymentAPI;
        /// <summary>
        /// Last sign-in result, success or failure, kept across calls on this instance; Login reads
        /// it to decide whether a new token is needed and overwrites it on each fetch.
        /// </summary>
        internal Result<Token> _tokenResult;
        #endregion

        #region Constructors
        /// <summary>
        /// Private so no instance can exist without an API client.
        /// </summary>
        private GenoapayPaymentService()
        {
        }

        internal GenoapayPaymentService(string baseUrl, Creds creds, string paymentType)
        {
            // Lets the API helper build its own HTTP client for the given base URL.
            this._genoapayPaymentAPI = GenoapayPaymentAPI.Create(baseUrl, creds, paymentType);
        }

        internal GenoapayPaymentService(HttpClient httpClient, Creds creds, string paymentType)
        {
            // Uses the HttpClient the caller passes in, so code inside the assembly can supply the
            // transport.
            _genoapayPaymentAPI = new GenoapayPaymentAPI(httpClient, creds, paymentType);
        }
        #endregion

        #region Create methods
        /// <summary>
        /// Create new instance of Genoapay checkout processor
        /// </summary>
        /// <param name="baseUrl"></param>
        /// <param name="creds"></param>
        /// <param name="paymentType"></param>
        /// <returns></returns>
        public static GenoapayPaymentService Create(string baseUrl, Creds creds, string paymentType)
        {
            return new GenoapayPaymentService(baseUrl, creds, paymentType);
        }

        /// <summary>
        /// Create new instance of Genoapay checkout processor using Genoapay's configuration specified in episerver's web.config.
        /// </summary>
        /// <returns></returns>
        public static GenoapayPaymentService Create()
        {
            // Takes the provider's default settings; the credentials object is built from their
            // client id and secret.
            var genoapayConfigs = ServiceLocator.Current.GetInstance<IGenoapayConfigurationProvider>()
                .Create();
            return new GenoapayPaymentService(genoapayConfigs.APIBaseUrl,
                                new Creds
                                {
                                    ClientId = genoapayConfigs.ClientId,
                                    ClientSecret = genoapayConfigs.ClientSecret
                                },
                                genoapayConfigs.PaymentType);
        }

        /// <summary>
        /// Create new instance of Genoapay checkout processor using Genoapay's configuration specified in a specific payment method of episerver.
        /// </summary>
        /// <param name="paymentMethod"></param>
        /// <returns></returns>
        public static GenoapayPaymentService Create(BasePaymentMethod paymentMethod)
        {
            // Settings come from the given payment method instead of the defaults.
            var genoapayConfigs = ServiceLocator.Current.GetInstance<IGenoapayConfigurationProvider>()
                .Create(paymentMethod);
            return new GenoapayPaymentService(genoapayConfigs.APIBaseUrl,
                                new Creds
                                {
                                    ClientId = genoapayConfigs.ClientId,
                                    ClientSecret = genoapayConfigs.ClientSecret
                                },
                                genoapayConfigs.PaymentType);
        }

        /// <summary>
        /// Create new instance of Genoapay checkout processor using Genoapay's configuration specified in a specific payment method of episerver.
        /// </summary>
        /// <param name="paymentSystemName"></param>
        /// <returns></returns>
        public static GenoapayPaymentService Create(string paymentSystemName)
        {
            var genoapayConfigProvider = ServiceLocator.Current.GetInstance<IGenoapayConfigurationProvider>();
            // Throws ArgumentNullException for a blank name; returns null when the method, its
            // first row or its parameter rows are missing, and otherwise a map of parameter name
            // to value.
            var paymentMethodSettings = Utils.GetSettings(paymentSystemName);
            var genoapayConfigs = genoapayConfigProvider.Create(paymentMethodSettings);
            return new GenoapayPaymentService(genoapayConfigs.APIBaseUrl,
                                new Creds
                                {
                                    ClientId = genoapayConfigs.ClientId,
                                    ClientSecret = genoapayConfigs.ClientSecret
                                },
                                genoapayConfigs.PaymentType);
        }
        #endregion

        #region Payment Configuration methods
        /// <summary>
        /// Get your payment configuration for your regions as a merchant
        /// </summary>
        /// <returns></returns>
        public virtual Result<PaymentConfiguration> GetPaymentConfiguration()
        {
            // Blocks the calling thread until the asynchronous version finishes.
            return AsyncHelper.RunSync(() => GetPaymentConfigurationAsync());
        }

        /// <summary>
        /// Get your payment configuration for your regions as a merchant
        /// </summary>
        /// <param name="paymentConfigurationOption"></param>
        /// <returns></returns>
        public virtual Result<PaymentConfiguration> GetPaymentConfiguration(PaymentConfigurationOption paymentConfigurationOption)
        {
            return AsyncHelper.RunSync(() => GetPaymentConfigurationAsync(paymentConfigurationOption));
        }

        /// <summary>
        /// Get your payment configuration for your regions as a merchant
        /// </summary>
        /// <returns></returns>
        public virtual async Task<Result<PaymentConfiguration>> GetPaymentConfigurationAsync()
        {
            // The null option is passed on to the API call and is not logged.
            return await GetPaymentConfigurationAsync(null);
        }

        /// <summary>
        /// Get your payment configuration for your regions as a merchant
        /// </summary>
        /// <param name="paymentConfigurationOption"></param>
        /// <returns></returns>
        public virtual async Task<Result<PaymentConfiguration>> GetPaymentConfigurationAsync(PaymentConfigurationOption paymentConfigurationOption)
        {
            // Sign-in runs before each request; while the cached token is still valid this makes
            // no network call.
            var authenticated = Login();
            if (authenticated.IsSuccess)
            {
                _logger.Information("Retrive Genoapay payment configuration");

                // The option is logged only when it is given and information logging is on.
                if (_logger.IsInformationEnabled() &&
                    paymentConfigurationOption != null)
                {
                    var info = JsonConvert.SerializeObject(paymentConfigurationOption);
                    _logger.Information($"PaymentConfiguration Info: {info}");
                }

                return await _genoapayPaymentAPI.GetPaymentConfigurationAsync(paymentConfigurationOption);
            }

            // The configuration request is never sent when sign-in fails; the caller gets the
            // sign-in error message.
            return Result.Failure<PaymentConfiguration>(authenticated.Error);
        }
        #endregion

        #region Purchase methods
        /// <summary>
        /// Create a purchase for the payment request from an ecommerce site.
        /// </summary>
        /// <param name="purchaseRequest"></param>
        /// <returns></returns>
        public virtual async Task<Result<PurchaseResponse>> CreatePurchaseAsync(PurchaseRequest purchaseRequest)
        {
            // Same sign-in step as the configuration call, so a purchase is only sent with a valid
            // token.
            var authenticated = Login();
            if (authenticated.IsSuccess)
            {
                _logger.Information("Create Genoapay purchase");

                // The whole request, customer and addresses included, is serialized only when
                // information logging is enabled.
                if (_logger.IsInformationEnabled())
                {
                    var info = JsonConvert.SerializeObject(purchaseRequest);
                    _logger.Information($"PurchaseRequest Info: {info}");
                }

                // The API's result, success or failure, is returned as is.
                return await _genoapayPaymentAPI.CreatePurchaseAsync(purchaseRequest);

            }

            // No purchase is sent when sign-in fails.
            return Result.Failure<PurchaseResponse>(authenticated.Error);
        }
        #endregion

        #region Login
        /// <summary>
        /// Perform login to Genoapay server and store auth token
        /// </summary>
        /// <returns></returns>
        protected virtual Result<Token> Login()
        {
            // Reuse needs a successful result, a token object and more than five minutes left.
            // With expiry at 12:10 and now 12:04 UTC, 6 minutes remain and the token is reused; at
            // 12:06 only 4 remain and a new one is fetched. The subtraction treats ExpiryDate as a
            // UTC time.
            if (_tokenResult.IsSuccess && _tokenResult.Value != null
                && _tokenResult.Value.ExpiryDate.Subtract(DateTime.UtcNow).TotalMinutes > 5)
            {
                _logger.Information("Current Genoapay token");
                if (_logger.IsInformationEnabled())
                {
                    _logger.Information($"Genoapay token expiry date: {_tokenResult.Value.ExpiryDate}");
                }

                return _tokenResult;
            }

            _logger.Information("Retrieve Genoapay token");

            // Blocks on the token request. A failed result is stored too, so the next call tries
            // again because IsSuccess is false.
            _tokenResult = AsyncHelper.RunSync(() => _genoapayPaymentAPI.GetTokenAsync());
            // Value is read only after a success.
            if (_tokenResult.IsSuccess && _logger.IsInformationEnabled())
            {
                _logger.Information($"Genoapay token expiry date: {_tokenResult.Value.ExpiryDate}");
            }

            return _tokenResult;
        }
        #endregion
    }
}
