using Common.Interfaces;
using Common.Properties;
using Common.Views;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Composition;
using System.Windows;
using System.Windows.Threading;

namespace Common.Services
{
    [Export(typeof(IErrorHandlerService))]
    [Shared]
    /* Listens for different errors to handle and can also display error. */
    public class ErrorHandlerService : BaseService, IErrorHandlerService
    {
        private readonly INotificationService _toastService;
        private readonly DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Restarted by every DisplayError call, so it fires 15 seconds after the last packet error
        /// in a run.
        /// </summary>
        private readonly DispatcherTimer _timerCompleteRequest = new DispatcherTimer(); // Can be used for server inactive.
        private readonly List<Type> _serviceErrors = new List<Type>();
        /// <summary>
        /// Counts packet-error toasts since the last reset; static, so every instance shares it.
        /// </summary>
        private static int _msgCount;

        [ImportingConstructor]
        public ErrorHandlerService()
        {
            _toastService = _serviceLocator.GetService<INotificationService>();

            // The timeout setting is read as minutes and reapplied when ServerTimeoutModified is
            // published.
            _timer.Interval = TimeSpan.FromMinutes(_storage.GetServerTimeout());
            _timer.Tick += (s, e) =>
            {
                DisplayMessage((Resources.msg_error_occured, Resources.msg_error_server_unresponsive, ""));
                // The timer is stopped before CompletedRequest is published, so the watchdog fires
                // once per pending request instead of repeating.
                _eventService.GetEvent<ServerUnresponsive>().Publish();
                _timer.Stop();
                _eventService.GetEvent<CompletedRequest>().Publish();
            };

            _timerCompleteRequest.Interval = TimeSpan.FromSeconds(15);
            _timerCompleteRequest.Tick += (s, e) =>
            {
                _msgCount = 0;
                _timerCompleteRequest.Stop();
                _storage.SetIsMissing(false);
                _eventService.GetEvent<CompletedRequest>().Publish();
            };

            SubscribeToErrorEvents();
        }

        private void SubscribeToErrorEvents()
        {
            _eventService.GetEvent<SocketServiceReconnecting>().Subscribe(() =>
            {
                _timer.Stop();
            });
            _eventService.GetEvent<SocketServiceConnected>().Subscribe((conn_type) =>
            {
                _timer.Stop();
            });

            _eventService.GetEvent<DataPacketError>().Subscribe(DisplayError);
            _eventService.GetEvent<PendingRequest>().Subscribe((seq) =>
            {
                _timer.Start();
            });
            _eventService.GetEvent<StreamError>().Subscribe(() =>
            {
                DisplayMessage((Resources.msg_error_occured, Resources.msg_error_server_error, ""));
            });
            _eventService.GetEvent<WarnUser>().Subscribe((s) =>
            {
                DisplayMessage(s);
            });

            // When storage still reports missing info, the counter and the 15-second timer are
            // left running, so the toast limit holds until that timer fires.
            _eventService.GetEvent<CompletedRequest>().Subscribe(()=> {
                _timer.Stop();
                if (!_storage.IsMissingInfo())
                {
                    _msgCount = 0;
                    _timerCompleteRequest.Stop(); // Used to find server errors.
                }
            });

            _eventService.GetEvent<PlaybackError>().Subscribe(() =>
            {
                DisplayMessage((Resources.msg_error_occured, Resources.msg_error_playback_error, Resources.msg_error_try_again));
            });

            _eventService.GetEvent<ServerTimeoutModified>().Subscribe(() =>
            {
                _timer.Interval = TimeSpan.FromMinutes(_storage.GetServerTimeout());
            });

            /* Global Error Handling. */
            AppDomain.CurrentDomain.UnhandledException += ExceptionHandler;
        }

        /// <summary>
        /// Hooked to the AppDomain, so every unhandled exception in the process produces this modal
        /// dialog.
        /// </summary>
        private void ExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // We can display. A successful program shouldn't have unhandled exceptions.
            DisplayMessage((Resources.msg_error_occured, Resources.msg_error_unexpected_error, Resources.msg_contact_provider));
        }

        /// <summary>
        /// Dispatcher.Invoke is synchronous and ShowDialog is modal, so the calling thread blocks
        /// until the user closes the dialog.
        /// </summary>
        public void DisplayMessage((string title, string error, string action) obj)
        {
            _timer.Stop();
            Application.Current.Dispatcher.Invoke(() =>
            {
                var view = new ErrorView();
                view.title.Text = obj.title;
                view.error.Text = obj.error;
                view.action.Text = obj.action;
                view.ShowDialog();
            });
        }

        public void DisplayError()
        {
            _timer.Stop();
            _timerCompleteRequest.Stop();
            _timerCompleteRequest.Start();
            // The post-increment lets counts 0 through 4 pass, so at most five toasts appear
            // between resets; the sixth error sees 5 and stays silent.
            if (_msgCount++ < 5)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    _toastService.NotifyWarning(Resources.msg_error_try_again);
                });
            }
        }

        public void DisplayNoData()
        {
            _timer.Stop();
            _toastService.NotifyWarning(Resources.msg_error_no_data);
        }

        /// <summary>
        /// Same as DisplayNoData, but the toast is marshalled onto the UI thread, so it can be
        /// called from a background thread.
        /// </summary>
        public void NoDataError()
        {
            _timer.Stop();
            Application.Current.Dispatcher.Invoke(() =>
            {
                _toastService.NotifyWarning(Resources.msg_error_no_data);
            });
        }

        public void HandleStartStreamError(FailReason reason)
        {
            // Unlike DisplayMessage, this uses a non-modal window and fills only the error text.
            Application.Current.Dispatcher.Invoke(() =>
            {
                var view = new ErrorView();
                view.error.Text = "No Stream Started: " + reason.ToString();
                view.Show();
            });
        }

        public bool HasServiceError(Type t)
        {
            if (_serviceErrors.Contains(t))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// No duplicate check, so a type can appear more than once; HasServiceError only tests
        /// presence.
        /// </summary>
        public void AddServiceError(Type t)
        {
            _serviceErrors.Add(t);
        }

        public List<Type> GetErrors()
        {
            // Returns the live list itself, so callers see later additions and can change it.
            return _serviceErrors;
        }
    }
}
