/*
 * Helpers around the Commerce payment method store and around text. They look up payment method
 * records by system name, by market or for the whole site, always in the current site language.
 * They also turn a method's parameter rows into a name-to-value dictionary, which the payment
 * service passes to its configuration provider. The settings helpers return null at each level
 * that is missing. StripJson flattens a JSON string down to its bare keys and values, and
 * Translate reads checkout texts from the localization service, using the key itself as the
 * fallback.
 */
using EPiServer.ServiceLocation;
using Mediachase.Commerce;
using Mediachase.Commerce.Core;
using Mediachase.Commerce.Orders.Dto;
using Mediachase.Commerce.Orders.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK
{
    /// <summary>
    /// Utility class
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// Removes formating values from JSON (e.g. quotation marks, colons, etc) 
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string StripJson(string json)
        {
            // The output is never longer than the input, so the input length serves as the
            // starting capacity.
            var builder = new StringBuilder(json.Length);

            // Ignore double quotation mark - http://stackoverflow.com/a/13956684
            // Double quotation mark will remove the first character of a first String value
            int quotCount = 0;

            // Each character is visited once. For {"a":"b c"}, the braces, the colon and all four
            // quotes are dropped and the space is skipped, which gives abc.
            for (int i = 0; i < json.Length; i++)
            {
                var ch = json[i];

                // Counts quotes that are not preceded by a backslash, so an odd count means the
                // walk is inside a string. A quote at index 0 is not counted.
                if (ch == '"' && i > 0 && json[i - 1] != '\\')
                {
                    quotCount++;
                }

                // Whitespace is dropped everywhere, including inside string values.
                if (!char.IsWhiteSpace(ch))
                {
                    // Ignore quoatation mark and colon
                    // http://stackoverflow.com/a/37376803
                    if (quotCount % 2 == 0)
                    {
                        // Outside strings, quotes, braces, colons, commas, brackets and line
                        // breaks are structure and are removed; inside strings they are kept.
                        switch (ch)
                        {
                            case '"':
                                continue;
                            case '{':
                                continue;
                            case '}':
                                continue;
                        }

                        if (ch == ':' || ch == '\n' || ch == '\r' || ch == ',' || ch == '[' || ch == ']')
                        {
                            continue;
                        }
                    }

                    // The opening quote of a string makes the count odd, so it reaches this check
                    // and is dropped as well. An escaped quote keeps both the backslash and the
                    // quote.
                    if (ch == '"' && json[i - 1] != '\\')
                    {
                        continue;
                    }

                    builder.Append(ch);
                }
            }

            return builder.ToString();
        }

        /// <summary>
        /// Translate language
        /// </summary>
        /// <param name="languageKey"></param>
        /// <returns></returns>
        public static string Translate(string languageKey)
        {
            const string prefix = @"/Commerce/Checkout/Genoapay/";

            string result;
            // The key is looked up under the prefix, so a key X reads
            // /Commerce/Checkout/Genoapay/X.
            var found = ServiceLocator.Current.GetInstance<Framework.Localization.LocalizationService>().TryGetString(prefix + languageKey, out result);

            // When no text is found, the raw key is returned, so a missing translation shows the
            // key instead of failing.
            if (found == false)
            {
                return languageKey;
            }
            return result;
        }

        /// <summary>
        /// GetGenoapayPaymentMethod
        /// </summary>
        /// <returns></returns>
        public static PaymentMethodDto GetGenoapayPaymentMethod()
        {
            // Looks up the fixed Genoapay system name in the current site language.
            return PaymentManager.GetPaymentMethodBySystemName(GenopayConstants.GenoapaySystemName, SiteContext.Current.LanguageName);
        }

        /// <summary>
        /// GetLatitudepayPaymentMethod
        /// </summary>
        /// <returns></returns>
        public static PaymentMethodDto GetLatitudepayPaymentMethod()
        {
            return PaymentManager.GetPaymentMethodBySystemName(GenopayConstants.LatitudepaySystemName, SiteContext.Current.LanguageName);
        }

        /// <summary>
        /// Wrapper for PaymentManager.GetPaymentMethodBySystemName. Uses current SiteContext.Current.LanguageName.
        /// </summary>
        /// <param name="systemName"></param>
        /// <returns></returns>
        public static PaymentMethodDto GetGenoapayPaymentMethodBySystemName(string systemName)
        {
            // Null, empty and whitespace-only names all throw before any lookup.
            if (string.IsNullOrWhiteSpace(systemName))
            {
                throw new ArgumentNullException("systemName");
            }

            return PaymentManager.GetPaymentMethodBySystemName(systemName, SiteContext.Current.LanguageName);
        }

        /// <summary>
        /// GetPaymentMethods
        /// </summary>
        /// <param name="market"></param>
        /// <returns></returns>
        public static PaymentMethodDto GetPaymentMethods(IMarket market = null)
        {
            // Without a market, every payment method for the language is read; with a market, only
            // that market's methods are read.
            if (market == null)
            {
                return PaymentManager.GetPaymentMethods(SiteContext.Current.LanguageName);
            }

            return PaymentManager.GetPaymentMethodsByMarket(market.MarketId.Value, SiteContext.Current.LanguageName);
        }

        /// <summary>
        /// GetSettings
        /// </summary>
        /// <param name="market"></param>
        /// <returns></returns>
        public static IDictionary<string, string> GetSettings(IMarket market)
        {
            var paymentMethodDto = GetPaymentMethods(market);
            if (paymentMethodDto == null)
            {
                return null;
            }

            // Only the first payment method row of the result is used.
            var paymentMethodRow = paymentMethodDto.PaymentMethod.FirstOrDefault();
            if (paymentMethodRow == null)
            {
                return null;
            }

            // These parameter rows are the settings that the dictionary is built from.
            var settings = paymentMethodRow.GetPaymentMethodParameterRows();
            if (settings == null)
            {
                return null;
            }

            // Parameter names become the keys; two rows with the same name make ToDictionary
            // throw.
            return settings.ToDictionary(row => row.Parameter, row => row.Value);
        }

        /// <summary>
        /// GetSettings
        /// </summary>
        /// <param name="systemName"></param>
        /// <returns></returns>
        public static IDictionary<string, string> GetSettings(string systemName)
        {
            // Same steps as the market overload, but for one method found by system name; a blank
            // name throws here.
            var paymentMethodDto = GetGenoapayPaymentMethodBySystemName(systemName);
            if (paymentMethodDto == null)
            {
                return null;
            }

            var paymentMethodRow = paymentMethodDto.PaymentMethod.FirstOrDefault();
            if (paymentMethodRow == null)
            {
                return null;
            }

            var settings = paymentMethodRow.GetPaymentMethodParameterRows();
            if (settings == null)
            {
                return null;
            }

            return settings.ToDictionary(row => row.Parameter, row => row.Value);
        }
        
        /// <summary>
        /// GetPaymentMethodIdBySystemName
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public static Guid GetPaymentMethodIdBySystemName(string name)
        {
            var dto = PaymentManager.GetPaymentMethodBySystemName(name, SiteContext.Current.LanguageName);
            // Takes the first row of the result and returns Guid.Empty when there is none.
            var paymentMethodRow = dto.PaymentMethod.FirstOrDefault();

            if (paymentMethodRow == null)
            {
                return Guid.Empty;
            }

            return paymentMethodRow.PaymentMethodId;
        }

        /// <summary>
        /// GetGenoapayPaymentMethodId
        /// </summary>
        /// <returns></returns>
        public static Guid GetGenoapayPaymentMethodId()
        {
            var dto = GetGenoapayPaymentMethod();
            // Same as the lookup by name, but fixed to the Genoapay system name.
            var paymentMethodRow = dto.PaymentMethod.FirstOrDefault();

            if (paymentMethodRow == null)
            {
                return Guid.Empty;
            }

            return paymentMethodRow.PaymentMethodId;
        }

        /// <summary>
        /// Get parameter row
        /// </summary>
        /// <param name="paymentMethodDto"></param>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        public static PaymentMethodDto.PaymentMethodParameterRow GetParameterByName(PaymentMethodDto paymentMethodDto, string parameterName)
        {
            // Filters the parameter table with a DataTable expression. Single quotes in the name
            // are doubled so the name stays inside the quoted literal: it's becomes 'it''s'. The
            // matching rows are then cast to the typed row array.
            PaymentMethodDto.PaymentMethodParameterRow[] findRows = (PaymentMethodDto.PaymentMethodParameterRow[])paymentMethodDto.PaymentMethodParameter.Select(String.Format("Parameter = '{0}'", parameterName?.Replace("'", "''")));
            // No match gives null; otherwise the first match is returned.
            if (findRows.Length == 0)
                return null;
            else
                return findRows[0];
        }
    }
}
