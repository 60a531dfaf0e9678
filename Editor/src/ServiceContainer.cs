using System;
using System.Collections.Generic;

namespace Editor
{
    public class ServiceContainer : IServiceProvider
    {
        /// <summary>
        /// Adds a new service to the collection.
        /// </summary>
        public void AddService<T>(T service)
        {
            // Keyed by the static type T, not the runtime type. Dictionary.Add throws if a service
            // for T is already registered.
            services.Add(typeof(T), service);
        }


        /// <summary>
        /// Looks up the specified service.
        /// </summary>
        public object GetService(Type serviceType)
        {
            object service;
            // An unregistered type yields null rather than throwing.
            services.TryGetValue(serviceType, out service);

            return service;
        }

        // Store the services in a dictionary.
        Dictionary<Type, object> services = new Dictionary<Type, object>();
    }
}
