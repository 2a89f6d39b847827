// The rules, branches and error paths the jobs rest on.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using CSharpFunctionalExtensions;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Configuration;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Extensions;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model;
using EPiServer.Commerce.Order;
using EPiServer.ServiceLocation;
using Mediachase.Commerce;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Managers;
using Xunit;

namespace Genoapay.Tests
{
    /// <summary>
    /// The tests join the "Host" collection, so they share one HostFixture and its test server, and
    /// xUnit runs them one after another rather than in parallel.
    /// </summary>
    [Collection("Host")]
    public class RuleTests
    {
        /// <summary>
        /// xUnit injects the shared fixture. It builds carts and payment settings and exposes the
        /// test server's base address.
        /// </summary>
        private readonly HostFixture _host;

        public RuleTests(HostFixture host)
        {
            _host = host;
        }

        /// <summary>
        /// Fresh credentials from the fixture's client id and secret, for tests that wire their own
        /// HttpClient to the server.
        /// </summary>
        private Creds Creds => new Creds { ClientId = HostFixture.ClientId, ClientSecret = HostFixture.ClientSecret };

        [Fact]
        public void GatewayRefusesWithTranslatedTexts()
        {
            var cart = _host.NewCart("Genoapay", out var payment);
            var gateway = new GenoapayPaymentGateway { Settings = _host.Settings("Genoapay") };
            // A secret made only of whitespace counts as missing, which the configuration theory
            // below also shows.
            var incomplete = new GenoapayPaymentGateway { Settings = _host.Settings("Genoapay", clientSecret: " ") };
            // The factory creates this payment, but it is never added to an order form, so the
            // gateway's form lookup fails for it.
            var strayPayment = cart.CreatePayment(ServiceLocator.Current.GetInstance<IOrderGroupFactory>());

            // Each refusal comes back as a result carrying translated text rather than as an
            // exception. A null payment is checked before form membership, and both are checked
            // before the settings.
            Assert.Equal("No payment was specified.", gateway.ProcessPayment(cart, null).Message);
            Assert.Equal("The payment is not associated with an order form.", gateway.ProcessPayment(cart, strayPayment).Message);
            var refused = incomplete.ProcessPayment(cart, payment);
            Assert.False(refused.IsSuccessful);
            Assert.Equal("The Genoapay payment settings are incomplete.", refused.Message);
        }

        [Fact]
        public void WrongSecretIsAFailedResult()
        {
            var cart = _host.NewCart("Genoapay", out var payment);
            // The wrong secret makes sign-in fail with 401, and the gateway reports that as a
            // failed result with the Unauthorized text.
            var gateway = new GenoapayPaymentGateway { Settings = _host.Settings("Genoapay", clientSecret: "wrong") };

            var result = gateway.ProcessPayment(cart, payment);

            Assert.False(result.IsSuccessful);
            Assert.Equal("Authorization token expired.", result.Message);
        }

        [Fact]
        public async Task TamperedPurchaseIsRefusedWithTheProviderBody()
        {
            // The body is rewritten after the client has signed it, so 30.0 becomes 3.0 and the
            // server's signature check no longer matches. Returning null lets the request go on to
            // the server.
            var tamper = new Interceptor(request =>
            {
                if (request.Method == HttpMethod.Post && request.RequestUri.AbsolutePath == "/v3/sale/online")
                {
                    var body = request.Content.ReadAsStringAsync().Result.Replace("30.0", "3.0");
                    request.Content = new StringContent(body, Encoding.UTF8, "application/json");
                }
                return null;
            });
            var api = new GenoapayPaymentAPI(new HttpClient(tamper) { BaseAddress = new Uri(_host.Server.BaseUrl) }, Creds);

            // The sign-in comes first so the purchase carries a valid token and fails only on the
            // signature.
            await api.GetTokenAsync();
            var result = await api.CreatePurchaseAsync(JobTests.Purchase("PO-TAMPERED"));

            // The provider's raw response body is passed through as the error, not a message
            // mapped from the status.
            Assert.Equal("{\"error\":\"Signature does not match the request\"}", result.Error);
        }

        [Fact]
        public void DecoratorKeepsAStoredNumberAndReplacesAnEmptyOne()
        {
            var generator = ServiceLocator.Current.GetInstance<IOrderNumberGenerator>();
            var cart = new Cart(Cart.DefaultName, Guid.NewGuid());
            // An empty stored number counts as absent: the generator makes a number, writes it
            // back to the cart, and later calls return that stored value.
            cart.Properties[GenopayConstants.CartOrderNumberTempField] = "";

            var first = generator.GenerateOrderNumber(cart);
            Assert.False(string.IsNullOrEmpty(first));
            Assert.Equal(first, cart.Properties[GenopayConstants.CartOrderNumberTempField]);
            Assert.Equal(first, generator.GenerateOrderNumber(cart));

            // A stored value that is not a string comes back in its string form, so 42 gives "42".
            cart.Properties[GenopayConstants.CartOrderNumberTempField] = 42;
            Assert.Equal("42", generator.GenerateOrderNumber(cart));
        }

        /// <summary>
        /// StripJson removes JSON structure (quotes, colons, commas, braces, brackets) and
        /// whitespace, even inside strings ("b c" gives "bc"). Characters inside values are kept,
        /// such as the URL's colon, {1} and [2], and escaped quotes stay as \".
        /// </summary>
        [Theory]
        [InlineData("{\"a\":\"b c\"}", "abc")]
        [InlineData("{\"a\":[\"x\",\"y\"],\n\"n\":1}", "axyn1")]
        [InlineData("{\"u\":\"http://x/{1},[2]\"}", "uhttp://x/{1},[2]")]
        [InlineData("{\"q\":\"say \\\"hi\\\"\"}", "qsay\\\"hi\\\"")]
        public void StripJsonKeepsOnlyKeysAndValues(string json, string stripped)
        {
            Assert.Equal(stripped, Utils.StripJson(json));
        }

