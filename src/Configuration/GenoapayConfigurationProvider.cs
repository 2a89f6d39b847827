/*
 * Builds a GenoapayConfiguration from the parameter rows of a stored payment method. Each Create
 * overload first fills the fields _paymentMethodDto and _settings, then reads seven named
 * parameters out of _settings. Those values stay in the fields until the next call replaces them.
 * One overload takes the method from Utils.GetGenoapayPaymentMethod or uses settings the caller
 * supplies; the other looks the method up by its SystemKeyword. A missing method, parameter row
 * set or key yields an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Contracts;
using Mediachase.Commerce.Orders;
using Mediachase.Commerce.Orders.Dto;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.Configuration
{
    /// <seealso cref="IGenoapayConfigurationProvider" />
    public class GenoapayConfigurationProvider : IGenoapayConfigurationProvider
    {
        /// <summary>
        /// Must be set before GetSettings runs, since GetSettings reads it.
        /// </summary>
        private PaymentMethodDto _paymentMethodDto;
        private IDictionary<string, string> _settings;

        /// <summary>
        /// Creates the specified settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public virtual IGenoapayConfiguration Create(IDictionary<string, string> settings = null)
        {
            // The method is loaded even when settings are supplied, though its rows are then not
            // read.
            _paymentMethodDto = Utils.GetGenoapayPaymentMethod();
            // Stored settings are used only when the caller passes null.
            _settings = settings ?? GetSettings();

            return new GenoapayConfiguration(
                GetParameterValue(GenopayConstants.ClientIdParameter),
                GetParameterValue(GenopayConstants.ClientSecretParameter),
                GetParameterValue(GenopayConstants.SuccessUrlParameter),
                GetParameterValue(GenopayConstants.FailUrlParameter),
                GetParameterValue(GenopayConstants.CallbackUrlParameter),
                GetParameterValue(GenopayConstants.APIBaseUrlParameter),
                GetParameterValue(GenopayConstants.PaymentTypeParameter));
        }

        private IDictionary<string, string> GetSettings()
        {
            // Only the first payment method row in the DTO is read.
            var genoapay = _paymentMethodDto.PaymentMethod.FirstOrDefault();
            if (genoapay == null)
            {
                return null;
            }

            var settings = genoapay.GetPaymentMethodParameterRows();
            if (settings == null)
            {
                return null;
            }
            // Keys are the parameter names; duplicate names would make ToDictionary throw.
            return settings.ToDictionary(row => row.Parameter, row => row.Value);
        }

        private string GetParameterValue(string parameterName)
        {
            string parameterValue;
            // For example, settings without "FailUrlParameter" give FailUrl an empty string, and
            // IsValid then returns false.
            if (_settings == null || !_settings.TryGetValue(parameterName, out parameterValue))
            {
                return string.Empty;
            }

            return parameterValue;
        }

        /// <inheritdoc />
        public IGenoapayConfiguration Create(BasePaymentMethod paymentMethod)
        {
            // The keyword selects which stored method's parameters are read, so "Latitudepay" and
            // "Genoapay" yield different settings.
            _paymentMethodDto = Utils.GetGenoapayPaymentMethodBySystemName(paymentMethod.SystemKeyword);
            _settings = GetSettings();

            return new GenoapayConfiguration(
                GetParameterValue(GenopayConstants.ClientIdParameter),
                GetParameterValue(GenopayConstants.ClientSecretParameter),
                GetParameterValue(GenopayConstants.SuccessUrlParameter),
                GetParameterValue(GenopayConstants.FailUrlParameter),
                GetParameterValue(GenopayConstants.CallbackUrlParameter),
                GetParameterValue(GenopayConstants.APIBaseUrlParameter),
                GetParameterValue(GenopayConstants.PaymentTypeParameter));
        }
    }
}
