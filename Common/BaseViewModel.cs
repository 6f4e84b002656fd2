/*
 * Base for view models: the constructor resolves the event aggregator, the storage and the error
 * handler through the global service locator, creates a logger named after the concrete type, and
 * then calls SubscribeToEvents. Commands are left to each subclass, which calls InitializeCommands
 * itself.
 */
using Common.Interfaces;
using Common.Models;
using CommonServiceLocator;
using log4net;
using Prism.Events;
using Prism.Mvvm;

namespace Common
{
    /// <summary>
    /// Gives every view model the services of BaseService and the error handler, and subscribes it
    /// to its events on construction.
    /// </summary>
    public abstract class BaseViewModel : BindableBase
    {
        protected readonly BasicServiceLocator _serviceLocator;
        protected readonly IEventAggregator _eventService;
        protected readonly IStorageService _storage;
        protected readonly IErrorHandlerService _errorHandler;
        protected readonly ILog _logger;

        protected BaseViewModel()
        {
            _serviceLocator = new BasicServiceLocator();
            _eventService = ServiceLocator.Current.TryResolve<IEventAggregator>();
            _storage = ServiceLocator.Current.TryResolve<IStorageService>();
            _errorHandler = ServiceLocator.Current.TryResolve<IErrorHandlerService>();
            _logger = LogManager.GetLogger(GetType());
            // This virtual call runs inside the base constructor, before the derived constructor
            // body. An override may only use these fields and the subclass's field initializers,
            // because anything set in the derived constructor is not there yet.
            SubscribeToEvents();
        }

        protected abstract void InitializeCommands();

        protected abstract void SubscribeToEvents();
    }
}
