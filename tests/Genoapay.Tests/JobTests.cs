// One test a job (../shared/JOBS.md), through the plug-in as the host joins it.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Contracts;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Extensions;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.InitializationModules;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model;
using EPiServer.Commerce.Order;
using EPiServer.ServiceLocation;
using Mediachase.Commerce;
using Mediachase.Commerce.Core;
using Mediachase.Commerce.Customers;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Managers;
using Mediachase.Commerce.Plugins.Payment;
using Xunit;
using Money = EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model.Money;

namespace Genoapay.Tests
{
    /// <summary>
    /// Each test runs against the one shared HostFixture. Several tests change process-wide state,
    /// namely the site language, the current contact and HttpContext.Current, and restore it in a
    /// finally block so later tests still see "en" and the original contact.
    /// </summary>
    [Collection("Host")]
    public class JobTests
    {
        private readonly HostFixture _host;

        /// <summary>
        /// xUnit injects the single fixture instance through the "Host" collection.
        /// </summary>
        public JobTests(HostFixture host)
        {
            _host = host;
        }

        [Fact]
        public void SiteStartRegistersTheServicesAndBothMethodsOnce()
        {
            // The module runs three times, twice under "sv". The assertions then require exactly
            // one Genoapay and one Latitudepay row in "en", and the same keywords in "sv", so
            // repeated starts must not duplicate rows.
            new PaymentMethodInitializationModule().Initialize(null);
            SiteContext.Current.LanguageName = "sv";
            try
            {
                new PaymentMethodInitializationModule().Initialize(null);
                new PaymentMethodInitializationModule().Initialize(null);
            }
            finally
            {
                SiteContext.Current.LanguageName = "en";
            }

            // The default string order puts "Genoapay" before "Latitudepay", so the expected array
            // is in sorted order.
            var rows = PaymentManager.GetPaymentMethods("en").PaymentMethod.Select(r => r.SystemKeyword).OrderBy(k => k);
            Assert.Equal(new[] { "Genoapay", "Latitudepay" }, rows);
            Assert.Equal(rows, PaymentManager.GetPaymentMethods("sv").PaymentMethod.Select(r => r.SystemKeyword).OrderBy(k => k));
            Assert.IsType<GenoapayCheckoutProcessorImpl>(ServiceLocator.Current.GetInstance<IGenoapayCheckoutProcessor>());
            // Both resolves must return one object, which in the container holds only for a
            // singleton registration.
            Assert.Same(ServiceLocator.Current.GetInstance<IGenoapayConfigurationProvider>(), ServiceLocator.Current.GetInstance<IGenoapayConfigurationProvider>());
            // GetInstance resolves the last registration for a type, so this checks what callers
            // receive, not that the decorator is the only registration.
            Assert.IsType<OrderNumberGeneratorDecorator>(ServiceLocator.Current.GetInstance<IOrderNumberGenerator>());
            var methods = ServiceLocator.Current.GetAllInstances<IPaymentMethod>().Select(m => m.GetType()).ToList();
            Assert.Contains(typeof(GenoapayPaymentMethod), methods);
            Assert.Contains(typeof(LatitudepayPaymentMethod), methods);
        }

        [Fact]
        public void CheckoutReturnsThePaymentUrlAndKeepsTheOrderNumber()
        {
            var cart = _host.NewCart("Genoapay", out var payment);
            var row = PaymentManager.GetPaymentMethodBySystemName("Genoapay", "en").PaymentMethod.First();
            // A fresh gateway is built for each call from the stored row's class name and
            // parameter rows. Anything the two checkouts share must therefore live in the cart,
            // not in the gateway.
            Func<IPaymentPlugin> newGateway = () =>
            {
                // As the host does for each checkout request.
                var gateway = (IPaymentPlugin)Activator.CreateInstance(Type.GetType(row.ClassName, true));
                gateway.Settings = row.GetPaymentMethodParameterRows().ToDictionary(r => r.Parameter, r => r.Value);
                return gateway;
            };

            var result = newGateway().ProcessPayment(cart, payment);
            var orderNumber = cart.Properties[GenopayConstants.CartOrderNumberTempField];
            var repeat = newGateway().ProcessPayment(cart, payment);

            Assert.True(result.IsSuccessful, result.Message);
            Assert.Equal("The payment was created; redirecting to the payment page.", result.Message);
            Assert.StartsWith(_host.Server.BaseUrl + "/pay/", result.RedirectUrl);
            // The server makes a new token for every purchase, so the redirect URLs differ even
            // though the order number stays the same.
            Assert.NotEqual(result.RedirectUrl, repeat.RedirectUrl);
            Assert.NotNull(orderNumber);
            Assert.Equal(orderNumber, cart.Properties[GenopayConstants.CartOrderNumberTempField]);
            // The repository must return this very cart object for its customer and name.
            Assert.Same(cart, ServiceLocator.Current.GetInstance<IOrderRepository>().LoadCart<ICart>(cart.CustomerId, cart.Name));
        }

