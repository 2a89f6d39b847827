// The host as the tests join it: the payment API stand-in on 127.0.0.1, the site's initialization,
// the administrator's payment settings, and carts built the way a shop builds them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.InitializationModules;
using EPiServer.Commerce.Order;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Mediachase.Commerce;
using Mediachase.Commerce.Customers;
using Mediachase.Commerce.Initialization;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Managers;
using PaymentApi;
using Xunit;

namespace Genoapay.Tests
{
    [CollectionDefinition("Host")]
    public class HostCollection : ICollectionFixture<HostFixture>
    {
    }

    public class HostFixture : IDisposable
    {
        /// <summary>
        /// The server is built with this pair at 448, so token requests made with the stored
        /// settings pass its Basic check.
        /// </summary>
        public const string ClientId = "merchant-id";
        public const string ClientSecret = "merchant-secret";

        public HostFixture()
        {
            // The keys are lowercase because the server's Accept pattern only matches lowercase
            // letters and the dictionary compares case-sensitively.
            Server = new PaymentApiServer(ClientId, ClientSecret, new Dictionary<string, PaymentTypeConfiguration>
            {
                ["genoapay"] = new PaymentTypeConfiguration { Name = "Genoapay", MinimumAmount = 20, MaximumAmount = 1000 },
                ["latitudepay"] = new PaymentTypeConfiguration { Name = "LatitudePay", MinimumAmount = 20, MaximumAmount = 1500 },
            });
            // Initialization runs before the rows are read, so the loop below sees only the
            // payment methods that exist at that point.
            new InitializationEngine(new[] { typeof(GenoapayInitialization).Assembly, typeof(CommerceInitialization).Assembly }).Initialize();

            // Only the "en" rows receive settings; rows in other languages keep none.
            var methods = PaymentManager.GetPaymentMethods("en");
            foreach (var row in methods.PaymentMethod)
            {
                // The row's system keyword becomes the payment type: the "Latitudepay" row gets
                // payment type "Latitudepay", which is later matched against the server's
                // lowercase "latitudepay" key.
                foreach (var setting in Settings(row.SystemKeyword))
                {
                    methods.PaymentMethodParameter.AddPaymentMethodParameterRow(row, setting.Key, setting.Value);
                }
            }
            PaymentManager.SavePayment(methods);

            // A web server hosts the site at "/" in its folder.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
        }

        public PaymentApiServer Server { get; }

        public Dictionary<string, string> Settings(string paymentType, string clientSecret = ClientSecret)
        {
            return new Dictionary<string, string>
            {
                [GenopayConstants.ClientIdParameter] = ClientId,
                [GenopayConstants.ClientSecretParameter] = clientSecret,
                [GenopayConstants.SuccessUrlParameter] = "http://shop.test/success",
                [GenopayConstants.FailUrlParameter] = "http://shop.test/fail",
                [GenopayConstants.CallbackUrlParameter] = "http://shop.test/callback",
                [GenopayConstants.APIBaseUrlParameter] = Server.BaseUrl,
                [GenopayConstants.PaymentTypeParameter] = paymentType,
            };
        }

        /// <summary>
        /// The current contact's default cart with one line item and a payment of the named
        /// method in its form.
        /// </summary>
        public Cart NewCart(string systemKeyword, out IPayment payment)
        {
            var address = new OrderAddress
            {
                FirstName = "Ada", LastName = "Shopper", Email = "ada@shop.test", DaytimePhoneNumber = "021 555 0100",
                Line1 = "1 Queen Street", City = "Auckland", CountryCode = "NZL", PostalCode = "1010"
            };
            // The cart belongs to whoever CustomerContext reports as the current contact when this
            // is called, so tests that switch contacts get carts for that contact.
            var cart = new Cart(Cart.DefaultName, CustomerContext.Current.CurrentContactId) { Currency = new Currency("NZD") };
            var shipment = new Shipment { ShippingAddress = address };
            // Two items at 25 make 50, which matches the payment amount at 505.
            shipment.LineItems.Add(new LineItem { Code = "SKU-1", DisplayName = "Item", Quantity = 2, PlacedPrice = 25m });
            var form = new OrderForm();
            form.Shipments.Add(shipment);
            cart.Forms.Add(form);

            // First throws when no registered method has this keyword.
            var method = ServiceLocator.Current.GetAllInstances<IPaymentMethod>().First(m => m.SystemKeyword == systemKeyword);
            payment = method.CreatePayment(50m, cart);
            payment.BillingAddress = address;
            form.Payments.Add(payment);
            return cart;
        }

        public void Dispose()
        {
            Server.Dispose();
        }
    }

    /// <summary>
    /// Sees every request on its way to the server; an answer, when given, replaces the server's.
    /// </summary>
    public class Interceptor : DelegatingHandler
    {
        private readonly Func<HttpRequestMessage, HttpResponseMessage> _answer;

        /// <summary>
        /// With no answer, every request goes on to the real server. The inner handler is set here
        /// because a DelegatingHandler cannot send without one.
        /// </summary>
        public Interceptor(Func<HttpRequestMessage, HttpResponseMessage> answer = null)
        {
            _answer = answer;
            InnerHandler = new HttpClientHandler();
        }

        public List<string> Requests { get; } = new List<string>();

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Only the path and query are kept, not the host. A request is recorded even when the
            // answer replaces the server's reply.
            Requests.Add(request.RequestUri.PathAndQuery);
            // An answer that returns null for a request lets that request through to the server.
            return _answer?.Invoke(request) ?? await base.SendAsync(request, cancellationToken);
        }
    }
}
