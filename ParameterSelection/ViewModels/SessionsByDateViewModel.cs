/*
 * Finds sessions by a date and hour span or by user, filters them by priority and type, opens the
 * chosen one for the player, and exports the span's report into a CSV file in the audio folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Data;
using Common;
using TypeConverter = Common.Converters.TypeConverter;
using Common.Interfaces;
using Common.Models;
using Common.Properties;
using CommonServiceLocator;
using ParameterSelection.Views;
using Prism.Commands;

namespace ParameterSelection.ViewModels
{
    /// <summary>
    /// The sessions-by-date tab. Searches go out through RequestService, and replies come back in
    /// InternalHandleResponse, which stores the results and refills the filtered list, or collects
    /// export chunks until the last one and then writes the CSV.
    /// </summary>
    public class SessionsByDateViewModel : BaseSessionsViewModel
    {
        /// <summary>
        /// Backing list for the Sessions view, cleared and refilled from storage by ShowData.
        /// </summary>
        private readonly ObservableCollection<BasicSessionInfo> _sessions = new ObservableCollection<BasicSessionInfo>();
        /// <summary>
        /// Collects the burst rows of every export chunk until the last chunk arrives.
        /// </summary>
        private readonly List<ExportedBurstInfo> _exported = new List<ExportedBurstInfo>();
        private ObservableCollection<User> _users = new ObservableCollection<User>();
        /// <summary>
        /// The default search covers today from 00:00 to 23:00, local time.
        /// </summary>
        private DateTime? _selectedDate = DateTime.Today;
        private string _startHour = "00:00";
        private string _endHour = "23:00";
        private User _selectedUser;
        private BasicSessionInfo _selectedSession;
        private SESSION_PRIORITY _selectedPriority = SESSION_PRIORITY.ANY;
        private SESSION_TYPE _selectedType = SESSION_TYPE.ANY;
        private bool _isExportVisible;
        private bool _isExporting;
        private double _exportProgress;

        public ICollectionView Sessions { get; }
        /// <summary>
        /// Enum.GetValues lists the values in order, so ANY, the "no filter" value, is first.
        /// </summary>
        public SESSION_PRIORITY[] Priorities { get; } = (SESSION_PRIORITY[])Enum.GetValues(typeof(SESSION_PRIORITY));
        public SESSION_TYPE[] Types { get; } = (SESSION_TYPE[])Enum.GetValues(typeof(SESSION_TYPE));

        public DelegateCommand SearchRangeCommand { get; private set; }
        public DelegateCommand Last3HoursCommand { get; private set; }
        public DelegateCommand Last8HoursCommand { get; private set; }
        public DelegateCommand SyncUsersCommand { get; private set; }
        public DelegateCommand ExportReportCommand { get; private set; }
        public DelegateCommand CancelExportCommand { get; private set; }

        public ObservableCollection<User> Users
        {
            get => _users;
            set => SetProperty(ref _users, value);
        }

        public DateTime? SelectedDate
        {
            get => _selectedDate;
            set => SetProperty(ref _selectedDate, value);
        }

        public string StartHour
        {
            get => _startHour;
            set => SetProperty(ref _startHour, value);
        }

        public string EndHour
        {
            get => _endHour;
            set => SetProperty(ref _endHour, value);
        }

        /// <summary>
        /// Choosing a user asks for that user's sessions over the chosen span.
        /// </summary>
        public User SelectedUser
        {
            get => _selectedUser;
            set
            {
                // Stops when the value is unchanged or cleared to null, so picking the same user
                // again sends nothing.
                if (!SetProperty(ref _selectedUser, value) || value == null) return;
                if (TryGetSpan(out var start, out var end))
                    RequestService.GetSessionsByUser(_storage.GetToken(), value.user_id, start, end);
            }
        }

        public BasicSessionInfo SelectedSession
        {
            get => _selectedSession;
            set => SetProperty(ref _selectedSession, value);
        }

        public SESSION_PRIORITY SelectedPriority
        {
            get => _selectedPriority;
            set
            {
                // Changing the filter only filters the stored sessions again; no new request is
                // sent.
                if (SetProperty(ref _selectedPriority, value)) ShowData();
            }
        }

        public SESSION_TYPE SelectedType
        {
            get => _selectedType;
            set
            {
                if (SetProperty(ref _selectedType, value)) ShowData();
            }
        }

        public bool IsExportVisible
        {
            get => _isExportVisible;
            set => SetProperty(ref _isExportVisible, value);
        }

        public bool IsExporting
        {
            get => _isExporting;
            set => SetProperty(ref _isExporting, value);
        }

        public double ExportProgress
        {
            get => _exportProgress;
            set => SetProperty(ref _exportProgress, value);
        }

        /// <summary>
        /// Resolved on each use. The export uses it with ?., so without a registered service
        /// nothing is shown.
        /// </summary>
        private INotificationService NotificationService => ServiceLocator.Current.TryResolve<INotificationService>();

        public SessionsByDateViewModel() : base(Resources.title_calendar_tab, new SessionsByDateView())
        {
            // The view binds to this view model, and Sessions wraps _sessions in the default
            // collection view that the view displays.
            View.DataContext = this;
            Sessions = CollectionViewSource.GetDefaultView(_sessions);
            // Called here rather than in the base class, and after Sessions is set. The base
            // constructor has already run SubscribeToEvents by this point.
            InitializeCommands();
        }

        protected sealed override void InitializeCommands()
        {
            SearchRangeCommand = new DelegateCommand(() =>
            {
                if (TryGetSpan(out var start, out var end))
                    RequestService.GetSessionsByDates(_storage.GetToken(), start, end);
            });
            Last3HoursCommand = new DelegateCommand(() => SearchLastHours(3));
            Last8HoursCommand = new DelegateCommand(() => SearchLastHours(8));
            SyncUsersCommand = new DelegateCommand(() => RequestService.GetAllUsers(_storage.GetToken()));
            // Builds SessionToPlay with an empty burst list before asking for its bursts. The
            // reply chunks are added to that object, and it is published once the last chunk
            // arrives.
            OnSessionClickCommand = new DelegateCommand(() =>
            {
                var session = SelectedSession;
                if (session == null) return;
                SessionToPlay = new Session
                {
                    SessionId = session.session_id,
                    ReceiverId = session.receiver_id,
                    SessionName = session.session_name,
                    TimeStart = session.time_start,
                    TimeEnd = session.time_end,
                    SessionType = session.session_type
                };
                RequestService.GetBurstsFromOneSessionRecord(_storage.GetToken(), session.session_id, session.session_type,
                    session.time_start, session.time_end, session.receiver_id);
            });
            ExportReportCommand = new DelegateCommand(() =>
            {
                // Clears the rows and progress of any earlier export before asking the server for
                // a new one.
                _exported.Clear();
                ExportProgress = 0;
                IsExporting = true;
                RequestService.ExportReportByDates(_storage.GetToken());
            });
            // Only publishes the cancel. The export ends when the server's CANCEL_EXPORT_REPORT
            // reply reaches the default case below.
            CancelExportCommand = new DelegateCommand(() => _eventService.GetEvent<CancelExportReport>().Publish());
        }

        protected override void SubscribeToEvents()
        {
            // The base subscriptions run first, then this tab's loader, export button and pending
            // request handlers.
            base.SubscribeToEvents();
            _eventService.GetEvent<SessionsLoaderVisibled>().Subscribe(visible => IsLoading = visible);
            _eventService.GetEvent<UpdateVisibilityExportButton>().Subscribe(visible => IsExportVisible = visible);
            // Any pending request shows the loader. InternalHandleResponse hides it when a last
            // chunk arrives.
            _eventService.GetEvent<PendingRequest>().Subscribe(sequence => IsLoading = true);
        }

        protected override void InternalHandleResponse(ResponsePacket packet)
        {
            // Runs on the UI thread, because it changes bound properties and collections.
            Application.Current.Dispatcher.Invoke(() =>
            {
                // The loader is hidden on the last chunk of any reply, including replies that end
                // in an error.
                if (packet.LastChunk()) IsLoading = false;
                switch (packet)
                {
                    // Cases are tried in order. An AllSessionsResponsePacket for GET_ALL_SESSIONS
                    // is the user list; any other one falls to the next case as a by-dates result.
                    case AllSessionsResponsePacket all when packet.command == APICommands.GET_ALL_SESSIONS:
                        if (PacketHandler.HandleErrors(all.status, null, null)) return;
                        _storage.SaveUsers(all.talkers, all.AddData());
                        // The user list is rebuilt from storage only once, after its last chunk.
                        if (all.LastChunk()) Users = new ObservableCollection<User>(_storage.GetUsers());
                        break;
                    case AllSessionsResponsePacket byDates:
                        SaveSessions(byDates.sessions, byDates);
                        break;
                    case UserSessionsResponsePacket byUser:
                        SaveSessions(byUser.sessions, byUser);
                        break;
                    case BurstsResponsePacket bursts when packet.command == APICommands.GET_ALL_BURSTS_SESSION:
                        if (PacketHandler.HandleErrors(bursts.status, null, null)) return;
                        SessionToPlay.FileName = bursts.filename;
                        // Chunks are appended in the order they arrive, and each chunk's speakers
                        // are added to the stored users.
                        SessionToPlay.Bursts.AddRange(bursts.bursts);
                        _storage.AddUsers(bursts.bursts);
                        if (bursts.LastChunk()) _eventService.GetEvent<SessionSelected>().Publish(SessionToPlay);
                        break;
                    case ExportReportByDatesResponsePacket report:
                        // A failed or error reply ends the export without writing a file.
                        if (report.RequestFailed() || report.RequestError())
                        {
                            FinishExport(false);
                            return;
                        }
                        _exported.AddRange(report.burst_info);
                        // Chunk 3 of 4 gives 75. Math.Max keeps a total of 0 from dividing by
                        // zero.
                        ExportProgress = 100.0 * report.current_chunk / Math.Max(1, report.total_chunk);
                        // Writes the collected rows once the last chunk is in. The write's result
                        // decides between the success and the failure notice.
                        if (report.LastChunk()) FinishExport(WriteReport());
                        break;
                    default:
                        // The server's acknowledgement of a cancelled export ends it as a failure.
                        if (packet.command == APICommands.CANCEL_EXPORT_REPORT) FinishExport(false);
                        break;
                }
            });
        }

        protected override void ShowData()
        {
            _sessions.Clear();
            // ANY in either filter matches every session; otherwise the session's value must be
            // equal to the chosen one.
            foreach (var session in _storage.GetAllSessions().Where(s =>
                         (SelectedPriority == SESSION_PRIORITY.ANY || s.session_priority == SelectedPriority) &&
                         (SelectedType == SESSION_TYPE.ANY || s.session_type == SelectedType)))
            {
                _sessions.Add(session);
            }
            // Both flags are true only when no stored session passes the filters.
            NoSessions = _sessions.Count == 0;
            NoSessionData = NoSessions;
        }

        protected override void HideData()
        {
            BaseHideData();
        }

        private void SaveSessions(List<BasicSessionInfo> sessions, ResponsePacket packet)
        {
            // An error status is handled by PacketHandler and nothing is stored or shown.
            if (PacketHandler.HandleErrors(packet.status, null, null)) return;
            _storage.SaveAllSessions(sessions, packet.AddData());
            _storage.SaveSessionInfo(sessions, packet.AddData());
            ShowData();
        }

        private void SearchLastHours(int hours)
        {
            var now = DateTimeOffset.Now;
            // Covers the last N hours up to now, whatever date is selected. For example, 3 asks
            // for now minus 10,800,000 ms up to now.
            RequestService.GetSessionsByDates(_storage.GetToken(), (ulong)now.AddHours(-hours).ToUnixTimeMilliseconds(), (ulong)now.ToUnixTimeMilliseconds());
        }

        /// <summary>
        /// The span from the start hour to the end hour of the chosen day; a reversed or empty one is refused.
        /// </summary>
        private bool TryGetSpan(out ulong start, out ulong end)
        {
            // A cleared date falls back to today. TimeSpan.Parse throws FormatException when the
            // hour text cannot be parsed.
            var day = SelectedDate ?? DateTime.Today;
            // The date plus hour is taken as local time. For example, StartHour "08:00" gives
            // 08:00 local time on the chosen day, in Unix milliseconds.
            start = (ulong)new DateTimeOffset(day.Date + TimeSpan.Parse(StartHour)).ToUnixTimeMilliseconds();
            end = (ulong)new DateTimeOffset(day.Date + TimeSpan.Parse(EndHour)).ToUnixTimeMilliseconds();
            // Equal times are refused as well as reversed ones, and the user is told.
            if (start < end) return true;
            _errorHandler.DisplayMessage((Resources.msg_attention, Resources.msg_error_invalid_times, Resources.msg_select_valid_times));
            return false;
        }

        private void FinishExport(bool success)
        {
            IsExporting = false;
            if (success) NotificationService?.NotifySuccess(Resources.exportAllSessionsWasSucceededMessage);
            else NotificationService?.NotifyFail(Resources.exportAllSessionsWasFailedMessage);
            // Published after every export, whether it succeeded, failed or was cancelled.
            _eventService.GetEvent<FinishExportReportProcess>().Publish();
        }

        /// <summary>
        /// Writes the exported bursts as CSV into the audio folder.
        /// </summary>
        private bool WriteReport()
        {
            try
            {
                var csv = new StringBuilder();
                // The header row, taken from the resources.
                csv.AppendLine(string.Join(",", Resources.title_session_id, Resources.title_session_name, Resources.title_session_type,
                    Resources.title_session_priority, Resources.title_time_start, Resources.title_time_end, Resources.title_speaker,
                    Resources.title_speaker_id, Resources.notes));
                foreach (var burst in _exported)
                {
                    csv.AppendLine(string.Join(",", new object[]
                    {
                        burst.session_id, burst.session_name, new TypeConverter().Convert(burst.session_type, null, null, null),
                        burst.session_priority, FormatTime(burst.burst_time_start), FormatTime(burst.burst_time_end), burst.talker_name,
                        burst.talker_id, burst.burst_note
                    }.Select(field => "\"" + (field?.ToString() ?? "").Replace("\"", "\"\"") + "\"")));
                }
                // The file name carries the current local time. Any exception while building or
                // writing the file is logged and the method returns false.
                File.WriteAllText(Path.Combine(_storage.GetAudioPath(), "report-" + DateTime.Now.ToString("dd-MM-yyyy_HH-mm-ss") + ".csv"), csv.ToString(), Encoding.UTF8);
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Export failed: " + e);
                return false;
            }
        }

        private static string FormatTime(ulong time)
        {
            // The Unix milliseconds are cast to long and shown in local time as dd-MM-yyyy
            // HH:mm:ss.
            return DateTimeOffset.FromUnixTimeMilliseconds((long)time).LocalDateTime.ToString("dd-MM-yyyy HH:mm:ss");
        }
    }
}
