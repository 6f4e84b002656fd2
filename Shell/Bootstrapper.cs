using System;
using System.Collections.Generic;
using System.Composition.Hosting;
using CommonServiceLocator;
using Prism.Events;

namespace Shell
{
    /// <summary>
    /// Composes the services: a MEF container over the given parts with one event aggregator, made
    /// the provider of ServiceLocator.Current, through which every service finds the others.
    /// </summary>
    public static class Bootstrapper
    {
        public static CompositionHost Compose(ContainerConfiguration configuration)
        {
            var host = configuration.WithExport<IEventAggregator>(new EventAggregator()).CreateContainer();
            var locator = new CompositionServiceLocator(host);
            ServiceLocator.SetLocatorProvider(() => locator);
            return host;
        }
    }

    public class CompositionServiceLocator : ServiceLocatorImplBase
    {
        private readonly CompositionHost _host;

        public CompositionServiceLocator(CompositionHost host)
        {
            _host = host;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _host.GetExport(serviceType, key);
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _host.GetExports(serviceType);
        }
    }
}
