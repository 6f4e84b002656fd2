/*
 * Wraps the global service locator so callers can resolve services by type. A type that cannot be
 * resolved is logged and reported, and the caller gets null back instead of an exception.
 */
using CommonServiceLocator;
using log4net.Config;
using Common.Interfaces;

namespace Common.Models
{
    public class BasicServiceLocator
    {
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public BasicServiceLocator()
        {
            // Loads log4net settings from the application configuration every time an instance is
            // built.
            XmlConfigurator.Configure();
        }

        public T GetService<T>() where T : class
        {
            var resolvedService = ServiceLocator.Current.TryResolve<T>();
            if(resolvedService != null) return resolvedService;

            // On a failed resolve, the type's full name is logged and then passed to the error
            // handler service, which is resolved through the same locator.
            Logger.Error("Failed to resolve service: " + typeof(T).FullName);
            var errorHandler = ServiceLocator.Current.TryResolve<IErrorHandlerService>();
            errorHandler.AddServiceError(typeof(T));
            return null;
        }
    }
}
