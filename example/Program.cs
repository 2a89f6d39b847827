// The host's part, in short: starts the payment API stand-in, runs the site's initialization,
// stores the payment settings, builds the shopper's cart and checks it out through the gateway.
// Usage: CheckoutExample.exe COUNTRY CODE=QTY@PRICE...
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Web;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Extensions;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.InitializationModules;
using EPiServer.Commerce.Order;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Mediachase.Commerce;
using Mediachase.Commerce.Core;
using Mediachase.Commerce.Customers;
using Mediachase.Commerce.Initialization;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Managers;
using Mediachase.Commerce.Plugins.Payment;
using PaymentApi;

public static class Program
{
    public static int Main(string[] args)
    {
        // A country and at least one item are required; anything shorter prints the usage line and
        // exits with code 2.
        if (args.Length < 2)
        {
            Console.Error.WriteLine("Usage: CheckoutExample.exe COUNTRY CODE=QTY@PRICE...");
            return 2;
        }
        var country = args[0].ToUpperInvariant();
        // The country is upper-cased first and then lower-cased for this test. For example, "aus"
        // or "Australia" gives true and an Australian address in AUD, while "AU" or "NZ" gives
        // false and an Auckland address in NZD.
        var australia = country.ToLower().Contains("aus");

        // 1. The provider's payment API (stand-in).
        using (var server = new PaymentApiServer("merchant-id", "merchant-secret", new Dictionary<string, PaymentTypeConfiguration>
        {
            ["genoapay"] = new PaymentTypeConfiguration { Name = "Genoapay", Description = "Pay over 10 weeks", MinimumAmount = 20, MaximumAmount = 1000,
                Availability = { new Availability { Country = "New Zealand", CountryCode = "NZ", Currency = "NZD", CurrencySymbol = "$" } } },
            ["latitudepay"] = new PaymentTypeConfiguration { Name = "LatitudePay", Description = "Pay over 10 weeks", MinimumAmount = 20, MaximumAmount = 1500,
                Availability = { new Availability { Country = "Australia", CountryCode = "AU", Currency = "AUD", CurrencySymbol = "$" } } },
        }))
        {
            // The stored client id and secret repeat the pair the server was created with. The
            // stored base URL is this server's own, so the gateways talk to this process.
            Console.WriteLine("1. Payment API stand-in listening on " + server.BaseUrl);

            // 2. Site start.
            new InitializationEngine(new[] { typeof(GenoapayInitialization).Assembly, typeof(CommerceInitialization).Assembly }).Initialize();
            // The rows are whatever the initialized modules put in the payment store for the site
            // language.
            var methods = PaymentManager.GetPaymentMethods(SiteContext.Current.LanguageName);
            Console.WriteLine("2. Payment methods:");
            foreach (var row in methods.PaymentMethod)
            {
                Console.WriteLine($"   {row.SystemKeyword} | {row.Name} | {row.ClassName}");
            }

            // 3. The administrator's payment settings.
            foreach (var row in methods.PaymentMethod)
            {
                var settings = new Dictionary<string, string>
                {
                    [GenopayConstants.ClientIdParameter] = "merchant-id",
                    [GenopayConstants.ClientSecretParameter] = "merchant-secret",
                    [GenopayConstants.SuccessUrlParameter] = "http://shop.example/checkout/success",
                    [GenopayConstants.FailUrlParameter] = "http://shop.example/checkout/fail",
                    [GenopayConstants.CallbackUrlParameter] = "http://shop.example/checkout/callback",
                    [GenopayConstants.APIBaseUrlParameter] = server.BaseUrl,
                    [GenopayConstants.PaymentTypeParameter] = row.SystemKeyword,
                };
                foreach (var setting in settings)
                {
                    // Parameter rows are keyed by method id plus parameter name. If a row already
                    // holds one of these names, the add throws a ConstraintException.
                    methods.PaymentMethodParameter.AddPaymentMethodParameterRow(row, setting.Key, setting.Value);
                }
            }
            // Only the saved copy reaches the store. Without this, the method row read back in
            // step 6 would have no parameters and the gateway settings would be empty.
            PaymentManager.SavePayment(methods);
            Console.WriteLine("3. Payment settings saved");

            // 4. The current contact's default cart.
            var address = new OrderAddress
            {
                FirstName = "Ada", LastName = "Shopper", Email = "ada@shop.example", DaytimePhoneNumber = "021 555 0100",
                Line1 = "1 Queen Street", Line2 = "Central", City = australia ? "Sydney" : "Auckland",
                CountryCode = country, PostalCode = australia ? "2000" : "1010", RegionName = australia ? "NSW" : "Auckland"
            };
            var cart = new Cart(Cart.DefaultName, CustomerContext.Current.CurrentContactId) { Currency = new Currency(australia ? "AUD" : "NZD") };
            var shipment = new Shipment { ShippingAddress = address };
            foreach (var item in args.Skip(1))
            {
                var parts = item.Split('=', '@');
                shipment.LineItems.Add(new LineItem
                {
                    Code = parts[0], DisplayName = "Item " + parts[0],
                    Quantity = decimal.Parse(parts[1], CultureInfo.InvariantCulture),
                    PlacedPrice = decimal.Parse(parts[2], CultureInfo.InvariantCulture)
                });
            }
            var form = new OrderForm();
            form.Shipments.Add(shipment);
            // Adding the form to the cart sets the form's Parent to the cart. The payment added
            // later gets the form as its Parent the same way, which links the payment back to this
            // cart.
            cart.Forms.Add(form);
            var orderRepository = ServiceLocator.Current.GetInstance<IOrderRepository>();
            // The repository keys the cart by the current contact id and the name "Default", so
            // loading that pair returns this same cart object.
            orderRepository.Save(cart);
            var total = cart.GetTotal(ServiceLocator.Current.GetInstance<IOrderGroupCalculator>()).Amount;
            Console.WriteLine($"4. Cart saved: {shipment.LineItems.Count} line items, total {total} {cart.Currency.CurrencyCode}");

            // 5. The market's payment method and its payment.
            var market = new MarketImpl(new MarketId(country), country);
            // The market's only country is the argument itself, so the same "aus" test as above
            // chooses between LatitudePay and Genoapay. For example, "NZ" gives Genoapay.
            var systemName = market.Countries.Any(c => c.ToLower().Contains("aus")) ? GenopayConstants.LatitudepaySystemName : GenopayConstants.GenoapaySystemName;
            // First throws InvalidOperationException if no registered payment method has that
            // keyword.
            var paymentMethod = ServiceLocator.Current.GetAllInstances<IPaymentMethod>().First(m => m.SystemKeyword == systemName);
            // The payment is for the whole cart total.
            var payment = paymentMethod.CreatePayment(total, cart);
            payment.BillingAddress = address;
            form.Payments.Add(payment);
            Console.WriteLine($"5. Payment method {paymentMethod.Name}: {payment.GetType().Name} {payment.Amount} {payment.Status} {payment.TransactionType}");

            // 6. Checkout through the gateway named by the method row.
            var methodRow = PaymentManager.GetPaymentMethodBySystemName(systemName, SiteContext.Current.LanguageName).PaymentMethod.First();
            // The settings dictionary maps parameter name to value. The table's key allows only
            // one row per name for a method, so ToDictionary sees no duplicate keys.
            var gatewaySettings = methodRow.GetPaymentMethodParameterRows().ToDictionary(r => r.Parameter, r => r.Value);
            // Passing true makes an unknown class name throw TypeLoadException instead of
            // returning null. The name must be assembly-qualified unless the type lives in this
            // assembly or mscorlib.
            var gateway = (IPaymentPlugin)Activator.CreateInstance(Type.GetType(methodRow.ClassName, true));
            // The settings are assigned before ProcessPayment so the gateway reads the stored
            // values.
            gateway.Settings = gatewaySettings;
            var result = gateway.ProcessPayment(cart, payment);
            Console.WriteLine($"6. Checkout: success {result.IsSuccessful}, message \"{result.Message}\", redirect {result.RedirectUrl}");
            // Whatever sits under that key is printed. A missing key gives null from the
            // Hashtable, and the concatenation prints it as empty.
            Console.WriteLine("   Order number " + cart.Properties[GenopayConstants.CartOrderNumberTempField]);

            // A web server hosts the site at "/" in its folder; the request is the shopper's.
            AppDomain.CurrentDomain.SetData(".appPath", AppDomain.CurrentDomain.BaseDirectory);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            // The StringWriter takes the response body. The redirect is read from the response's
            // RedirectLocation afterwards.
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://shop.example/checkout", ""), new HttpResponse(new StringWriter()));
            // This is a second instance of the same class, cast to the older base class. The cast
            // throws InvalidCastException if the class does not derive from it.
            var legacyGateway = (AbstractPaymentGateway)Activator.CreateInstance(Type.GetType(methodRow.ClassName, true));
            legacyGateway.Settings = gatewaySettings;
            var message = "";
            // The cast requires the payment created in step 5 to be a concrete Payment. The
            // message set through ref is not printed.
            var legacySuccess = legacyGateway.ProcessPayment((Payment)payment, ref message);
            Console.WriteLine($"   Legacy checkout: success {legacySuccess}, redirected to {HttpContext.Current.Response.RedirectLocation}");
            Console.WriteLine("   Order number " + cart.Properties[GenopayConstants.CartOrderNumberTempField]);
            // Clearing the context keeps the fake request from reaching the steps after this one.
            HttpContext.Current = null;

            // 7. Payment configuration for the market and for the method.
            Print("7. Market " + country, market.GetPaymentConfiguration(total, true));
            Print("   Method " + paymentMethod.Name, ((BasePaymentMethod)paymentMethod).GetPaymentConfiguration(true));
        }
        // The exit code is 0 whenever the run gets here, whether or not either checkout succeeded.
        return 0;
    }

    private static void Print(string label, CSharpFunctionalExtensions.Result<EPiServer.Business.Commerce.Payment.Genoapay.SDK.Model.PaymentConfiguration> configuration)
    {
        // Value is read only on the success branch, because CSharpFunctionalExtensions throws when
        // Value is read from a failed Result.
        Console.WriteLine(configuration.IsSuccess
            ? $"{label}: {configuration.Value.Name}, minimum {configuration.Value.MinimumAmount}, maximum {configuration.Value.MaximumAmount}"
            : $"{label}: failed, {configuration.Error}");
    }
}
