/*
 * Shows info, error, success and warning pop-ups through a ToastNotifications Notifier that is
 * configured once, at construction.
 */
using System;
using System.Composition;
using System.Windows;
using Common.Interfaces;
using ToastNotifications;
using ToastNotifications.Lifetime;
using ToastNotifications.Messages;
using ToastNotifications.Position;

namespace Common.Services
{
    [Export(typeof(INotificationService))]
    [Shared]
    public  class ToastService : BaseService, INotificationService
    {
        private readonly Notifier _toaster;

        [ImportingConstructor]
        public ToastService()
        {
            // Toasts stack at the main window's bottom-right corner, 10 pixels in, each lasting
            // three seconds with at most five on screen, and run on the application dispatcher.
            // The main window must already exist when this service is built.
            _toaster = new Notifier(cfg =>
            {
                cfg.PositionProvider = new WindowPositionProvider(parentWindow: Application.Current.MainWindow, corner: Corner.BottomRight, offsetX: 10, offsetY: 10);
                cfg.LifetimeSupervisor = new TimeAndCountBasedLifetimeSupervisor(notificationLifetime: TimeSpan.FromSeconds(3), maximumNotificationCount: MaximumNotificationCount.FromCount(5));
                cfg.Dispatcher = Application.Current.Dispatcher;
            });
        }

        public void NotifyInfo(string message)
        {
            _toaster.ShowInformation(message);
        }

        public void NotifyFail(string message)
        {
            _toaster.ShowError(message);
        }

        public void NotifySuccess(string message)
        {
            _toaster.ShowSuccess(message);
        }

        public void NotifyWarning(string message)
        {
            _toaster.ShowWarning(message);
        }
    }
}
