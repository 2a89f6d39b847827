/*
 * Registers this package's services with the container at site start. The module dependency means
 * Commerce's own initialization, including its default order number generator, is configured
 * before these registrations run.
 */
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Configuration;
using EPiServer.Business.Commerce.Payment.Genoapay.SDK.Contracts;
using EPiServer.Commerce.Order;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.ServiceLocation;
using Mediachase.Commerce.Initialization;

namespace EPiServer.Business.Commerce.Payment.Genoapay.SDK.InitializationModules
{
    /// <summary>
    /// Genoapay InitializationModule, this is triggered when site starts.
    /// </summary>
    [InitializableModule]
    [ModuleDependency(typeof(CommerceInitialization))]
    public class GenoapayInitialization : IConfigurableModule
    {
        /// <summary>
        /// Configure container
        /// </summary>
        /// <param name="context"></param>
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            // One checkout processor per container scope.
            context.Services.AddScoped<IGenoapayCheckoutProcessor, GenoapayCheckoutProcessorImpl>();
            // A single configuration provider for the whole application, which the payment
            // service's Create methods resolve.
            context.Services.AddSingleton<IGenoapayConfigurationProvider, GenoapayConfigurationProvider>();

            // Replaces the registered order number generator with the decorator, which receives
            // the original and delegates to it for new numbers; without this, the number stored on
            // the cart is never reused.
            context.Services.Intercept<IOrderNumberGenerator>((locator, defaultService) => new OrderNumberGeneratorDecorator(defaultService));
        }

        /// <summary>
        /// Initialize
        /// </summary>
        /// <param name="context"></param>
        public void Initialize(InitializationEngine context)
        {
        }

        /// <summary>
        /// Uninitialize
        /// </summary>
        /// <param name="context"></param>
        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}