        [Fact]
        public void LegacyCheckoutRedirectsTheCurrentResponse()
        {
            var cart = _host.NewCart("Latitudepay", out var payment);
            var gateway = new GenoapayPaymentGateway { Settings = _host.Settings("Latitudepay") };
            // The legacy gateway is checked through HttpContext.Current.Response. While this
            // context is set, scoped services resolve once per this request, because the container
            // caches them in its Items.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://shop.test/checkout", ""), new HttpResponse(new StringWriter()));
            try
            {
                var message = "";
                // The cast works because CreatePayment gives an OtherPayment, as the next test
                // asserts, and the legacy entry point takes a Payment.
                var success = gateway.ProcessPayment((Payment)payment, ref message);

                Assert.True(success, message);
                Assert.StartsWith(_host.Server.BaseUrl + "/pay/", HttpContext.Current.Response.RedirectLocation);
            }
            finally
            {
                HttpContext.Current = null;
            }
        }

        [Fact]
        public void PaymentMethodsReadTheirRowAndCreatePendingAuthorizations()
        {
            var method = ServiceLocator.Current.GetAllInstances<IPaymentMethod>().OfType<LatitudepayPaymentMethod>().Single();
            // The cart gets a random customer and is never saved; CreatePayment only needs it as
            // an argument.
            var cart = new Cart(Cart.DefaultName, Guid.NewGuid());

            var payment = method.CreatePayment(12.5m, cart);

            // The method's id must equal the id of the stored "Latitudepay" row.
            Assert.Equal(Utils.GetPaymentMethodIdBySystemName("Latitudepay"), method.PaymentMethodId);
            Assert.Equal("Latitude Payment Method", method.Description);
            Assert.IsType<OtherPayment>(payment);
            Assert.Equal(method.PaymentMethodId, payment.PaymentMethodId);
            Assert.Equal("Latitudepay", payment.PaymentMethodName);
            Assert.Equal(12.5m, payment.Amount);
            Assert.Equal("Pending", payment.Status);
            Assert.Equal("Authorization", payment.TransactionType);
        }

        [Fact]
        public async Task PaymentConfigurationFollowsTheMarketAndTheMethod()
        {
            var cart = _host.NewCart("Genoapay", out _);
            ServiceLocator.Current.GetInstance<IOrderRepository>().Save(cart);
            var genoapay = ServiceLocator.Current.GetAllInstances<IPaymentMethod>().OfType<GenoapayPaymentMethod>().Single();

            // An Australian market with an amount of 50 must get the LatitudePay entry, whose 1500
            // maximum comes from the fixture's "latitudepay" configuration.
            var australia = new MarketImpl(new MarketId("AU"), "AUS").GetPaymentConfiguration(50m, true);
            var forCart = genoapay.GetPaymentConfiguration(true);
            var contactId = CustomerContext.Current.CurrentContactId;
            // The new contact is a fresh Guid, so no cart exists for it. The original contact is
            // restored in finally because other tests build carts for it.
            CustomerContext.Current.CurrentContactId = Guid.NewGuid();
            string withoutCart;
            try
            {
                withoutCart = genoapay.GetPaymentConfiguration(true).Value.Name;
            }
            finally
            {
                CustomerContext.Current.CurrentContactId = contactId;
            }
            // With no payment type given, the service is expected to fall back to Genoapay.
            var byDefault = await GenoapayPaymentService.Create().GetPaymentConfigurationAsync();

            Assert.Equal("LatitudePay", australia.Value.Name);
            Assert.Equal(1500m, australia.Value.MaximumAmount);
            Assert.Equal("Genoapay", forCart.Value.Name);
            // The 20 is the fixture's Genoapay minimum.
            Assert.Equal(20m, forCart.Value.MinimumAmount);
            Assert.Equal("Genoapay", byDefault.Value.Name);
            Assert.Equal("Genoapay", withoutCart);
        }

