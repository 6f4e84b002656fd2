/*
 * Starts the client in a fixed order: configure logging, compose the container, create the
 * response service, start the socket, add the modules' views, then show the window. Closing the
 * window publishes WindowClosed on the container's event aggregator before the socket shuts down.
 */
using System.Composition.Hosting;
using System.Windows;
using Common;
using Common.Interfaces;
using Common.Services;
using ParameterSelection;
using ParameterSelection.Services;
using Player;
using Player.Services;
using Prism.Events;
using Prism.Regions;

namespace Shell
{
    /// <summary>
    /// The start: shows the main window, composes the services, connects and lets the modules add
    /// their views.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            log4net.Config.XmlConfigurator.Configure();
            // The window is built before the modules run because the region manager used here can
            // only fill regions whose RegionName has already been set on a control.
            var window = new MainWindow();
            MainWindow = window;
            var host = Bootstrapper.Compose(new ContainerConfiguration().WithAssemblies(new[]
            {
                typeof(BaseService).Assembly, typeof(RequestService).Assembly, typeof(PlayerService).Assembly
            }));
            // The result is dropped; the call only makes the container create a response service
            // before the socket starts.
            host.GetExport<IResponseService>();
            var socket = host.GetExport<ISocketService>();
            socket.StartService();
            var regionManager = new RegionManager();
            new ParameterSelectionModule(regionManager).Initialize();
            new PlayerModule(regionManager).Initialize();
            window.Closed += (s, args) =>
            {
                host.GetExport<IEventAggregator>().GetEvent<WindowClosed>().Publish();
                socket.ShutdownService();
            };
            window.Show();
        }
    }
}
