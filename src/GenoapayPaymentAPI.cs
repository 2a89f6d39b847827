/*
 * Wraps the provider's v3 REST endpoints behind one HttpClient: a token call with Basic
 * credentials, a configuration query, and a signed purchase call. HTTP errors come back as failed
 * Results carrying a message rather than as exceptions. The client's default headers are shared
 * state. The constructors add a versioned Accept header built from the payment type. GetTokenAsync
 * switches Authorization from Basic to Bearer, so later calls on the same instance carry the
 * token.
 */
using CSharpFunctionalExtensions;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    // Base class for sending requests to the Genoapay Payment API
    public class GenoapayPaymentAPI
    {
        /// <summary>
        /// These paths are relative and are resolved against the client's BaseAddress. In the
        /// purchase path, {0} receives the request signature as a query value.
        /// </summary>
        private const string TOKEN_ENDPOINT = "/v3/token";
        private const string CONFIGURATION_ENDPOINT = "/v3/configuration";
        private const string PURCHASE_ENDPOINT = "/v3/sale/online?Signature={0}";
        /// <summary>
        /// This is used only as the purchase body's content type. Unlike the Accept header it is
        /// fixed and does not follow paymentType.
        /// </summary>
        private const string VERSION_HEADER = "application/com.latitudepay.ecom-v3.0+json";

        private HttpClient _httpClient;

        private readonly Creds _creds;

        private string _versionHeader;

        private HttpClient Client
        {
            get { return _httpClient ?? (_httpClient = new HttpClient()); }
        }

        private GenoapayPaymentAPI() { }

        internal GenoapayPaymentAPI(HttpClient httpClient, Creds creds, string paymentType = "Genoapay")
        {
            _httpClient = httpClient;
            // Example: paymentType "Genoapay" becomes "application/com.genoapay.ecom-v3.0+json".
            _versionHeader = "application/com." + paymentType.ToLower() + ".ecom-v3.0+json";
            // The header is added to the injected client's own defaults, so every later request on
            // that client sends it.
            _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(_versionHeader));
            _creds = creds;
        }

        // S2S constructor
        internal GenoapayPaymentAPI(string baseUrl, Creds creds, string paymentType)
        {
            // This uses the lazily created client, so the instance gets a new HttpClient with this
            // base address.
            Client.BaseAddress = new Uri(baseUrl); 
            _versionHeader = "application/com." + paymentType.ToLower() + ".ecom-v3.0+json";
            Client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(_versionHeader));
            _creds = creds;
        }

        /// <summary>
        /// Create instance of base API class.
        /// </summary>
        /// <param name="baseUrl">Base URL of API (e.g https://api.genoapay.co)</param>
        /// <param name="creds">API credentials retrieved from merchant portal</param>
        public static GenoapayPaymentAPI Create(string baseUrl, Creds creds, string paymentType)
        {
            return new GenoapayPaymentAPI(baseUrl, creds, paymentType);
        }

        /// <summary>
        /// Call the Token endpoint to retrieve authentication token.
        /// <para><see cref="https://developers.latitudepay.com/v3.0/reference#get-authentication-token"/></para>
        /// </summary>
        public virtual async Task<Result<Token>> GetTokenAsync()
        {
            // The Basic value is the base64 form of ClientId:ClientSecret, produced by
            // GenerateAuthorization.
            var basicToken = GenerateAuthorization();

            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", basicToken);

            // The token request is a POST with no body. ConfigureAwait(false) lets the rest of the
            // method continue on a pool thread rather than the caller's context.
            var response = await Client.PostAsync(TOKEN_ENDPOINT, null).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return CreateFailureResult<Token>(response.StatusCode);
            }

            var contents = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            var token = JsonConvert.DeserializeObject<Token>(contents);

            // This replaces the Basic header, so configuration and purchase calls on this client
            // are sent with the bearer token.
            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.AuthToken);

            return Result.Success(token);
        }

        /// <summary>
        /// Call the Configuration endpoint to retrieve lists of currently available products and payment limits.
        /// <para><see cref="https://developers.latitudepay.com/v3.0/reference#retrieve-payment-configuration"/></para>
        /// </summary>
        public virtual async Task<Result<PaymentConfiguration>> GetPaymentConfigurationAsync()
        {
            return await GetPaymentConfigurationAsync(null);
        }

        /// <summary>
        /// Call the Configuration endpoint to retrieve lists of currently available products and payment limits.
        /// <para><see cref="https://developers.latitudepay.com/v3.0/reference#retrieve-payment-configuration"/></para>
        /// </summary>
        /// <param name="paymentConfigurationOption">Parameter object to retrieve payment configurations for mini cart (Pop up upon selecting a payment option) </param>
        public virtual async Task<Result<PaymentConfiguration>> GetPaymentConfigurationAsync(PaymentConfigurationOption paymentConfigurationOption)
        {
            var endpointWithOption = CONFIGURATION_ENDPOINT;
            if (paymentConfigurationOption != null)
            {
                // The query key sent is displayModel, and its value is the bool's text. Example:
                // DisplayInModal true with TotalAmount 150 gives
                // /v3/configuration?displayModel=True&totalAmount=150.
                endpointWithOption = $"{CONFIGURATION_ENDPOINT}?displayModel={paymentConfigurationOption.DisplayInModal}";
                // totalAmount is added only for positive amounts. Zero or negative amounts leave
                // just the displayModel query.
                if (paymentConfigurationOption.TotalAmount > 0)
                {
                    endpointWithOption += $"&totalAmount={paymentConfigurationOption.TotalAmount}";
                }
            }

            var response = await Client.GetAsync(endpointWithOption);
            if (!response.IsSuccessStatusCode)
            {
                return CreateFailureResult<PaymentConfiguration>(response.StatusCode);
            }

            var contents = await response.Content.ReadAsStringAsync();

            return Result.Success(JsonConvert.DeserializeObject<PaymentConfiguration>(contents));
        }

        /// <summary>
        /// Call the Purchase Endpoint to create a purchase request.
        /// <para><see cref="https://developers.latitudepay.com/v3.0/reference#create-purchase-api"/></para>
        /// </summary>
        /// <param name="purchaseRequest">Parameter object with purchase and customer details</param>
        public virtual async Task<Result<PurchaseResponse>> CreatePurchaseAsync(PurchaseRequest purchaseRequest)
        {
            // The exact serialized string is both signed and sent as the body. The signature
            // therefore has to be computed from this same text.
            var requestBody = JsonConvert.SerializeObject(purchaseRequest);

            var signature = CreateSignature(requestBody);

            var endpointWithSignature = String.Format(PURCHASE_ENDPOINT, signature);

            // Authentication comes from the client's default Authorization header, so a bearer
            // token must be in place before this call.
            HttpResponseMessage response = await Client.PostAsync(endpointWithSignature, new StringContent(requestBody, Encoding.UTF8, VERSION_HEADER));

            var resultBody = await response.Content.ReadAsStringAsync().ConfigureAwait(false);

            // Here the failure message is the raw response body, not one of CreateFailureResult's
            // fixed messages.
            if (!response.IsSuccessStatusCode)
            {
                return Result.Failure<PurchaseResponse>(resultBody);
            }

            return Result.Success(JsonConvert.DeserializeObject<PurchaseResponse>(resultBody));
        }

        /// <summary>
        /// Builds the signature in four steps: strip the JSON with Utils.StripJson, base64-encode
        /// the UTF-8 bytes, HMAC-SHA256 the result keyed by the client secret, and return lowercase
        /// hex. BitConverter gives pairs like "AB-CD", which become "abcd", and the 32-byte hash
        /// yields 64 hex characters.
        /// </summary>
        protected string CreateSignature(string requestBody)
        {
            var stripped = Utils.StripJson(requestBody);
            var stringToSign = Convert.ToBase64String(Encoding.UTF8.GetBytes(stripped));

            var key = this._creds.ClientSecret;
            var keyByteArray = new ASCIIEncoding().GetBytes(key);
            // Base64 text contains only ASCII characters, so ASCII encoding keeps it byte for
            // byte.
            var stringToSignByteArray = new ASCIIEncoding().GetBytes(stringToSign);
            using (var hmacsha256 = new HMACSHA256(keyByteArray))
            {
                byte[] hashValue = hmacsha256.ComputeHash(stringToSignByteArray);

                return BitConverter.ToString(hashValue).Replace("-", "").ToLower();
            }
        }

        protected virtual string GenerateAuthorization()
        {
            // Example: ClientId "id" with ClientSecret "s" gives the text "id:s", which is then
            // base64-encoded.
            var plainText = _creds.ClientId + ":" + _creds.ClientSecret;

            return Convert.ToBase64String(Encoding.ASCII.GetBytes(plainText));
        }

        /// <summary>
        /// Only 401, 400 and 403 get their own messages. Every other status, including 404, is
        /// reported as an internal server error.
        /// </summary>
        private Result<T> CreateFailureResult<T>(System.Net.HttpStatusCode httpStatusCode)
        {
            switch (httpStatusCode)
            {
                case HttpStatusCode.Unauthorized:
                    return Result.Failure<T>("Authorization token expired.");
                case HttpStatusCode.BadRequest:
                    return Result.Failure<T>("The request was invalid.");
                case HttpStatusCode.Forbidden:
                    return Result.Failure<T>("Access was denied to this resource.");
                default:
                    return Result.Failure<T>("An internal server error occurred.");
            }
        }
    }
}
