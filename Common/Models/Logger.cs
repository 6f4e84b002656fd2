/*
 * Base class whose protected constructor configures log4net from the application configuration and
 * gives subclasses a shared static ILog.
 */
using log4net;
using System.Reflection;

namespace Common.Models
{
    public class Logger
    {
        protected static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly bool _init;

        protected Logger()
        {
            Initialize();
            _init = true;
        }

        private void Initialize()
        {
            // _init is always false when Initialize runs, because only the constructor calls it
            // and sets the flag afterward, so configuration happens on every construction.
            if (!_init)
            {
                log4net.Config.XmlConfigurator.Configure();
            }
        }
    }
}
