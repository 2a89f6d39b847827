// Stand-in for the Commerce host, written from this plug-in's calls: the initialization
// engine that the site runs at start, and the host's own modules.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using EPiServer.Commerce.Order;
using EPiServer.Commerce.Order.Internal;
using EPiServer.Framework;
using EPiServer.Framework.Initialization;
using EPiServer.Framework.Localization;
using EPiServer.ServiceLocation;

namespace EPiServer.Framework
{
    [AttributeUsage(AttributeTargets.Class)]
    public class InitializableModuleAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(params Type[] dependencies)
        {
            Dependencies = dependencies;
        }

        public Type[] Dependencies { get; }
    }
}

namespace EPiServer.Framework.Initialization
{
    public interface IInitializableModule
    {
        void Initialize(InitializationEngine context);
        void Uninitialize(InitializationEngine context);
    }

    public interface IConfigurableModule : IInitializableModule
    {
        void ConfigureContainer(ServiceConfigurationContext context);
    }

    /// <summary>
    /// Finds the [InitializableModule] classes of the given assemblies, orders them so that each
    /// runs after its [ModuleDependency] modules, configures the container, registers the
    /// [ServiceConfiguration] classes and then initializes every module.
    /// </summary>
    public class InitializationEngine
    {
        private readonly IEnumerable<Assembly> _assemblies;

        public InitializationEngine(IEnumerable<Assembly> assemblies)
        {
            _assemblies = assemblies.Distinct().ToList();
        }

        public void Initialize()
        {
            var types = _assemblies.SelectMany(a => a.GetTypes()).ToList();
            var moduleTypes = types.Where(t => t.GetCustomAttribute<InitializableModuleAttribute>() != null
                                               && typeof(IInitializableModule).IsAssignableFrom(t)).ToList();
            var ordered = new List<Type>();
            foreach (var type in moduleTypes)
            {
                AddInOrder(type, moduleTypes, ordered, new HashSet<Type>());
            }
            var modules = ordered.Select(t => (IInitializableModule)Activator.CreateInstance(t)).ToList();

            var services = new ServiceCollection();
            var context = new ServiceConfigurationContext(services);
            foreach (var module in modules.OfType<IConfigurableModule>())
            {
                module.ConfigureContainer(context);
            }
            foreach (var type in types)
            {
                foreach (var attribute in type.GetCustomAttributes<ServiceConfigurationAttribute>())
                {
                    // Every [ServiceConfiguration] class is registered as transient here, whatever
                    // lifecycle its attribute asks for. EPiServer honours the attribute's
                    // Lifecycle.
                    services.Add(attribute.ServiceType, type, ServiceLifetime.Transient);
                }
            }
            ServiceLocator.SetLocator(services);

            // Modules are initialized once and this engine has no shutdown step. EPiServer's
            // engine calls each module's Uninitialize when the site stops.
            foreach (var module in modules)
            {
                module.Initialize(this);
            }
        }

        private static void AddInOrder(Type type, List<Type> moduleTypes, List<Type> ordered, HashSet<Type> visiting)
        {
            if (ordered.Contains(type) || !visiting.Add(type))
            {
                return;
            }
            foreach (var dependency in type.GetCustomAttributes<ModuleDependencyAttribute>().SelectMany(d => d.Dependencies))
            {
                if (moduleTypes.Contains(dependency))
                {
                    AddInOrder(dependency, moduleTypes, ordered, visiting);
                }
            }
            ordered.Add(type);
        }
    }
}

namespace EPiServer.Web
{
    /// <summary>
    /// The host's web module; site modules that depend on it run after Commerce is configured.
    /// </summary>
    [InitializableModule]
    [ModuleDependency(typeof(Mediachase.Commerce.Initialization.CommerceInitialization))]
    public class InitializationModule : IInitializableModule
    {
        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}

namespace Mediachase.Commerce.Initialization
{
    /// <summary>
    /// Registers the host's default Commerce services.
    /// </summary>
    [InitializableModule]
    public class CommerceInitialization : IConfigurableModule
    {
        public void ConfigureContainer(ServiceConfigurationContext context)
        {
            context.Services.AddSingleton<IOrderRepository, InMemoryOrderRepository>();
            context.Services.AddSingleton<IOrderGroupFactory, DefaultOrderGroupFactory>();
            context.Services.AddSingleton<IOrderGroupCalculator, DefaultOrderGroupCalculator>();
            context.Services.AddSingleton<IOrderNumberGenerator, DefaultOrderNumberGenerator>();
            context.Services.AddSingleton<LocalizationService, LocalizationService>();
        }

        public void Initialize(InitializationEngine context)
        {
        }

        public void Uninitialize(InitializationEngine context)
        {
        }
    }
}
