/*
 * Abstract base for session view models that share one tab area. Each instance stores its view
 * code through SetViewCode. On every ViewActivated event it compares the broadcast code with that
 * stored code, then either becomes active and calls ShowData or becomes inactive and calls
 * HideData. Server responses from ResponseReceived reach the subclass's InternalHandleResponse
 * only while the instance is active. The bindable properties notify only on real changes, and
 * IsLoading also refreshes the busy-animation style.
 */
using Common;
using Common.Interfaces;
using Common.Models;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ParameterSelection.ViewModels
{
    public abstract class BaseSessionsViewModel: BaseViewModel
    {
        private string title;
        private UserControl view;
        private bool noSessions;
        private bool noSessionData;
        private int selectedView;
        private int index;
        private bool isActive;
        private Style loaderStyle;

        protected IRequestService RequestService;
        protected ResponsePacketHandler PacketHandler;
        protected Session SessionToPlay;

        /// <summary>
        /// Handle specific response in inherited view models
        /// </summary>
        /// <param name="packet"></param>
        protected abstract void InternalHandleResponse(ResponsePacket packet);
        protected abstract void HideData();
        protected abstract void ShowData();


        /// <summary>
        /// View's title/caption
        /// </summary>
        public string Title
        {
            get => title;
            set
            {
                // The comparison is ordinal, so a change in letter case alone still raises a
                // notification.
                if (string.Equals(title, value, StringComparison.Ordinal)) return;
                title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// View Instance
        /// </summary>
        public UserControl View
        {
            get => view;
            set
            {
                // View and LoaderStyle use object equality, so assigning the same instance again
                // raises nothing.
                if (Equals(view, value)) return;
                view = value;
                RaisePropertyChanged(nameof(View));
            }
        }

        /// <summary>
        /// Flag for views wich require selecting a session to proceed
        /// </summary>
        public bool NoSessions
        {
            get => noSessions;
            set
            {
                if (noSessions == value) return;
                noSessions = value;
                RaisePropertyChanged(nameof(NoSessions));
            }
        }

        /// <summary>
        /// Flag if the session data is avaiable and yet not requested
        /// </summary>
        public bool NoSessionData
        {
            get => noSessionData;
            set
            {
                if (noSessionData == value) return;
                noSessionData = value;
                RaisePropertyChanged(nameof(NoSessionData));
            }
        }

        /// <summary>
        /// Current view code
        /// </summary>
        public int SelectedView
        {
            get => selectedView;
            set
            {
                if (selectedView == value) return;
                selectedView = value;
                RaisePropertyChanged(nameof(SelectedView));
            }
        }

        public int Index
        {
            get => index;
            set
            {
                if (index == value) return;
                index = value;
                RaisePropertyChanged(nameof(Index));
            }
        }

        public bool IsActive
        {
            get => isActive;
            set
            {
                if (isActive == value) return;
                isActive = value;
                RaisePropertyChanged(nameof(IsActive));
            }
        }

        public Style LoaderStyle
        {
            get => loaderStyle;
            set
            {
                if (Equals(loaderStyle, value)) return;
                loaderStyle = value;
                RaisePropertyChanged(nameof(LoaderStyle));
            }
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value) return;
                // The busy style is looked up again whenever the value flips, whether to true or
                // to false. TryFindResource yields null when the application has no
                // "BusyAnimationStyle".
                SetProperty(ref _isLoading, value);
                LoaderStyle = (Style)Application.Current.TryFindResource("BusyAnimationStyle");
            }
        }

        private DelegateCommand _onSessionClickCommand;
        public DelegateCommand OnSessionClickCommand
        {
            get => _onSessionClickCommand;
            set
            {
                if (Equals(_onSessionClickCommand, value)) return;
                _onSessionClickCommand = value;
                RaisePropertyChanged(nameof(OnSessionClickCommand));
            }
        }

        protected BaseSessionsViewModel(string title, UserControl view)
        {
            View = view;
            Title = title;
            // The request service is resolved once here and passed to subclasses through the
            // protected field.
            RequestService = _serviceLocator.GetService<IRequestService>();
            PacketHandler = new ResponsePacketHandler();
            // Both flags start true, the same state that BaseHideData restores, so a new instance
            // begins with its data hidden.
            NoSessions = true;
            NoSessionData = true;
            SessionToPlay = new Session();
        }

        /// <summary>
        /// Executes on view selected event
        /// </summary>
        /// <param name="code"></param>
        public void SetViewCode(int code)
        {
            SelectedView = code;
        }

        /// <summary>
        /// Invokes inherited response handling method
        /// </summary>
        /// <param name="packet"></param>
        protected void HandleResponse(ResponsePacket packet)
        {
            // Packets that arrive while inactive are dropped, not queued. A view that becomes
            // active later sees only responses received after its activation.
            if (IsActive)
            {
                InternalHandleResponse(packet);
            }
        }

        /// <summary>
        /// Executes by the command passed into the Event Service on view selection.
        /// Inherited views may have specific activation signal (id)
        /// </summary>
        /// <param name="code"></param>
        protected void ActivateView(int code)
        {
            // Every instance receives every activation, so one broadcast shows the matching view
            // and hides the rest. For example, with SelectedView 2, code 2 calls ShowData and code
            // 3 calls HideData.
            if (SelectedView == code)
            {
                IsActive = true;
                ShowData();
            }
            else
            {
                IsActive = false;
                HideData();
            }
        }

        protected override void SubscribeToEvents()
        {
            // ActivateView compares against SelectedView, so SetViewCode should run before the
            // first ViewActivated event. Until then SelectedView is 0, and only code 0 activates
            // the instance.
            _eventService.GetEvent<ViewActivated>().Subscribe(ActivateView);
            _eventService.GetEvent<ResponseReceived>().Subscribe(HandleResponse);
        }

        protected void BaseHideData()
        {
            // Helper for subclasses' HideData. It restores both flags to their constructor values
            // and sets Index to -1, whereas a new instance starts with Index 0.
            NoSessions = true;
            NoSessionData = true;
            Index = -1;
        }
    }
}
