// Stand-in for the Commerce host, written from this plug-in's calls: a small in-memory
// service container with scoped, singleton and transient lifetimes, interception and
// constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace EPiServer.ServiceLocation
{
    /// <summary>
    /// An in-memory container: each service type maps to a list of registrations, GetInstance
    /// resolves the last one and GetAllInstances resolves all of them in registration order.
    /// Resolve keeps a singleton on its registration under a lock and a scoped instance in the
    /// current request's Items, keyed by the registration. Implementations are built through their
    /// constructor with the most parameters, each parameter resolved from the container in turn.
    /// Intercept wraps only the registrations present when it is called.
    /// </summary>
    public interface IServiceLocator
    {
        T GetInstance<T>();
        object GetInstance(Type serviceType);
        IEnumerable<T> GetAllInstances<T>();
    }

    public static class ServiceLocator
    {
        public static IServiceLocator Current { get; private set; }

        public static void SetLocator(IServiceLocator locator)
        {
            Current = locator;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ServiceConfigurationAttribute : Attribute
    {
        public ServiceConfigurationAttribute(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; }
    }

    public class ServiceConfigurationContext
    {
        public ServiceConfigurationContext(ServiceCollection services)
        {
            Services = services;
        }

        public ServiceCollection Services { get; }
    }

    public enum ServiceLifetime { Transient, Scoped, Singleton }

    /// <summary>
    /// The registrations of the site. Scoped services live as long as the current HTTP request;
    /// outside a request each resolve creates a new instance.
    /// </summary>
    public class ServiceCollection : IServiceLocator
    {
        private class Registration
        {
            public ServiceLifetime Lifetime;
            public Func<IServiceLocator, object> Create;
            public object Instance;
        }

        private readonly Dictionary<Type, List<Registration>> _registrations = new Dictionary<Type, List<Registration>>();

        public ServiceCollection AddScoped<TService, TImplementation>() where TImplementation : TService
        {
            return Add(typeof(TService), typeof(TImplementation), ServiceLifetime.Scoped);
        }

        public ServiceCollection AddSingleton<TService, TImplementation>() where TImplementation : TService
        {
            return Add(typeof(TService), typeof(TImplementation), ServiceLifetime.Singleton);
        }

        public ServiceCollection Add(Type serviceType, Type implementationType, ServiceLifetime lifetime)
        {
            if (!_registrations.TryGetValue(serviceType, out var list))
            {
                _registrations[serviceType] = list = new List<Registration>();
            }
            list.Add(new Registration { Lifetime = lifetime, Create = locator => Construct(implementationType) });
            return this;
        }

        /// <summary>
        /// Wraps every registration of T: the interceptor receives what was registered before.
        /// </summary>
        public ServiceCollection Intercept<T>(Func<IServiceLocator, T, T> interceptor)
        {
            if (_registrations.TryGetValue(typeof(T), out var list))
            {
                foreach (var registration in list)
                {
                    var inner = registration.Create;
                    registration.Create = locator => interceptor(locator, (T)inner(locator));
                }
            }
            return this;
        }

        public T GetInstance<T>()
        {
            return (T)GetInstance(typeof(T));
        }

        public object GetInstance(Type serviceType)
        {
            if (!_registrations.TryGetValue(serviceType, out var list) || list.Count == 0)
            {
                throw new InvalidOperationException("No service registered for " + serviceType.FullName);
            }
            return Resolve(list[list.Count - 1]);
        }

        public IEnumerable<T> GetAllInstances<T>()
        {
            return _registrations.TryGetValue(typeof(T), out var list)
                ? list.Select(r => (T)Resolve(r)).ToList()
                : new List<T>();
        }

        private object Resolve(Registration registration)
        {
            switch (registration.Lifetime)
            {
                case ServiceLifetime.Singleton:
                    lock (registration)
                    {
                        return registration.Instance ?? (registration.Instance = registration.Create(this));
                    }
                case ServiceLifetime.Scoped when HttpContext.Current != null:
                    var items = HttpContext.Current.Items;
                    return items[registration] ?? (items[registration] = registration.Create(this));
                default:
                    return registration.Create(this);
            }
        }

        private object Construct(Type implementationType)
        {
            var constructor = implementationType.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length).First();
            var arguments = constructor.GetParameters().Select(p => GetInstance(p.ParameterType)).ToArray();
            return constructor.Invoke(arguments);
        }
    }
}
