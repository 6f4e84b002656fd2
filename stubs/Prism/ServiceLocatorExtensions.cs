/*
 * Stand-in for Prism's TryResolve extension on CommonServiceLocator (Prism is not served here).
 */
namespace CommonServiceLocator
{
    public static class ServiceLocatorExtensions
    {
        public static T TryResolve<T>(this IServiceLocator locator) where T : class
        {
            try
            {
                return locator.GetInstance<T>();
            }
            catch (ActivationException)
            {
                return null;
            }
        }
    }
}
