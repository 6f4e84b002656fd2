/*
 * Base for services: the constructor resolves the event aggregator and the storage through the
 * global service locator and creates a logger named after the concrete type. A subclass can use
 * them in its own constructor.
 */
using Common.Interfaces;
using Common.Models;
using CommonServiceLocator;
using log4net;
using Prism.Events;

namespace Common.Services
{
    /// <summary>
    /// Gives every service the locator, the event aggregator, the storage and a logger.
    /// </summary>
    public abstract class BaseService
    {
        protected readonly BasicServiceLocator _serviceLocator;
        protected readonly IEventAggregator _eventService;
        protected readonly IStorageService _storage;
        protected readonly ILog _logger;

        protected BaseService()
        {
            _serviceLocator = new BasicServiceLocator();
            _eventService = ServiceLocator.Current.TryResolve<IEventAggregator>();
            _storage = ServiceLocator.Current.TryResolve<IStorageService>();
            _logger = LogManager.GetLogger(GetType());
        }
    }
}