        [Fact]
        public async Task DirectPurchaseIsSignedAndAccepted()
        {
            // The type is passed as "Latitudepay". The configuration call at 704 only succeeds if
            // the Accept header carries it in lowercase, because the server's pattern matches
            // lowercase letters alone.
            var api = GenoapayPaymentAPI.Create(_host.Server.BaseUrl, new Creds { ClientId = HostFixture.ClientId, ClientSecret = HostFixture.ClientSecret }, "Latitudepay");
            var token = await api.GetTokenAsync();
            var configuration = await api.GetPaymentConfigurationAsync();
            // To be accepted, the body must carry a Signature query value equal to the server's
            // HMAC of it under the client secret. It must also have a reference, a positive total
            // and all three return URLs.
            var byApi = await api.CreatePurchaseAsync(Purchase("PO-API"));
            var byService = await GenoapayPaymentService.Create("Genoapay").CreatePurchaseAsync(Purchase("PO-SERVICE"));

            // The server issues tokens that expire one hour after the request.
            Assert.True(token.Value.ExpiryDate > DateTime.UtcNow);
            Assert.Equal("LatitudePay", configuration.Value.Name);
            Assert.StartsWith(_host.Server.BaseUrl + "/pay/", byApi.Value.PaymentUrl);
            Assert.StartsWith(_host.Server.BaseUrl + "/pay/", byService.Value.PaymentUrl);
        }

        [Fact]
        public void SettingsComeFromTheStoredMethods()
        {
            var provider = ServiceLocator.Current.GetInstance<IGenoapayConfigurationProvider>();
            var latitudepay = ServiceLocator.Current.GetAllInstances<IPaymentMethod>().OfType<LatitudepayPaymentMethod>().Single();
            var stored = PaymentManager.GetPaymentMethodBySystemName("Genoapay", "en");

            // Create with no argument must give valid settings for Genoapay. With a method it must
            // take that method's payment type, and with a dictionary it must take the dictionary's
            // value unchanged.
            Assert.True(provider.Create().IsValid);
            Assert.Equal("Genoapay", provider.Create().PaymentType);
            Assert.Equal("Latitudepay", provider.Create(latitudepay).PaymentType);
            Assert.Equal("given", provider.Create(_host.Settings("given")).PaymentType);
            Assert.Equal(_host.Server.BaseUrl, Utils.GetSettings(new MarketImpl(new MarketId("NZ"), "NZL"))[GenopayConstants.APIBaseUrlParameter]);
            Assert.Equal("Latitudepay", Utils.GetSettings("Latitudepay")[GenopayConstants.PaymentTypeParameter]);
            Assert.Equal(stored.PaymentMethod.First().PaymentMethodId, Utils.GetGenoapayPaymentMethodId());
            // A system name with no stored row gives Guid.Empty rather than an exception.
            Assert.Equal(Guid.Empty, Utils.GetPaymentMethodIdBySystemName("Unknown"));
            // With the language set to "fr", the Genoapay id lookup must give Guid.Empty, so the
            // lookup follows the site language. The language is reset in finally for the other
            // tests.
            SiteContext.Current.LanguageName = "fr";
            try
            {
                Assert.Equal(Guid.Empty, Utils.GetGenoapayPaymentMethodId());
            }
            finally
            {
                SiteContext.Current.LanguageName = "en";
            }
            Assert.Equal(HostFixture.ClientId, Utils.GetParameterByName(stored, GenopayConstants.ClientIdParameter).Value);
        }

        /// <summary>
        /// One product at 30 with zero tax and no shipping lines totals 30, so the server's
        /// positive-total check passes. The reference and all three return URLs satisfy its other
        /// checks.
        /// </summary>
        internal static PurchaseRequest Purchase(string reference)
        {
            var address = new Address { AddressLine1 = "1 Queen Street", CityTown = "Auckland", CountryCode = "NZL", Postcode = "1010" };
            return new PurchaseRequest
            {
                Customer = new Customer { FirstName = "Ada", Surname = "Shopper", Email = "ada@shop.test", MobileNumber = "0215550100", Address = address },
                BillingAddress = address,
                ShippingAddress = address,
                Products = new[] { new Product { Name = "Item", Sku = "SKU-1", Quantity = 1, Price = new Money { Amount = 30m, Currency = "NZD" } } },
                ShippingLines = new ShippingLine[0],
                TaxAmount = new Money { Amount = 0m, Currency = "NZD" },
                Reference = reference,
                TotalAmount = new Money { Amount = 30m, Currency = "NZD" },
                ReturnUrls = new ReturnUrls { SuccessUrl = new Uri("http://shop.test/success"), FailUrl = new Uri("http://shop.test/fail"), CallbackUrl = new Uri("http://shop.test/callback") }
            };
        }
    }
}
