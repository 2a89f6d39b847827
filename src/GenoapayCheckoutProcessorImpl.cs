/*
 * Turns a cart and its payment into a provider purchase request and returns the provider's payment
 * URL so the shopper can be redirected. ProcessPaymentCheckout stores the cart, payment and
 * currency in protected fields and fetches an access token for the client. It builds the request
 * through overridable Get* methods that read those fields, then posts the request. The cart is
 * saved only when the purchase call succeeds. The Get* methods depend on that stored state, so
 * they give meaningful values only during a checkout call on the same instance.
 */
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Contracts;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model;
using EPiServer.Commerce.Order;
using EPiServer.Logging;
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;


namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    public class GenoapayCheckoutProcessorImpl : IGenoapayCheckoutProcessor
    {
        private readonly ILogger _logger = LogManager.GetLogger(typeof(GenoapayCheckoutProcessorImpl));
        private readonly IOrderNumberGenerator _orderNumberGenerator;
        private readonly IOrderGroupCalculator _orderGroupCalculator;
        private readonly IOrderRepository _orderRepository;
        /// <summary>
        /// Client creates this lazily unless the internal constructor supplies one. The same client
        /// is reused for the token and purchase calls, so headers set by one call are seen by the
        /// next.
        /// </summary>
        private HttpClient _httpClient;
        /// <summary>
        /// ProcessPaymentCheckout sets CurrentPayment, CurrentCart and CurrencyCode first, and
        /// every Get* builder reads them.
        /// </summary>
        protected IPayment CurrentPayment;
        protected ICart CurrentCart;
        protected string CurrencyCode;
        private Contracts.IGenoapayConfiguration _genoapayConfiguration;
        private HttpClient Client
        {
            get { return _httpClient ?? (_httpClient = new HttpClient()); }
        }

        public GenoapayCheckoutProcessorImpl(IOrderNumberGenerator orderNumberGenerator, IOrderGroupCalculator orderGroupCalculator, IOrderRepository orderRepository)
        {
            _orderNumberGenerator = orderNumberGenerator;
            _orderGroupCalculator = orderGroupCalculator;
            _orderRepository = orderRepository;
        }

        /// <summary>
        /// Takes a preset HttpClient instead of the lazily created one. Being internal, it is
        /// reachable only from this assembly or its friends.
        /// </summary>
        internal GenoapayCheckoutProcessorImpl(HttpClient httpClient, IOrderNumberGenerator orderNumberGenerator, IOrderGroupCalculator orderGroupCalculator, IOrderRepository orderRepository) : this(orderNumberGenerator, orderGroupCalculator, orderRepository)
        {
            _httpClient = httpClient;
        }

        public virtual PaymentProcessingResult ProcessPaymentCheckout(ICart cart, IPayment payment, Contracts.IGenoapayConfiguration genoapayConfiguration)
        {
            CurrentPayment = payment;
            CurrentCart = cart;
            CurrencyCode = cart.Currency.CurrencyCode;
            _genoapayConfiguration = genoapayConfiguration;

            // The order number is generated before the configuration check. It becomes the
            // purchase Reference.
            var reference = _orderNumberGenerator.GenerateOrderNumber(cart);

            // An invalid configuration returns here, before any network call is made.
            if (!_genoapayConfiguration.IsValid)
            {
                return PaymentProcessingResult.CreateUnsuccessfulResult(Utils.Translate("GenoapaySettingsError"));
            }

            // The base URL, the credentials and the payment type all come from the configuration
            // passed in for this checkout. The payment type also decides the versioned Accept
            // header that GenoapayPaymentAPI adds to this client.
            Client.BaseAddress = new Uri(_genoapayConfiguration.APIBaseUrl);
            var genoapayPaymentAPI = new GenoapayPaymentAPI(Client,
                                                            new Model.Creds
                                                                {
                                                                    ClientId = _genoapayConfiguration.ClientId,
                                                                    ClientSecret = _genoapayConfiguration.ClientSecret
                                                                },
                                                            _genoapayConfiguration.PaymentType);

            _logger.Information("Retrieve Genoapay token");
            // RunSync blocks until the token call ends. On success GetTokenAsync has already put
            // this token into the client's Authorization header, and the assignment below sets the
            // same value.
            var token = AsyncHelper.RunSync(() => genoapayPaymentAPI.GetTokenAsync());
            if (token.IsFailure)
            {
                return PaymentProcessingResult.CreateUnsuccessfulResult(token.Error);
            }

            _logger.Information("Genoapay token retrieved, Expiry date: " + token.Value.ExpiryDate);
            // The whole-cart serialization sits behind the log-level check, so it only runs when
            // information logging is on.
            if (_logger.IsInformationEnabled())
            {
                var cartInfo = JsonConvert.SerializeObject(cart);
                _logger.Information("Cart Info: " + cartInfo);
            }

            Client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token.Value.AuthToken);

            // Each field comes from a virtual Get* method, so a subclass can replace one part
            // without changing the flow. The customer's name, email, phone and address all come
            // from the payment's billing address.
            var purchaseRequest = new PurchaseRequest
            {
                Customer = new Customer
                {
                    Email = GetCustomerEmail(),
                    FirstName = GetCustomerFirstName(),
                    Surname = GetCustomerLastName(),
                    MobileNumber = GetCustomerMobile(),
                    Address = GetCustomerAddress()
                },
                BillingAddress = GetBillingAddress(),
                ShippingAddress = GetShippingAddress(),
                Products = GetProducts(),
                ShippingLines = GetShippingLines(),
                TaxAmount = GetTaxAmount(),
                Reference = reference,
                TotalAmount = GetTotal(),
                ReturnUrls = GetReturnUrls()
            };

            if (_logger.IsInformationEnabled())
            {
                var requestInfo = JsonConvert.SerializeObject(purchaseRequest);
                _logger.Information("PurchaseRequest Info: " + requestInfo);
            }

            // The response is logged before the failure check, so failed purchase results are
            // logged as well.
            var result = AsyncHelper.RunSync(() => genoapayPaymentAPI.CreatePurchaseAsync(purchaseRequest));
            if (_logger.IsInformationEnabled())
            {
                var purchaseInfo = JsonConvert.SerializeObject(result);
                _logger.Information("PurchaseResponse Info: " + purchaseInfo);
            }

            // On failure the message is the provider's raw response body, as returned by
            // CreatePurchaseAsync.
            if (result.IsFailure)
            {
                return PaymentProcessingResult.CreateUnsuccessfulResult(result.Error);
            }

            // The cart is saved here only on the success path. A failed purchase returns above
            // without this save.
            _orderRepository.Save(cart);

            // The payment URL becomes the result's redirect URL, and the gateway sends the shopper
            // there.
            return PaymentProcessingResult.CreateSuccessfulResult(Utils.Translate("Success"), result.Value.PaymentUrl);
        }

        protected virtual string GetCustomerFirstName()
        {
            return CurrentPayment.BillingAddress.FirstName;
        }

        protected virtual string GetCustomerLastName()
        {
            return CurrentPayment.BillingAddress.LastName;
        }

        protected virtual string GetCustomerEmail()
        {
            return CurrentPayment.BillingAddress.Email;
        }

        protected virtual string GetCustomerMobile()
        {
            // The daytime number is preferred. The evening number is used when the daytime one is
            // null, empty or whitespace, even if the evening number is blank too.
            return !string.IsNullOrWhiteSpace(CurrentPayment.BillingAddress.DaytimePhoneNumber) ?
                CurrentPayment.BillingAddress.DaytimePhoneNumber : CurrentPayment.BillingAddress.EveningPhoneNumber;
        }

        protected virtual Model.Address GetCustomerAddress()
        {
            // The billing address's Line2 is sent as the suburb, and its region name as the state.
            return new Address
            {
                AddressLine1 = CurrentPayment.BillingAddress.Line1,
                Suburb = CurrentPayment.BillingAddress.Line2,
                CityTown = CurrentPayment.BillingAddress.City,
                CountryCode = CurrentPayment.BillingAddress.CountryCode,
                Postcode = CurrentPayment.BillingAddress.PostalCode,
                State = CurrentPayment.BillingAddress.RegionName
            };
        }

        protected virtual Model.Product[] GetProducts()
        {
            // Builds one product per line item the cart returns, priced at its placed price in the
            // cart currency. Example: a line item with PlacedPrice 25 and Quantity 2 is sent as
            // Price 25 and Quantity 2, not as a line total of 50.
            return CurrentCart.GetAllLineItems().Select(x => new Product
            {
                Name = x.DisplayName,
                Sku = x.Code,
                Price = new Money { Amount = x.PlacedPrice, Currency = CurrencyCode },
                Quantity = x.Quantity,
            }).ToArray();
        }

        protected virtual Model.Address GetBillingAddress()
        {
            // Uses the same mapping as GetCustomerAddress, reading the same billing address.
            return new Address
            {
                AddressLine1 = CurrentPayment.BillingAddress.Line1,
                Suburb = CurrentPayment.BillingAddress.Line2,
                CityTown = CurrentPayment.BillingAddress.City,
                CountryCode = CurrentPayment.BillingAddress.CountryCode,
                Postcode = CurrentPayment.BillingAddress.PostalCode,
                State = CurrentPayment.BillingAddress.RegionName
            };
        }

        protected virtual Model.Address GetShippingAddress()
        {
            // Only the first shipment's address is used for shipping.
            var shipment = CurrentCart.GetFirstShipment();
            return new Address
            {
                AddressLine1 = shipment.ShippingAddress.Line1,
                Suburb = shipment.ShippingAddress.Line2,
                CityTown = shipment.ShippingAddress.City,
                CountryCode = shipment.ShippingAddress.CountryCode,
                Postcode = shipment.ShippingAddress.PostalCode,
                State = shipment.ShippingAddress.RegionName
            };
        }

        protected virtual ShippingLine[] GetShippingLines()
        {
            // No shipping lines are sent.
            return new ShippingLine[0];
        }

        protected virtual Money GetTaxAmount()
        {
            // Tax is sent as zero in the cart currency, whatever the cart contains.
            return new Money
            {
                Amount = Decimal.Zero,
                Currency = CurrencyCode
            };
        }

        protected virtual Money GetTotal()
        {
            // The total comes from the order-group calculator and is not summed from the product
            // lines built above.
            return new Money
            {
                Amount = CurrentCart.GetTotal(_orderGroupCalculator).Amount,
                Currency = CurrencyCode
            };
        }

        protected virtual ReturnUrls GetReturnUrls()
        {
            // new Uri throws when a configured URL is null or not an absolute URI. Nothing in this
            // class catches that exception.
            return new ReturnUrls
            {
                SuccessUrl = new Uri(_genoapayConfiguration.SuccessUrl),
                FailUrl = new Uri(_genoapayConfiguration.FailUrl),
                CallbackUrl = new Uri(_genoapayConfiguration.CallbackUrl)
            };
        }
    }
}
