// Stand-in for the provider's payment API (v3): a small HTTP server on 127.0.0.1 that
// issues tokens, answers the payment configuration and checks signed purchases.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace PaymentApi
{
    /// <summary>
    /// A local HTTP server with three routes. POST /v3/token checks Basic credentials and hands out
    /// a bearer token that expires after one hour. Every other route needs an unexpired bearer
    /// token. GET /v3/configuration picks the payment type from the first Accept header matching
    /// application/com.&lt;lowercase name&gt;.ecom-v3.0+json. POST /v3/sale/online first compares
    /// the Signature query value with an HMAC of the body, then requires a reference, a positive
    /// total amount and three return URLs. Each request runs on a thread-pool thread, and every
    /// reply is camel-cased JSON. The port comes from a TcpListener probe that is stopped again
    /// before HttpListener binds it.
    /// </summary>
    public class Availability
    {
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string Currency { get; set; }
        public string CurrencySymbol { get; set; }
    }

    /// <summary>
    /// What the merchant's account offers for one payment type.
    /// </summary>
    public class PaymentTypeConfiguration
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public decimal MinimumAmount { get; set; }
        public decimal MaximumAmount { get; set; }
        public List<Availability> Availability { get; set; } = new List<Availability>();
    }

    public class PaymentApiServer : IDisposable
    {
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            DateTimeZoneHandling = DateTimeZoneHandling.Utc
        };
        private static readonly Regex AcceptType = new Regex(@"^application/com\.([a-z]+)\.ecom-v3\.0\+json$");

        private readonly string _clientId;
        private readonly string _clientSecret;
        private readonly IDictionary<string, PaymentTypeConfiguration> _paymentTypes;
        private readonly ConcurrentDictionary<string, DateTime> _tokens = new ConcurrentDictionary<string, DateTime>();
        private readonly HttpListener _listener = new HttpListener();
        private volatile bool _stopped;

        /// <summary>
        /// Starts listening on a free port of 127.0.0.1. The payment types are keyed by their
        /// lowercase name as the Accept header carries it (genoapay, latitudepay).
        /// </summary>
        public PaymentApiServer(string clientId, string clientSecret, IDictionary<string, PaymentTypeConfiguration> paymentTypes)
        {
            _clientId = clientId;
            _clientSecret = clientSecret;
            _paymentTypes = paymentTypes;

            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            BaseUrl = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public string BaseUrl { get; }

        public void Dispose()
        {
            _stopped = true;
            _listener.Close();
        }

        private void Listen()
        {
            while (!_stopped)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception) when (_stopped)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(_ => Handle(context));
            }
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath;
            try
            {
                if (request.HttpMethod == "POST" && path == "/v3/token")
                {
                    IssueToken(context);
                }
                else if (!IsAuthorized(request))
                {
                    Reply(context, 401, new { error = "Unauthorized" });
                }
                else if (request.HttpMethod == "GET" && path == "/v3/configuration")
                {
                    Configuration(context);
                }
                else if (request.HttpMethod == "POST" && path == "/v3/sale/online")
                {
                    Purchase(context);
                }
                else
                {
                    Reply(context, 404, new { error = "Not found" });
                }
            }
            catch (Exception exception)
            {
                Reply(context, 500, new { error = exception.Message });
            }
        }

        private void IssueToken(HttpListenerContext context)
        {
            var expected = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(_clientId + ":" + _clientSecret));
            if (context.Request.Headers["Authorization"] != expected)
            {
                Reply(context, 401, new { error = "Invalid client credentials" });
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            var expiryDate = DateTime.UtcNow.AddHours(1);
            _tokens[token] = expiryDate;
            Reply(context, 200, new { authToken = token, expiryDate });
        }

        private bool IsAuthorized(HttpListenerRequest request)
        {
            var header = request.Headers["Authorization"] ?? "";
            return header.StartsWith("Bearer ")
                   && _tokens.TryGetValue(header.Substring("Bearer ".Length), out var expiryDate)
                   && expiryDate > DateTime.UtcNow;
        }

        private void Configuration(HttpListenerContext context)
        {
            PaymentTypeConfiguration configuration = null;
            foreach (var accept in context.Request.AcceptTypes ?? new string[0])
            {
                var match = AcceptType.Match(accept.Trim());
                if (match.Success && _paymentTypes.TryGetValue(match.Groups[1].Value, out configuration))
                {
                    break;
                }
            }
            if (configuration == null)
            {
                Reply(context, 400, new { error = "Unknown payment type" });
                return;
            }
            Reply(context, 200, configuration);
        }

        private void Purchase(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }

            var error = Validate(body, context.Request.QueryString["Signature"]);
            if (error != null)
            {
                Reply(context, 400, new { error });
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            Reply(context, 200, new { token, paymentUrl = BaseUrl + "/pay/" + token, expiryDate = DateTime.UtcNow.AddHours(1) });
        }

        private string Validate(string body, string signature)
        {
            if (signature != Sign(body))
            {
                return "Signature does not match the request";
            }
            var purchase = JObject.Parse(body);
            if (string.IsNullOrEmpty((string)purchase["reference"]))
            {
                return "A reference is required";
            }
            if (((decimal?)purchase["totalAmount"]?["amount"] ?? 0) <= 0)
            {
                return "The total amount must be positive";
            }
            foreach (var url in new[] { "successUrl", "failUrl", "callbackUrl" })
            {
                if (string.IsNullOrEmpty((string)purchase["returnUrls"]?[url]))
                {
                    return "The return URL " + url + " is required";
                }
            }
            return null;
        }

        /// <summary>
        /// The signature is computed over the body's keys and values alone: every structural
        /// character outside strings, every quote and all whitespace are left out. That text is
        /// base64-encoded and hashed with HMAC-SHA256 under the client secret, as lowercase hex.
        /// </summary>
        private string Sign(string body)
        {
            var text = new StringBuilder();
            var inString = false;
            for (var i = 0; i < body.Length; i++)
            {
                var c = body[i];
                if (c == '"' && (i == 0 || body[i - 1] != '\\'))
                {
                    inString = !inString;
                }
                else if (!char.IsWhiteSpace(c) && (inString || "{}[]:,".IndexOf(c) < 0))
                {
                    text.Append(c);
                }
            }
            var payload = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes(text.ToString())));
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_clientSecret)))
            {
                var hex = new StringBuilder();
                foreach (var b in hmac.ComputeHash(payload))
                {
                    hex.Append(b.ToString("x2"));
                }
                return hex.ToString();
            }
        }

        private static void Reply(HttpListenerContext context, int status, object body)
        {
            var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(body, JsonSettings));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
