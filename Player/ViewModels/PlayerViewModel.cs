/*
 * Plays back a selected session's bursts in a WPF view. It loads a session from events, sorts its
 * bursts into an observable list, tracks a current burst and a millisecond play position, and
 * draws a timeline brush of the current burst's day. Playback runs through the player service
 * while two dispatcher timers drive the view: one adds 500 ms to CurrentTime on each tick, and the
 * other, armed by the StartPlaying event, ticks when the current burst should have ended so that
 * NextBurst moves on. Stopping, pausing or switching bursts by user action halts both timers and
 * the player, then may write the captured audio to WAV files per burst or per session. Commands
 * cover playback, download selection, notes and save options, and server responses are routed
 * through HandleResponse.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Common;
using Common.Interfaces;
using Common.Models;
using Common.Properties;
using CommonServiceLocator;
using log4net.Config;
using Player.Views;
using Prism.Commands;
using APICommands = Common.APICommands;
using Application = System.Windows.Application;
using Burst = Common.Models.Burst;

namespace Player.ViewModels
{
    public class PlayerViewModel : Common.BaseViewModel
    {
        #region Services

        private IArchiverService _archiverService;
        private IPlayerService   _audioPlayer;
        private IFileService     _fileService;
        private IDownloadService _downloadService;

        /// <summary>
        /// Set by NotesCommand and RemoveNotesCommand before a note is sent, and read when the
        /// UPDATE_BURST_NOTES response arrives. Item1 is true when the burst had no note before,
        /// and Item2 is true when the note is being cleared. Together they pick the success
        /// message: remove, then apply, then update.
        /// </summary>
        private (bool, bool) _isNoteAddedAndNotUpdatedAndDeleted = (false, false);

        #endregion

        #region Fields & Properties

        /// <summary>
        /// Milliseconds per step. It is the increment timer's interval, the amount each tick adds
        /// to CurrentTime, and extra padding on the next-burst timer's interval.
        /// </summary>
        private const  ulong           Inc = 500;
        public         ulong           _currentTime;
        private        int             _playbackVol;
        private        bool            _isLoading;
        public         Burst           _currentBurst;
        private        Session         _lastNotNullObjSession;

        #region Property

        public DelegateCommand PlayCommand
        {
            get => _playCommand;
            set
            {
                if (Equals(_playCommand, value))
                    return;

                _playCommand = value;
                OnPropertyChanged(nameof(PlayCommand));
            }
        }

        public DelegateCommand PauseCommand
        {
            get => _pauseCommand;
            set
            {
                if (Equals(_pauseCommand, value))
                    return;

                _pauseCommand = value;
                OnPropertyChanged(nameof(PauseCommand));
            }
        }

        public DelegateCommand StopCommand
        {
            get => _stopCommand;
            set
            {
                if (Equals(_stopCommand, value))
                    return;

                _stopCommand = value;
                OnPropertyChanged(nameof(StopCommand));
            }
        }

        public DelegateCommand<object> PlaySingleBurstCommand
        {
            get => _playSingleBurstCommand;
            set
            {
                if (Equals(PlaySingleBurstCommand, value))
                    return;

                _playSingleBurstCommand = value;
                OnPropertyChanged(nameof(PlaySingleBurstCommand));
            }
        }

        public DelegateCommand<object> SelectBurstToDownloadCommand
        {
            get => _selectBurstToDownloadCommand;
            set
            {
                if (Equals(SelectBurstToDownloadCommand, value))
                    return;

                _selectBurstToDownloadCommand = value;
                OnPropertyChanged(nameof(SelectBurstToDownloadCommand));
            }
        }

        public DelegateCommand<object> SelectOrUnselectAllBurstsToDownloadCommand
        {
            get => _selectOrUnselectAllBurstsToDownloadCommand;
            set
            {
                if (Equals(SelectOrUnselectAllBurstsToDownloadCommand, value))
                    return;

                _selectOrUnselectAllBurstsToDownloadCommand = value;
                OnPropertyChanged(nameof(SelectOrUnselectAllBurstsToDownloadCommand));
            }
        }

        public DelegateCommand UpdateAudioPathCommand
        {
            get => _updateAudioPathCommand;
            set
            {
                if (Equals(_updateAudioPathCommand, value))
                    return;

                _updateAudioPathCommand = value;
                OnPropertyChanged(nameof(UpdateAudioPathCommand));
            }
        }

        public DelegateCommand SkipToNextRecording
        {
            get => _nextRecordingCommand;
            set
            {
                if (Equals(_nextRecordingCommand, value))
                    return;

                _nextRecordingCommand = value;
                OnPropertyChanged(nameof(SkipToNextRecording));
            }
        }

        public DelegateCommand SkipToPreviousRecording
        {
            get => _previousRecordingCommand;
            set
            {
                if (Equals(_previousRecordingCommand, value))
                    return;

                _previousRecordingCommand = value;
                OnPropertyChanged(nameof(SkipToPreviousRecording));
            }
        }

        public DelegateCommand DownloadAllFilesCommand
        {
            get => _downloadAllFilesCommand;
            set
            {
                if (Equals(_downloadAllFilesCommand, value))
                    return;

                _downloadAllFilesCommand = value;
                OnPropertyChanged(nameof(DownloadAllFilesCommand));
            }
        }

        public DelegateCommand DownloadOnlySelectedBurstsCommand
        {
            get => _downloadOnlySelectedBurstsCommand;
            set
            {
                if (Equals(_downloadOnlySelectedBurstsCommand, value))
                    return;

                _downloadOnlySelectedBurstsCommand = value;
                OnPropertyChanged(nameof(DownloadOnlySelectedBurstsCommand));
            }
        }

        public DelegateCommand DownloadBurstCommand
        {
            get => _downloadBurstCommand;
            set
            {
                if (Equals(_downloadBurstCommand, value))
                    return;

                _downloadBurstCommand = value;
                OnPropertyChanged(nameof(DownloadBurstCommand));
            }
        }

        public DelegateCommand<object> NotesCommand
        {
            get => _notesCommand;
            set
            {
                if (Equals(NotesCommand, value))
                    return;

                _notesCommand = value;
                OnPropertyChanged(nameof(NotesCommand));
            }
        }

        public DelegateCommand<object> RemoveNotesCommand
        {
            get => _removeNotesCommand;
            set
            {
                if (Equals(RemoveNotesCommand, value))
                    return;

                _removeNotesCommand = value;
                OnPropertyChanged(nameof(RemoveNotesCommand));
            }
        }

        public Brush BurstsBrush
        {
            get => _burstsBrush;
            set
            {
                if (Equals(_burstsBrush, value))
                    return;

                _burstsBrush = value;
                OnPropertyChanged(nameof(BurstsBrush));
            }
        }

        /// <summary>
        /// Tri-state select-all box: true when every burst is selected for download, null when only
        /// some are, false when none are.
        /// </summary>
        public bool? IsSelectAllChecked
        {
            get => _isSelectAllChecked;
            set
            {
                if (Equals(IsSelectAllChecked, value))
                    return;

                _isSelectAllChecked = value;
                OnPropertyChanged(nameof(IsSelectAllChecked));
            }
        }

        /// <summary>
        /// Backed by storage rather than a field, so the value persists; CreateAudioFile checks it
        /// before writing any audio.
        /// </summary>
        public bool IsSaveRecordings
        {
            get => _storage.GetIsSaveRecordings();
            set
            {
                if (IsSaveRecordings == value)
                    return;

                _storage.SetIsSaveRecordings(value);
                OnPropertyChanged(nameof(IsSaveRecordings));
            }
        }

        public bool IsBurstChangedByUser
        {
            get => _isBurstChangedByUser;
            set
            {
                if (_isBurstChangedByUser == value)
                    return;

                _isBurstChangedByUser = value;
                OnPropertyChanged(nameof(IsBurstChangedByUser));
            }
        }

        public bool NoBursts
        {
            get => _noBursts;
            set
            {
                if (_noBursts == value)
                    return;

                _noBursts = value;
                OnPropertyChanged();
            }
        }

        public bool NoSessionSelected
        {
            get => _noSessionSelected;
            set
            {
                if (_noSessionSelected == value)
                    return;

                _noSessionSelected = value;
                OnPropertyChanged();
            }
        }

        public bool IsPaused
        {
            get => _isPaused;
            set
            {
                if (_isPaused == value)
                    return;

                _isPaused = value;
                OnPropertyChanged(nameof(IsPaused));
            }
        }

        public bool IsPlaying
        {
            get => _isPlaying;
            set
            {
                if (_isPlaying == value)
                    return;

                _isPlaying = value;
                OnPropertyChanged(nameof(IsPlaying));
            }
        }

        public bool IsPlaySingleBurst
        {
            get => _isPlaySingleBurst;
            set
            {
                if (_isPlaySingleBurst == value)
                    return;

                _isPlaySingleBurst = value;
                OnPropertyChanged(nameof(IsPlaySingleBurst));
            }
        }

        public ulong AudioStart
        {
            get => _audioStart;
            set
            {
                if (_audioStart == value)
                    return;

                _audioStart = value;
                OnPropertyChanged(nameof(AudioStart));
            }
        }

        public ulong CurrentPlayStartTime
        {
            get => _currentPlayStartTime;
            set
            {
                if (_currentPlayStartTime == value)
                    return;

                _currentPlayStartTime = value;
                OnPropertyChanged(nameof(CurrentPlayStartTime));
            }
        }

        public ulong CurrentAudioEnd
        {
            get => _currentAudioEnd;
            set
            {
                if (_currentAudioEnd == value)
                    return;

                _currentAudioEnd = value;
                OnPropertyChanged(nameof(CurrentAudioEnd));
            }
        }

        public ulong CurrentDifferenceOfAudioTime
        {
            get => _currentDifferenceOfAudioTime;
            set
            {
                if (_currentDifferenceOfAudioTime == value)
                    return;

                _currentDifferenceOfAudioTime = value;
                OnPropertyChanged(nameof(CurrentDifferenceOfAudioTime));
            }
        }

        public ulong AudioEnd
        {
            get => _audioEnd;
            set
            {
                if (_audioEnd == value)
                    return;

                _audioEnd = value;
                OnPropertyChanged(nameof(AudioEnd));
            }
        }

        /// <summary>
        /// Playback position in the same millisecond units as the burst times. The increment timer,
        /// burst switches and seeks all update it.
        /// </summary>
        public ulong CurrentTime
        {
            get => _currentTime;
            set
            {
                if (_currentTime == value)
                    return;

                // Keeps the offset from AudioStart in step with the position. For example,
                // CurrentTime 10,500 with AudioStart 10,000 gives 500.
                CurrentTimeMinusAudioStart = value - AudioStart;
                if (_currentTime != value)
                {
                    SetProperty(ref _currentTime, value);
                }
            }
        }

        public string Notes
        {
            get => _notes;
            set
            {
                if (string.Equals(_notes, value, StringComparison.Ordinal))
                    return;

                _notes = value;
                OnPropertyChanged();
            }
        }

        public ulong CurrentTimeMinusAudioStart
        {
            get => _currentTimeMinusAudioStart;
            set
            {
                if (_currentTimeMinusAudioStart == value)
                    return;
                _currentTimeMinusAudioStart = value;
                OnPropertyChanged(nameof(CurrentTimeMinusAudioStart));
            }
        }

        public double AudioDuration
        {
            get => _audioDuration;
            set
            {
                if (_audioDuration == value)
                    return;

                _audioDuration = value;
                OnPropertyChanged(nameof(AudioDuration));
            }
        }

        public int BurstCounter
        {
            get => _burstCounter;
            set
            {
                if (_burstCounter == value)
                    return;

                _burstCounter = value;
                OnPropertyChanged();
            }
        }

        public string SessionName
        {
            get => _sessionName;
            set
            {
                if (string.Equals(_sessionName, value, StringComparison.Ordinal))
                    return;

                _sessionName = value;
                OnPropertyChanged();
            }
        }

        public string SessionFileName
        {
            get => _sessionFileName;
            set
            {
                if (string.Equals(_sessionFileName, value, StringComparison.Ordinal))
                    return;

                _sessionFileName = value;
                OnPropertyChanged();
            }
        }

        public SESSION_TYPE SessionType
        {
            get => _sessionType;
            set
            {
                if (_sessionType == value)
                    return;

                _sessionType = value;
                OnPropertyChanged();
            }
        }

        public Session Session
        {
            get => _session;
            set
            {
                if (Equals(_session, value))
                    return;

                _session = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<Burst> Bursts
        {
            get => _bursts;
            set
            {
                if (Equals(Bursts, value))
                    return;

                _bursts = value;
                OnPropertyChanged();
            }
        }

        public Style LoaderStyle
        {
            get => _loaderStyle;
            set
            {
                if (Equals(_loaderStyle, value))
                    return;

                _loaderStyle = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Resolved again on every access, and TryResolve can return nothing, so each caller uses
        /// the null-conditional operator.
        /// </summary>
        private INotificationService notificationService =>
            ServiceLocator.Current.TryResolve<INotificationService>();

        #endregion

        #region View

        /// <summary>
        /// The burst being played or shown. Any accepted change rebuilds the timeline drawing, so
        /// the highlighted rectangle follows the selection.
        /// </summary>
        public Burst CurrentBurst
        {
            get => _currentBurst;
            set
            {
                if (Equals(_currentBurst, value))
                    return;

                // A null assignment is ignored, so the previous burst stays current.
                if (value == null)
                    return;

                SetProperty(ref _currentBurst, value);

                CreateBurstDrawing();
            }
        }

        #endregion

        /// <summary>
        /// A change is written to storage and announced through PlaybackVolumeChanged, so other
        /// parts can apply the new level.
        /// </summary>
        public int PlaybackVolume
        {
            get => _playbackVol;
            set
            {
                if (_playbackVol != value)
                {
                    SetProperty(ref _playbackVol, value);
                    _storage.SetPlaybackVolume(value);
                    _eventService.GetEvent<PlaybackVolumeChanged>().Publish();
                }
            }
        }

        /// <summary>
        /// Every change reassigns LoaderStyle from the application resources.
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                if (_isLoading == value)
                    return;
                SetProperty(ref _isLoading, value);
                LoaderStyle = (Style) Application.Current.TryFindResource("BusyAnimationStyle");
            }
        }

        public bool IsPlayerControlEnabled
        {
            get => _isPlayerControlEnabled;
            set
            {
                if (_isPlayerControlEnabled == value)
                    return;

                SetProperty(ref _isPlayerControlEnabled, value);
            }
        }

        /// <summary>
        /// No equality guard here: each assignment writes storage and publishes SaveAudio. This
        /// includes the assignment at the end of SetSession.
        /// </summary>
        public bool IsSaveSingleFile
        {
            get => _storage.GetIsSaveSingleFile();
            set
            {
                _storage.SetIsSaveSingleFile(value);
                _eventService.GetEvent<SaveAudio>().Publish(value);
                OnPropertyChanged(nameof(IsSaveSingleFile));
            }
        }

        public bool IsSaveMultiFile
        {
            get => _storage.GetIsSaveMultifile();
            set
            {
                if (IsSaveMultiFile == value)
                    return;

                _storage.SetIsSaveMultifile(value);
                OnPropertyChanged(nameof(IsSaveMultiFile));
            }
        }

        /// <summary>
        /// _nextBurstTimer fires when the current burst's audio should be over, and
        /// _currentTimeIncrementor advances CurrentTime. Both are stopped before any new play
        /// request and restarted only by the StartPlaying event.
        /// </summary>
        private readonly DispatcherTimer _nextBurstTimer = new DispatcherTimer();
        private readonly DispatcherTimer _currentTimeIncrementor = new DispatcherTimer();

        private bool _isPlayerControlEnabled = true;

        protected IRequestService RequestService;

        #endregion

        /// <summary>
        /// Commands are built first, then the timer is wired, then services and defaults are
        /// resolved. Commands only touch services when executed, so their order against
        /// InitializeMembers does not matter at construction.
        /// </summary>
        public PlayerViewModel()
        {
            InitializeCommands();
            InitializeTimer();
            InitializeMembers();

            // RequestService is used only by SendPacket, which sends queued packets from a
            // background task.
            RequestService = _serviceLocator.GetService<IRequestService>();

            _logger.Info("Successfully loaded");
        }

        #region Commands

        /// <summary>
        /// Wires every command to its handler. Only the two skip commands have a CanExecute rule,
        /// and FillBursts re-queries it once the burst count is known.
        /// </summary>
        protected sealed override void InitializeCommands()
        {
            PlayCommand = new DelegateCommand(() =>
            {
                _logger.Info("<play><all>");
                IsPlaying = true;
                IsPaused = false;
                IsPlaySingleBurst = false;
                Play();
            });

            // Pause runs StopAllBursts when a single burst was playing, which hides every note
            // box. The current burst's flags are set after Pause so its note box stays visible
            // while paused.
            PauseCommand = new DelegateCommand(() =>
            {
                _logger.Info("<pause><all>");
                IsPaused = true;
                IsPlaying = false;
                Pause();
                CurrentBurst.IsPaused = true;
                CurrentBurst.IsPlaying = false;
                CurrentBurst.IsApplyNoteBoxVisible = true;
            });

            StopCommand = new DelegateCommand(() =>
            {
                _logger.Info("<stop><all>");
                Stop();
            });

            // Skipping by user goes through SetCurrentBurst with bByUser true. That stops the
            // timers and the player and may save audio before moving; an index past either end
            // wraps around.
            SkipToNextRecording = new DelegateCommand(() =>
                    {
                        try
                        {
                            _logger.Info("<play><next>");
                            SetCurrentBurst(CurrentBurst.burst_index + 1, true);
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e);
                        }
                    },
                    () => Bursts?.Count > 1);
            SkipToPreviousRecording = new DelegateCommand(() =>
                    {
                        try
                        {
                            _logger.Info("<play><previous>");
                            SetCurrentBurst(CurrentBurst.burst_index - 1, true);
                            _logger.Info("Successfully moved to the previous recording.");
                        }
                        catch (Exception e)
                        {
                            _logger.Error(e);
                        }
                    },
                    () => Bursts?.Count > 1);
            // The parameter comes from the view as an object; anything that is not a Burst is
            // ignored.
            PlaySingleBurstCommand = new DelegateCommand<object>((burstObject) =>
            {
                Burst burst = burstObject as Burst;
                if (burst != null)
                {
                    // When the position is already inside the burst, for example paused halfway,
                    // playback resumes from there. Otherwise the burst is selected first, which
                    // moves CurrentTime to its start.
                    bool inMiddle = CurrentTime >= burst.time_start && CurrentTime <= burst.time_end;
                    if (!inMiddle)
                    {
                        SetCurrentBurst(burst.burst_index, true);
                    }

                    IsPlaySingleBurst = true;
                    Play();
                }
            });
            // Toggles one burst, then recomputes the select-all state from the whole list.
            SelectBurstToDownloadCommand = new DelegateCommand<object>((burstObject) =>
            {
                Burst burst = burstObject as Burst;
                if (burst != null)
                {
                    burst.IsSelectedToDownload = !burst.IsSelectedToDownload;
                }

                // With an empty list the loop finds nothing unselected, so all stays true and the
                // box shows checked.
                bool all = true;
                foreach (Burst b in Bursts)
                {
                    if (!b.IsSelectedToDownload)
                    {
                        all = false;
                        break;
                    }
                }

                bool any = false;
                foreach (Burst b in Bursts)
                {
                    if (b.IsSelectedToDownload)
                    {
                        any = true;
                        break;
                    }
                }

                // For example, 3 bursts with 1 selected gives all false and any true, so the box
                // becomes null.
                if (all) IsSelectAllChecked = true;
                else if (any) IsSelectAllChecked = null;
                else IsSelectAllChecked = false;
            });
            // A checked or mixed box clears every selection, and an unchecked box selects every
            // burst. The box's own state is updated before the bursts are.
            SelectOrUnselectAllBurstsToDownloadCommand = new DelegateCommand<object>((o) =>
            {
                bool select = false;
                if (IsSelectAllChecked == true || IsSelectAllChecked == null)
                {
                    select = false;
                    IsSelectAllChecked = false;
                }
                else
                {
                    IsSelectAllChecked = true;
                    select = true;
                }

                foreach (Burst b in Bursts)
                {
                    b.IsSelectedToDownload = select;
                }
            });
            // Player controls are disabled before the download starts. CurrentTime is then moved
            // back to the burst's start.
            DownloadBurstCommand = new DelegateCommand(() =>
            {
                OnEnablePlayerControls(false);
                _logger.Info("<download>");
                _downloadService.DownloadAudio(Session, CurrentBurst);
                CurrentTime = CurrentBurst.time_start;
            });
            // The parameter is the note TextBox, and its DataContext must be a Burst. Other values
            // are ignored.
            NotesCommand = new DelegateCommand<object>(objectParameter =>
            {
                TextBox textBox = objectParameter as TextBox;
                if (textBox is TextBox && textBox.DataContext is Burst burst)
                {
                    _logger.Info("<notes>");
                    // The flags are taken from the old note before it is overwritten. Item2 is
                    // true when a note existed and the new text is empty or whitespace.
                    _isNoteAddedAndNotUpdatedAndDeleted = (string.IsNullOrEmpty(burst.burst_note),
                        !string.IsNullOrEmpty(burst.burst_note) &&
                        (string.IsNullOrEmpty(textBox.Text) || string.IsNullOrWhiteSpace(textBox.Text)));
                    // Empty or null text becomes an empty string; whitespace-only text is kept as
                    // it is.
                    burst.burst_note = string.IsNullOrEmpty(textBox.Text) ? string.Empty : textBox.Text;
                    // The note is sent with the burst's time range, and the result comes back as
                    // an UPDATE_BURST_NOTES response.
                    _audioPlayer.SetBurstNote(burst.time_start, burst.time_end, burst.burst_note);
                }
            });
            this.RemoveNotesCommand = new DelegateCommand<object>(objectParameter =>
            {
                TextBox textBox = objectParameter as TextBox;
                if (textBox is TextBox && textBox.DataContext is Burst burst)
                {
                    _logger.Info("<remove notes>");
                    // Always marks the change as a removal, so the success message is the remove
                    // message.
                    _isNoteAddedAndNotUpdatedAndDeleted = (string.IsNullOrEmpty(burst.burst_note), true);
                    burst.burst_note = string.Empty;
                    _audioPlayer.SetBurstNote(burst.time_start, burst.time_end, burst.burst_note);
                }
            });
            UpdateAudioPathCommand = new DelegateCommand(DisplaySaveAudioOptions);
            // Both bulk downloads disable the player controls first and pass the whole list. The
            // selected-only variant leaves filtering to the download service.
            DownloadAllFilesCommand = new DelegateCommand(() =>
            {
                OnEnablePlayerControls(false);
                _logger.Info("<download><all>");
                _downloadService.DownloadAllAudio(Session, Bursts);
            });
            DownloadOnlySelectedBurstsCommand = new DelegateCommand(() =>
            {
                OnEnablePlayerControls(false);
                _logger.Info("<downloadOnlySelectedBursts><all>");
                _downloadService.DownloadOnlySelectedAudio(Session, Bursts);
            });
        }

        #endregion

        /// <summary>
        /// Seeks to a time inside a given burst. The burst is switched without the user-action
        /// path, so playback, timers and file saving are not touched here.
        /// </summary>
        public void SetCurrentBurstStartTime(int burst_index, ulong startTime)
        {
            if (CurrentBurst == null || CurrentBurst.burst_index != burst_index)
            {
                SetCurrentBurst(burst_index, false);
            }

            CurrentTime = startTime;
        }

        /// <summary>
        /// Selects the burst at burstIndex and moves CurrentTime to its start. With bByUser true it
        /// first signals PlaybackReady, stops both timers and the player, and saves the captured
        /// audio. NextBurst and FillBursts pass false so a running play request or a fresh load is
        /// not interrupted.
        /// </summary>
        public void SetCurrentBurst(int burstIndex, bool bByUser)
        {
            if (bByUser)
            {
                try
                {
                    _eventService.GetEvent<PlaybackReady>().Publish();
                    _nextBurstTimer.Stop();
                    _currentTimeIncrementor.Stop();
                    _audioPlayer.Stop();
                    CreateAudioFile();
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                }
            }

            // Clears every burst's play state before the new one is chosen.
            StopAllBursts();

            if (Bursts == null || Bursts.Count == 0)
            {
                CurrentBurst = null;
                return;
            }

            // Indexes wrap: with 5 bursts, 5 becomes 0 and -1 becomes 4.
            if (burstIndex >= Bursts.Count)
            {
                burstIndex = 0;
            }
            else if (burstIndex < 0)
            {
                burstIndex = Bursts.Count - 1;
            }

            // Held false while the burst and time are assigned and set true afterwards, so
            // observers can tell when this assignment is in progress.
            IsBurstChangedByUser = false;

            CurrentBurst = Bursts[burstIndex];
            CurrentBurst.IsApplyNoteBoxVisible = true;
            // Copies the saved note into the editable note box so unapplied edits from earlier are
            // replaced.
            CurrentBurst.burst_note_box = CurrentBurst.burst_note;
            CurrentTime = CurrentBurst.time_start;
            IsBurstChangedByUser = true;
        }

        #region Helpers

        /// <summary>
        /// Only the increment timer's tick is wired here. The next-burst timer gets its handler and
        /// interval each time StartPlaying is raised.
        /// </summary>
        private void InitializeTimer()
        {
            _currentTimeIncrementor.Interval = TimeSpan.FromMilliseconds(Inc);
            _currentTimeIncrementor.Tick += (s, e) => Increment();
        }

        /// <summary>
        /// Resolves the services, puts the view in its empty state (no session, no bursts, paused),
        /// builds the brushes and restores the saved volume. It also configures log4net from the
        /// application config.
        /// </summary>
        private void InitializeMembers()
        {
            _audioPlayer = _serviceLocator.GetService<IPlayerService>();
            _archiverService = _serviceLocator.GetService<IArchiverService>();
            _fileService = _serviceLocator.GetService<IFileService>();
            _downloadService = _serviceLocator.GetService<IDownloadService>();
            NoSessionSelected = true;
            NoBursts = true;
            IsPaused = true;
            InitializeColors();
            LoaderStyle = null;
            // Going through the property publishes PlaybackVolumeChanged whenever the stored value
            // differs from the initial 0.
            PlaybackVolume = _storage.GetPlaybackVolume();

            XmlConfigurator.Configure();
        }

        protected override void SubscribeToEvents()
        {
            _eventService.GetEvent<SocketServiceReconnecting>().Subscribe(() => IsLoading = true);
            // A finished export reloads the current session so bursts and timeline are rebuilt.
            _eventService.GetEvent<FinishExportReportProcess>().Subscribe(() =>
            {
                IsLoading = false;
                SetSession(Session);
            });
            _eventService.GetEvent<SocketServiceConnected>().Subscribe(conn_type =>
            {
                OnEnablePlayerControls(true);
                IsLoading = false;
            });
            _eventService.GetEvent<SessionSelected>().Subscribe(obj => SetSession(obj));
            // Marks storage as missing information, so CompletedRequest will not clear the loader
            // until that flag is reset.
            _eventService.GetEvent<PendingRequest>().Subscribe(seq =>
            {
                _storage.SetIsMissing(true);
                IsLoading = true;
            });

            // Clears the view and stops playback, then sends the packet after a 500 ms delay on a
            // background task.
            _eventService.GetEvent<HideViewsSendRequest>().Subscribe(obj =>
            {
                HideData();
                Stop();
                SendPacket(obj.Item1, obj.Item2);
            });

            _eventService.GetEvent<ViewActivated>().Subscribe(obj =>
            {
                Stop();
                HideData();
            });

            // The loader is hidden only when storage reports no missing information.
            _eventService.GetEvent<CompletedRequest>().Subscribe(() =>
            {
                if (!_storage.IsMissingInfo())
                {
                    IsLoading = false;
                }
            });

            _eventService.GetEvent<ResponseReceived>().Subscribe(HandleResponse);

            // Routed through the command, so it behaves like the user pressing Stop.
            _eventService.GetEvent<ServerUnresponsive>().Subscribe(() =>
            {
                StopCommand.Execute();
                IsLoading = false;
            });
            // Raised when the audio actually starts. The handler is removed before it is added so
            // repeated events never attach it twice.
            _eventService.GetEvent<StartPlaying>().Subscribe(() =>
            {
                IsLoading = false;
                _nextBurstTimer.Tick -= OnTimerOnTick;
                _nextBurstTimer.Tick += OnTimerOnTick;
                // Time left in the burst plus Inc. For example, duration 4,000 with CurrentTime
                // 1,500 past time_start gives 4,000 + 500 − 1,500 = 3,000 ms.
                _nextBurstTimer.Interval =
                    TimeSpan.FromMilliseconds(CurrentBurst.duration + Inc - (CurrentTime - CurrentBurst.time_start));
                _nextBurstTimer.Start();
                _currentTimeIncrementor.Start();
            });
            // Raised by the next-burst timer's tick, so a timer tick ends up in NextBurst.
            _eventService.GetEvent<UpdateBurstsUI>().Subscribe(() => UpdateUi());
            _eventService.GetEvent<WindowClosed>().Subscribe(() => OnSessionEnd());
            _eventService.GetEvent<ForceAppExitNoPlaybackDevice>().Subscribe(() => Stop());
            _eventService.GetEvent<EnablePlayerControls>().Subscribe(OnEnablePlayerControls);
            _eventService.GetEvent<EnablePlayerControlsOnDownload>()
                .Subscribe(OnEnablePlayerControlsOnDownload);

            // Any unhandled exception in the app domain stops playback through OnSessionEnd.
            AppDomain.CurrentDomain.UnhandledException += ExceptionHandler;
        }

        private void ExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            OnSessionEnd();
        }

        /// <summary>
        /// Resets the play, pause and note-box flags of every burst and of the view model. It
        /// returns at once when no list exists.
        /// </summary>
        private void StopAllBursts()
        {
            if (Bursts == null)
                return;
            foreach (Burst burst in Bursts)
            {
                burst.IsPaused = true;
                burst.IsPlaying = false;
                burst.IsApplyNoteBoxVisible = false;
            }

            IsPaused = true;
            IsPlaying = false;
        }

        /// <summary>
        /// Handles server replies by command. Playback failures stop or advance playback; note
        /// updates raise a notification; several commands need no action.
        /// </summary>
        private void HandleResponse(ResponsePacket packet)
        {
            switch (packet.command)
            {
                case APICommands.PLAY_AUDIO:
                    // A stream error stops playback and shows the no-audio message. The failed
                    // check below still runs, so a packet flagged both ways also stops or
                    // advances.
                    if (packet.RequestError())
                    {
                        Stop();
                        _errorHandler.DisplayMessage((Resources.msg_error_occured,
                            Resources.msg_error_server_error, Resources.msg_error_no_audio));
                        _logger.Error("Stream Error.");
                    }

                    // A failed play request means the audio for this burst ran out. In
                    // single-burst mode playback stops; otherwise it continues with the next
                    // burst.
                    if (packet.RequestFailed())
                    {
                        if (IsPlaySingleBurst)
                            Stop();
                        else
                            NextBurst();
                        _logger.Error("Stream stopped because no more audio to play.");
                    }

                    IsLoading = false;
                    break;
                // Any failure of a single-burst stream stops playback and shows the same message.
                case APICommands.SINGLE_BURST:
                    if (packet.RequestFailed() || packet.RequestError())
                    {
                        Stop();
                        _errorHandler.DisplayMessage((Resources.msg_error_occured,
                            Resources.msg_error_server_error, Resources.msg_error_no_audio));
                        _logger.Error("Burst stream failed.");
                    }

                    IsLoading = false;
                    break;
                case APICommands.REQUEST_AUDIO_URI:
                    break;
                case APICommands.STOP_AUDIO:
                    break;
                case APICommands.DOWNLOAD_AUDIO:
                    break;
                case APICommands.UPDATE_BURST_NOTES:
                    // The choice between remove, apply and update depends on the tuple recorded
                    // when the note was sent.
                    if (packet.status == status.SUCCESS)
                    {
                        notificationService?.NotifySuccess(_isNoteAddedAndNotUpdatedAndDeleted.Item2
                            ? Resources.removeBurstNoteWasSucceededMessage
                            : _isNoteAddedAndNotUpdatedAndDeleted.Item1
                                ? Resources.applyBurstNoteWasSucceededMessage
                                : Resources.updateBurstNoteWasSucceededMessage);
                    }
                    else
                    {
                        notificationService?.NotifyFail(Resources.applyBurstNoteWasFailedMessage);
                    }

                    break;
                case APICommands.UPDATE_ARCHIVE_STATE:
                    break;
                // Commands not listed above only clear the loader.
                default:
                    IsLoading = false;
                    break;
            }
        }

        /// <summary>
        /// Opens the save options dialog modally on the UI thread, owned by the main window. The
        /// dialog's DataContext is this view model, so it binds to the IsSave* properties.
        /// </summary>
        private void DisplaySaveAudioOptions()
        {
            Application.Current.Dispatcher.Invoke((() =>
            {
                var window = new SaveAudioOptionsView(_storage) {DataContext = this};
                window.Owner = Application.Current.MainWindow;
                window.ShowDialog();
            }));
        }

        /// <summary>
        /// Called on each increment tick, so a 500 ms interval adds 500 to the position.
        /// </summary>
        private void Increment()
        {
            CurrentTime += Inc;
        }

        /// <summary>
        /// When a download finishes, controls come back only if nothing is playing. Disabling
        /// always passes through.
        /// </summary>
        private void OnEnablePlayerControlsOnDownload(bool bIsEnable)
        {
            if (bIsEnable)
            {
                OnEnablePlayerControls(!IsPlaying);
            }
            else
            {
                OnEnablePlayerControls(bIsEnable);
            }
        }

        /// <summary>
        /// Publishes SessionsLoaderVisibled with the opposite value, then applies the state to the
        /// view model and to every burst so their controls follow it.
        /// </summary>
        private void OnEnablePlayerControls(bool bIsEnable)
        {
            _eventService.GetEvent<SessionsLoaderVisibled>().Publish(!bIsEnable);
            if (IsPlayerControlEnabled != bIsEnable)
            {
                IsPlayerControlEnabled = bIsEnable;
            }

            if (Bursts != null)
            {
                foreach (Burst burst in Bursts)
                {
                    if (burst.IsPlayerControlEnabled != bIsEnable)
                    {
                        burst.IsPlayerControlEnabled = bIsEnable;
                    }
                }
            }
        }

        /// <summary>
        /// Starts playing from the current position to the end of the current burst. Both timers
        /// are stopped here and are restarted by the StartPlaying event.
        /// </summary>
        private void Play()
        {
            try
            {
                CurrentBurst.IsPlaying = true;
                CurrentBurst.IsPaused = false;
                IsPlaying = true;
                IsPaused = false;
                // Remembered as the start of this play run; the saved audio file names are built
                // from it.
                CurrentPlayStartTime = CurrentTime;
                _nextBurstTimer.Stop();
                _currentTimeIncrementor.Stop();
                _audioPlayer.Play(CurrentTime, CurrentBurst.time_end);
                _logger.Info("done");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Handler for the next-burst timer; it does nothing but publish UpdateBurstsUI.
        /// </summary>
        private void OnTimerOnTick(Object s, EventArgs e)
        {
            _eventService.GetEvent<UpdateBurstsUI>().Publish();
        }

        /// <summary>
        /// Returns at once. The packet is sent about 500 ms later from a thread-pool task.
        /// </summary>
        public void SendPacket(RequestPacket packet, int seq)
        {
            Task.Run(() =>
            {
                Thread.Sleep(500);
                RequestService.SendPacket(packet);
            });
        }

        /// <summary>
        /// Writes captured audio only when saving recordings is on. Multi-file mode writes one file
        /// per burst; otherwise one file per session. A success notification appears only when a
        /// file was written or already held more data.
        /// </summary>
        public void CreateAudioFile()
        {
            if (_storage.GetIsSaveRecordings())
            {
                if (_storage.GetIsSaveMultifile())
                {
                    if (CreateBurstAudioFile())
                    {
                        notificationService?.NotifySuccess(Resources.msg_download_complete);
                    }
                }
                else
                {
                    if (CreateSessionAudioFile())
                    {
                        notificationService?.NotifySuccess(Resources.msg_download_complete);
                    }
                }
            }
        }

        /// <summary>
        /// With a single burst playing, playback stops on that same burst (burst 0 if none is
        /// current). Otherwise IsPlaySingleBurst is set true and the first burst is selected.
        /// Either path goes through SetCurrentBurst with bByUser true, which stops the timers and
        /// the player and saves audio.
        /// </summary>
        public void Stop()
        {
            try
            {
                if (this.IsPlaySingleBurst)
                {
                    this.IsPlaySingleBurst = false;
                    this.SetCurrentBurst(this.CurrentBurst?.burst_index ?? 0, true);
                }
                else
                {
                    this.IsPlaySingleBurst = true;
                    this.SetCurrentBurst(0, true);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Signals PlaybackReady, leaves single-burst mode if it was on, halts timers and player,
        /// then saves whatever audio has been captured.
        /// </summary>
        private void Pause()
        {
            try
            {
                _eventService.GetEvent<PlaybackReady>().Publish();
                if (IsPlaySingleBurst)
                {
                    IsPlaySingleBurst = false;
                    StopAllBursts();
                }

                _nextBurstTimer.Stop();
                _currentTimeIncrementor.Stop();
                _audioPlayer.Stop();
                CreateAudioFile();

                _logger.Info("Successfully paused player.");
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Advances to the next burst when the current one ends, or stops at the last burst or in
        /// single-burst mode. In multi-file mode the finished burst's audio is saved first so each
        /// burst gets its own file.
        /// </summary>
        private void NextBurst()
        {
            if (_storage.GetIsSaveMultifile())
            {
                CreateAudioFile();
            }

            if (IsPlaySingleBurst)
            {
                Stop();
                return;
            }

            //If the last burst completed, already reached the upperboud of the session, return and stop the player.
            if (CurrentBurst.burst_index + 1 >= Bursts.Count)
            {
                _logger.Info("Reached last burst.");
                Stop();
                return;
            }

            // bByUser is false so the player is not stopped and no second save happens; only the
            // selection and position change.
            SetCurrentBurst(CurrentBurst.burst_index + 1, false);

            CurrentBurst.IsPlaying = true;
            CurrentBurst.IsPaused = false;
            IsPlaying = true;
            IsPaused = false;
            // In multi-file mode each burst's file is named by its own start time; otherwise the
            // session file keeps the start of the run.
            if (_storage.GetIsSaveMultifile())
            {
                CurrentPlayStartTime = CurrentBurst.time_start;
            }

            _nextBurstTimer.Stop();
            _currentTimeIncrementor.Stop();
            // Timers are stopped before the new request and restart on StartPlaying with an
            // interval sized for this burst.
            _audioPlayer.Play(CurrentBurst.time_start, CurrentBurst.time_end);
        }

        private void UpdateUi()
        {
            NextBurst();
        }

        /// <summary>
        /// Receives the session information and commands the server to send audio files.
        /// For midstreaming: Receives the session information and commands the server to send audio files beginning at the mid-range timestamp.
        /// </summary>
        /// <param name="session"></param>
        private void SetSession(Session session)
        {
            // A null session only clears Session and signals PlaybackReady. The other fields and
            // the burst list keep their previous values.
            try
            {
                if (session == null)
                {
                    this.Session = session;
                    _logger.Info("<session><play><ready><no_selected_session>");
                    _eventService.GetEvent<PlaybackReady>().Publish();
                    return;
                }

                // The verify call is asynchronous, so the second check may still see no
                // connection. In that case the key step is skipped.
                if (!_storage.IsArchiveConnected())
                {
                    _archiverService.AsyncVerify();
                }

                if (_storage.IsArchiveConnected())
                {
                    foreach (Burst burst in session.Bursts)
                    {
                        // Only the first burst whose is_enc is not false is checked. A new key is
                        // requested when none is loaded (start time 0) or that burst falls outside
                        // the loaded key's range, and the request uses the session's first burst
                        // start.
                        if (burst.is_enc != false)
                        {
                            if (_storage.GetEncryptionKeyStartTime() == 0 ||
                                (burst.time_start < _storage.GetEncryptionKeyStartTime() ||
                                 burst.time_end > _storage.GetEncryptionKeyEndTime()))
                            {
                                _archiverService.GetEncryptionKey(session.Bursts[0].time_start);
                            }

                            break; //No need to loop beyond encrypted burst index
                        }
                    }
                }

                // Taken from the last burst in the session's own order, before FillBursts sorts.
                // An empty burst list throws here, and the catch below logs it.
                AudioEnd = session.Bursts[session.Bursts.Count - 1].time_end;
                // A session with no end time gets the last burst's end.
                if (session.TimeEnd == 0)
                    session.TimeEnd = AudioEnd;
                Session = session;
                _lastNotNullObjSession = session;

                SessionName = Session.SessionName;
                SessionFileName = Session.FileName;
                SessionType = Session.SessionType;
                AudioDuration = Session.Duration;

                FillBursts();

                NoSessionSelected = false;
                NoBursts = false;
                IsPaused = true;
                IsPlaying = false;
                // The player service receives the session after the bursts are indexed, so burst
                // times sent later match its data.
                _audioPlayer.SetSession(Session);
                IsSaveSingleFile = _storage.GetIsSaveSingleFile();
                IsLoading = false;
                _logger.Info("<session><play><ready>");
                _eventService.GetEvent<PlaybackReady>().Publish();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        private void OnSessionEnd()
        {
            _logger.Info("Ending _session...");
            Stop();
            _logger.Info("Session ended by player.");
        }

        /// <summary>
        /// Rebuilds Bursts from the session and selects the first burst. Must run after Session is
        /// set, since every step reads it.
        /// </summary>
        private void FillBursts()
        {
            BurstCounter = Session.Bursts.Count;
            Session.Bursts.ForEach((b =>
            {
                // Talker names containing "Disable" are replaced with the user name stored for the
                // sender's id. This changes the session's own burst objects.
                if (b.talker_name.Contains("Disable"))
                {
                    b.talker_name = _storage.GetUserNameFromId(b.sender_id);
                }
            }));
            if (Bursts == null)
                Bursts = new ObservableCollection<Burst>();
            // Run on the UI thread because the collection is bound to the view.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Bursts.Clear();
                // Sorted by start time and reindexed 0..n-1 so burst_index always equals the
                // position in Bursts, which SetCurrentBurst and the skip commands rely on.
                List<Burst> burstList = Session.Bursts.OrderBy(b => b.time_start).ToList();
                for (int i = 0; i < burstList.Count; i++)
                {
                    burstList[i].burst_index = i;
                }

                Bursts = new ObservableCollection<Burst>(burstList);

                // The skip commands are enabled only with more than one burst, so they are
                // re-queried once the new list exists.
                SkipToNextRecording?.RaiseCanExecuteChanged();
                SkipToPreviousRecording?.RaiseCanExecuteChanged();

                SetCurrentBurst(0, false);

                // The timeline origin and position are set to the first burst's start, overriding
                // the day start set during the drawing.
                AudioStart = CurrentBurst.time_start;
                CurrentTime = AudioStart;
            });
        }


        /// <summary>
        /// Saves the current burst's captured audio as a WAV file named from talker, session and
        /// CurrentPlayStartTime. It returns false with no audio, no current burst or an error.
        /// </summary>
        private bool CreateBurstAudioFile()
        {
            byte[] byteData = _audioPlayer.GetChannelAudio();
            if (byteData == null || byteData.Length == 0)
            {
                return false;
            }

            if (CurrentBurst == null)
            {
                return false;
            }

            _logger.Info("Creating seperate audio file begin");
            try
            {
                string fileSavePath = _fileService.FormatBurstFilePath(CurrentBurst.talker_name, Session.SessionName,
                    Session.SessionType, CurrentPlayStartTime);
                // An existing file is kept when its length less 46 bytes exceeds the new data. For
                // example, 100,046 bytes against 90,000 new bytes keeps the file and reports
                // success.
                if (File.Exists(fileSavePath))
                {
                    FileStream reader = new FileStream(fileSavePath, FileMode.Open);
                    if (reader.Length - 46 > byteData.Length)
                    {
                        reader.Close();
                        return true;
                    }

                    reader.Close();
                }

                _fileService.CreateWavFile(fileSavePath, byteData);
                _logger.Info("Successfully created seperate audio file end.");
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to seperate audio file: " + e);
                return false;
            }
        }

        /// <summary>
        /// Same as CreateBurstAudioFile but names one file per session from its name, type and
        /// CurrentPlayStartTime, with the same keep-the-larger-file check.
        /// </summary>
        private bool CreateSessionAudioFile()
        {
            byte[] byteData = _audioPlayer.GetChannelAudio();
            if (byteData == null || byteData.Length == 0)
            {
                return false;
            }

            _logger.Info("Creating session audio file.");
            try
            {
                string fileSavePath =
                    _fileService.FormatCallFilePath(Session.SessionName, Session.SessionType, CurrentPlayStartTime);
                if (File.Exists(fileSavePath))
                {
                    FileStream reader = new FileStream(fileSavePath, FileMode.Open);
                    if (reader.Length - 46 > byteData.Length)
                    {
                        reader.Close();
                        return true;
                    }

                    reader.Close();
                }

                _fileService.CreateWavFile(fileSavePath, byteData);
                _logger.Info("Successfully created session audio file.");
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to create wave file: " + e);
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the timeline brush on the UI thread. Each burst of the current burst's day
        /// becomes a rectangle 20 high at its offset from AudioStart, with width equal to its
        /// duration.
        /// </summary>
        private void CreateBurstDrawing()
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                _burstDrawings = new DrawingGroup();
                ulong PreviousWidth = 0;
                // GetTodaysBursts also resets AudioStart to the day's first burst, so every offset
                // below is measured from that burst.
                List<Burst> dayBursts = GetTodaysBursts();
                ulong PreviousPositionTime = 0;

                foreach (Burst burst in dayBursts)
                {
                    try
                    {
                        GeometryDrawing backgroundArea = new GeometryDrawing();
                        backgroundArea.Brush = new SolidColorBrush(Colors.Transparent);

                        ulong TimePositionStart = PreviousWidth;
                        ulong TimePositionEnd = (burst.time_start - AudioStart) - TimePositionStart;
                        if (PreviousPositionTime < TimePositionStart)
                        {
                            Rect silenceRectangle =
                                new Rect(TimePositionStart, 0, TimePositionEnd, 20);
                            backgroundArea.Geometry = new RectangleGeometry(silenceRectangle);
                            _burstDrawings.Children.Add(backgroundArea);
                        }

                        GeometryDrawing drawBurst = new GeometryDrawing();
                        // The current burst is matched by sequence id and start time; its
                        // rectangle uses the orange brush. Encrypted bursts are grey and the rest
                        // cyan.
                        if (CurrentBurst.sequence_id == burst.sequence_id &&
                            CurrentBurst.time_start == burst.time_start)
                        {
                            drawBurst.Brush = _currentBurstColor;
                        }
                        else
                        {
                            drawBurst.Brush = burst.is_enc == true ? _encryptedBurstColor : _burstColor;
                        }

                        // For example, AudioStart 10,000 and a burst starting at 12,000 lasting
                        // 3,000 give a rectangle at x 2,000 with width 3,000.
                        TimePositionStart = burst.time_start - AudioStart;
                        TimePositionEnd = burst.duration;
                        PreviousWidth = TimePositionStart + TimePositionEnd;
                        Rect rectangle = new Rect(TimePositionStart, 0, TimePositionEnd, 20);
                        drawBurst.Geometry = new RectangleGeometry(rectangle);
                        _burstDrawings.Children.Add(drawBurst);

                        PreviousPositionTime = TimePositionStart + TimePositionEnd;
                    }
                    catch (InvalidCastException e)
                    {
                        Console.WriteLine(e);
                    }
                }

                try
                {
                    BurstsBrush = new DrawingBrush(_burstDrawings);
                }
                catch (InvalidCastException)
                {
                }
            });
        }

        /// <summary>
        /// Collects the bursts whose start falls in the same whole-day count (TimeSpan.Days of the
        /// millisecond value) as the current burst. It then sets AudioStart, CurrentAudioEnd and
        /// their difference from the first and last of them.
        /// </summary>
        private List<Burst> GetTodaysBursts()
        {
            List<Burst> dayBursts = new List<Burst>();
            foreach (Burst burst in Bursts)
            {
                TimeSpan burstTS = TimeSpan.FromMilliseconds(Convert.ToInt64(burst.time_start));
                TimeSpan currentTS = TimeSpan.FromMilliseconds(Convert.ToInt64(CurrentBurst.time_start));
                // For example, 90,000,000 ms is 1 day and 1 hour, so Days is 1 and it matches any
                // start from 86,400,000 up to 172,799,999.
                if (burstTS.Days == currentTS.Days)
                {
                    dayBursts.Add(burst);
                }
            }


            // The current burst always falls in its own day, so the list has at least one item
            // when the current burst is in Bursts. First and last rely on the start-time order set
            // by FillBursts.
            AudioStart = dayBursts[0].time_start;
            CurrentAudioEnd = dayBursts[dayBursts.Count - 1].time_end;
            CurrentDifferenceOfAudioTime = CurrentAudioEnd - AudioStart;

            return dayBursts;
        }

        /// <summary>
        /// Puts the view back into its empty state and unchecks select-all. The burst list itself
        /// is left as is.
        /// </summary>
        private void HideData()
        {
            NoSessionSelected = true;
            NoBursts = true;
            IsSelectAllChecked = false;
        }

        /// <summary>
        /// Builds the diagonal gradient brushes used for the timeline, from the top-left corner to
        /// the bottom-right. Each has three or four stops.
        /// </summary>
        private void InitializeColors()
        {
            _burstColor = new LinearGradientBrush();
            _burstColor.StartPoint = new Point(0, 0);
            _burstColor.EndPoint = new Point(1, 1);

            //Cyan | DarkCyan | Cyan
            GradientStop gradientStop = new GradientStop();
            gradientStop.Color = Color.FromRgb(0, 139, 139);
            gradientStop.Offset = 0.0;
            _burstColor.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = Color.FromRgb(0, 204, 255);
            gradientStop.Offset = 0.25;
            _burstColor.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = Color.FromRgb(0, 139, 139);
            gradientStop.Offset = 1.0;
            _burstColor.GradientStops.Add(gradientStop);
            _burstColor.Opacity = 0.5;

            //Orange
            _currentBurstColor = new LinearGradientBrush();
            _currentBurstColor.StartPoint = new Point(0, 0);
            _currentBurstColor.EndPoint = new Point(1, 1);

            gradientStop = new GradientStop();
            gradientStop.Color = Color.FromRgb(240, 180, 13);
            gradientStop.Offset = 0.0;
            _currentBurstColor.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = Color.FromRgb(255, 161, 000);
            gradientStop.Offset = 0.25;
            _currentBurstColor.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = Color.FromRgb(225, 168, 11);
            gradientStop.Offset = 1.0;
            _currentBurstColor.GradientStops.Add(gradientStop);
            _currentBurstColor.Opacity = 0.5;

            _encryptedBurstColor = new LinearGradientBrush();
            _encryptedBurstColor.StartPoint = new Point(0, 0);
            _encryptedBurstColor.EndPoint = new Point(1, 1);

            gradientStop = new GradientStop();
            gradientStop.Color = Colors.Gray;
            gradientStop.Offset = 0.0;
            _encryptedBurstColor.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = Colors.DarkGray;
            gradientStop.Offset = 0.25;
            _encryptedBurstColor.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = Colors.Gray;
            gradientStop.Offset = 1.0;
            _encryptedBurstColor.GradientStops.Add(gradientStop);
            _encryptedBurstColor.Opacity = 0.5;

            //Red
            _notRecordedColor = new LinearGradientBrush();
            _notRecordedColor.StartPoint = new Point(0, 0);
            _notRecordedColor.EndPoint = new Point(1, 1);

            gradientStop = new GradientStop();
            gradientStop.Color = Colors.DarkGray;
            gradientStop.Offset = 0.0;
            _notRecordedColor.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = Colors.Red;
            gradientStop.Offset = 0.25;
            _notRecordedColor.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = Colors.Red;
            gradientStop.Offset = 0.75;
            _notRecordedColor.GradientStops.Add(gradientStop);

            gradientStop = new GradientStop();
            gradientStop.Color = Colors.DarkGray;
            gradientStop.Offset = 1.0;
            _notRecordedColor.GradientStops.Add(gradientStop);
        }


        private DrawingGroup _burstDrawings;
        private LinearGradientBrush _burstColor;
        private LinearGradientBrush _currentBurstColor;
        private LinearGradientBrush _encryptedBurstColor;
        private LinearGradientBrush _notRecordedColor;

        #endregion

        private DelegateCommand _playCommand;
        private DelegateCommand _pauseCommand;
        private DelegateCommand _stopCommand;
        private DelegateCommand<object> _playSingleBurstCommand;
        private DelegateCommand<object> _selectBurstToDownloadCommand;
        private DelegateCommand<object> _selectOrUnselectAllBurstsToDownloadCommand;
        private DelegateCommand _updateAudioPathCommand;
        private DelegateCommand _nextRecordingCommand;
        private DelegateCommand _previousRecordingCommand;
        private DelegateCommand _downloadAllFilesCommand;
        private DelegateCommand _downloadOnlySelectedBurstsCommand;
        private DelegateCommand _downloadBurstCommand;
        private DelegateCommand<object> _notesCommand;
        private DelegateCommand<object> _removeNotesCommand;
        private Brush _burstsBrush;
        /// <summary>
        /// Nullable so the select-all box can show a mixed state.
        /// </summary>
        private bool? _isSelectAllChecked;
        private bool _isBurstChangedByUser;
        private bool _noBursts;
        private bool _noSessionSelected;
        private bool _isPaused;
        private bool _isPlaying;
        private bool _isPlaySingleBurst;
        private ulong _audioStart;
        private ulong _currentPlayStartTime;
        private ulong _currentAudioEnd;
        private ulong _currentDifferenceOfAudioTime;
        private ulong _audioEnd;
        private string _notes;
        private ulong _currentTimeMinusAudioStart;
        private double _audioDuration;
        private int _burstCounter;
        private string _sessionName;
        private string _sessionFileName;
        private SESSION_TYPE _sessionType;
        private Session _session;
        private ObservableCollection<Burst> _bursts;
        private Style _loaderStyle;
    }
}