        [Theory]
        [InlineData("secret", "Genoapay", true)]
        [InlineData(" ", "Genoapay", false)]
        [InlineData("secret", "", false)]
        public void ConfigurationIsValidOnlyWithEveryValue(string secret, string paymentType, bool valid)
        {
            // Only the secret and the payment type vary. A whitespace secret or an empty payment
            // type makes IsValid false.
            var configuration = new GenoapayConfiguration("id", secret, "http://s", "http://f", "http://c", "http://api", paymentType);

            Assert.Equal(valid, configuration.IsValid);
        }

        [Fact]
        public void TranslateFallsBackToTheKey()
        {
            // A known key resolves to its text, and an unknown key is returned unchanged.
            Assert.Equal("No payment was specified.", Utils.Translate("PaymentNotSpecified"));
            Assert.Equal("NoSuchText", Utils.Translate("NoSuchText"));
        }

        [Fact]
        public void GetParameterByNameTakesAQuoteAndMissesToNull()
        {
            var dto = PaymentManager.GetPaymentMethodBySystemName("Genoapay", "en");
            // The parameter name contains an apostrophe, so this checks that the lookup still
            // finds it by exact name. A missing name yields null rather than throwing.
            dto.PaymentMethodParameter.AddPaymentMethodParameterRow(dto.PaymentMethod.First(), "it's", "quoted");

            Assert.Equal("quoted", Utils.GetParameterByName(dto, "it's").Value);
            Assert.Null(Utils.GetParameterByName(dto, "missing"));
        }

        [Fact]
        public void MarketWithAnyAustralianCountryGetsLatitudepay()
        {
            // AUS anywhere in the country list selects LatitudePay, even after NZL. A market with
            // no countries gets Genoapay.
            Assert.Equal("LatitudePay", new MarketImpl(new MarketId("MIX"), "NZL", "AUS").GetPaymentConfiguration(0m, false).Value.Name);
            Assert.Equal("Genoapay", new MarketImpl(new MarketId("NONE")).GetPaymentConfiguration(0m, false).Value.Name);
        }

        [Fact]
        public void LoginReusesATokenUntilFiveMinutesBeforeExpiry()
        {
            // The first call signs in and caches the token in _tokenResult, and the second call
            // reuses it while it is still valid.
            var service = GenoapayPaymentService.Create("Genoapay");
            service.GetPaymentConfiguration();
            var token = service._tokenResult.Value.AuthToken;
            service.GetPaymentConfiguration();
            Assert.Equal(token, service._tokenResult.Value.AuthToken);

            // Four minutes left falls inside the five-minute margin, so the service signs in again
            // and replaces the stale token.
            service._tokenResult = Result.Success(new Token { AuthToken = "stale", ExpiryDate = DateTime.UtcNow.AddMinutes(4) });
            Assert.True(service.GetPaymentConfiguration().IsSuccess);
            Assert.NotEqual("stale", service._tokenResult.Value.AuthToken);

            // Reused without a sign-in, an unissued token reaches the server and is refused.
            var unsigned = GenoapayPaymentService.Create("Genoapay");
            // Six minutes is outside the margin, so this token is sent as it is.
            unsigned._tokenResult = Result.Success(new Token { AuthToken = "unissued", ExpiryDate = DateTime.UtcNow.AddMinutes(6) });
            Assert.Equal("Authorization token expired.", unsigned.GetPaymentConfiguration().Error);
        }

        [Fact]
        public void ConfigurationQuerySendsTheTotalOnlyWhenPositive()
        {
            // An interceptor without a handler records each request's path and query and lets it
            // through.
            var recorder = new Interceptor();
            var service = new GenoapayPaymentService(new HttpClient(recorder) { BaseAddress = new Uri(_host.Server.BaseUrl) }, Creds, "Genoapay");

            service.GetPaymentConfiguration(new PaymentConfigurationOption { DisplayInModal = true, TotalAmount = 150m });
            service.GetPaymentConfiguration(new PaymentConfigurationOption { DisplayInModal = false, TotalAmount = 0m });
            service.GetPaymentConfiguration();

            // Only the first call signs in, and the cached token serves the rest. A TotalAmount of
            // 150 is sent and 0 is left out. displayModel is present whenever an option is passed,
            // and the call with no arguments sends no query at all.
            Assert.Equal(new[] { "/v3/token", "/v3/configuration?displayModel=True&totalAmount=150", "/v3/configuration?displayModel=False", "/v3/configuration" }, recorder.Requests);
        }

        [Theory]
        [InlineData(HttpStatusCode.Unauthorized, "Authorization token expired.")]
        [InlineData(HttpStatusCode.BadRequest, "The request was invalid.")]
        [InlineData(HttpStatusCode.Forbidden, "Access was denied to this resource.")]
        [InlineData(HttpStatusCode.NotFound, "An internal server error occurred.")]
        public async Task StatusFailuresHaveTheirMessages(HttpStatusCode status, string message)
        {
            // Every request is answered locally with the given status. NotFound has no text of its
            // own and falls back to the generic internal-error message.
            var api = new GenoapayPaymentAPI(new HttpClient(new Interceptor(_ => new HttpResponseMessage(status))) { BaseAddress = new Uri(_host.Server.BaseUrl) }, Creds);

            Assert.Equal(message, (await api.GetTokenAsync()).Error);
            // The configuration call gets the same status-to-message mapping as the token call.
            Assert.Equal(message, (await api.GetPaymentConfigurationAsync()).Error);
        }
    }
}
