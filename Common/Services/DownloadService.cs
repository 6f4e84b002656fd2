/*
 * Downloads recorded audio bursts one at a time and saves each as a WAV file. The UI methods start
 * the first request and queue the rest. RequestDownload picks fresh target paths and sends the
 * request to the streamer. Audio chunks arrive through the DownloadAudioReceived event and are
 * appended to a temporary .bin file; failure responses arrive through ResponseReceived. When a
 * burst completes or fails, the next queued pair is started, or the player controls are re-enabled
 * once the queue is empty. The in-progress flag, current paths and last sequence id are shared by
 * every step and describe only the active download.
 */
using Common.Interfaces;
using Common.Models;
using Common.Properties;
using CommonServiceLocator;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Composition;

namespace Common.Services
{
    [Export(typeof(IDownloadService))]
    [Shared]
    public class DownloadService : BaseService, IDownloadService
    {
        /// <summary>
        /// Pairs waiting while another download is active; filled by the UI methods and drained one
        /// at a time when a download completes or fails.
        /// </summary>
        private readonly Queue<(Session, Burst)> _downloadTasks;
        private readonly IFileService _fileService;
        private readonly IStreamerService _streamer;
        private readonly INotificationService _toastService;

        /// <summary>
        /// Set by RequestDownload and cleared only when a download ends with the queue empty; while
        /// it is true, the UI bulk methods ignore new calls.
        /// </summary>
        private bool _downloadInProcess = false;
        private Burst _currentBurst = null;
        private string _downloadPath;
        private string _binaryPath;

        /// <summary>
        /// Sequence id of the last chunk written, or ulong.MaxValue as a "nothing received yet"
        /// marker; reset before each request and after each completion or failure.
        /// </summary>
        private ulong _prevSequence = ulong.MaxValue;

        [ImportingConstructor]
        public DownloadService()
        {
            log4net.Config.XmlConfigurator.Configure();
            _fileService = _serviceLocator.GetService<IFileService>();
            _streamer = _serviceLocator.GetService<IStreamerService>();
            _toastService = _serviceLocator.GetService<INotificationService>();
            // RequestDownload replaces this value with a per-request timestamped path, so it is
            // only used before the first request.
            _binaryPath = _storage.GetAudioBinaryPath();

            _downloadTasks = new Queue<(Session, Burst)>();
            SubscribeToEvents();
        }

        /* From UI to service layer. */
        public void DownloadAudio(Session session, Burst burst)
        {
            // Unlike the bulk methods, this does not check _downloadInProcess, so it starts a
            // request immediately.
            RequestDownload((session, burst));
        }

        /* From UI to service layer. */
        public void DownloadAllAudio(Session session, ObservableCollection<Burst> Bursts)
        {
            if (_downloadInProcess) return;
            _downloadInProcess = false;
            // The first burst goes through RequestDownload, which sets _downloadInProcess, so
            // every later burst is queued. For example, with three bursts one is requested and two
            // wait in the queue.
            foreach (var burst in Bursts)
            {
                if (_downloadInProcess)
                {
                    _downloadTasks.Enqueue((session, burst));
                }
                else
                {
                    RequestDownload((session, burst));
                }
            }
        }

        /* From UI to service layer. */
        public void DownloadOnlySelectedAudio(Session session, ObservableCollection<Burst> Bursts)
        {
            if (_downloadInProcess) return;
            _downloadInProcess = false;

            // The pre-scan finds the empty-selection case before anything is requested, so the
            // user gets a notice and the player controls are turned back on.
            bool any = false;
            foreach(Burst b in Bursts)
            {
                if (b.IsSelectedToDownload)
                {
                    any = true;
                    break;
                }
            }
            if(!any)
            {
                _eventService.GetEvent<EnablePlayerControlsOnDownload>().Publish(true);
                ServiceLocator.Current.TryResolve<INotificationService>()?.NotifyFail(Resources.msg_no_select_autio_file_to_download);
                return;
            }

            // Same pattern as DownloadAllAudio, limited to selected bursts: the first selected one
            // is requested and the rest are queued behind it.
            foreach (var burst in Bursts)
            {
                if (burst.IsSelectedToDownload)
                {
                    if (_downloadInProcess)
                    {
                        _downloadTasks.Enqueue((session, burst));
                    }
                    else
                    {
                        RequestDownload((session, burst));
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only to DOWNLOAD_BURST responses; a failed or errored one aborts the current
        /// download and moves on to the queue.
        /// </summary>
        public void HandleResponse(ResponsePacket p)
        {
            switch (p.command)
            {
                case APICommands.DOWNLOAD_BURST:
                    _logger.Info("Handling Download error.");
                    if (p.RequestFailed() ||
                        p.RequestError())
                    {
                        OnDownloadFailed();
                    }
                    break;
            }
        }

        public void OnAudioReceived(AudioPacket packet)
        {
            // A chunk whose sequence id equals the previous one is taken as the end of the stream.
            // For ids 7, 8, 8, chunks 7 and 8 are appended and the second 8 triggers completion
            // without being written.
            if (_prevSequence == packet.SequenceId)
            {
                OnDownloadComplete();
                return;
            }

            _fileService.WriteBinary(_binaryPath, packet.Audio);
            _prevSequence = packet.SequenceId;
        }

        public void OnDownloadComplete()
        {
            // The temporary .bin file is deleted only after a successful conversion; on failure it
            // stays on disk.
            bool success = _fileService.BinToWavFile(_binaryPath, _downloadPath);
            if(!success)
            {
                _toastService.NotifyFail(Resources.msg_download_fail);
            }
            else
            {
                _toastService.NotifySuccess(Resources.msg_download_complete);
                _fileService.DeleteFile(_binaryPath);
            }
            // The sentinel must be reset before the next request so the next stream's first chunk
            // cannot be mistaken for the end marker.
            _prevSequence = ulong.MaxValue;

            // Process next task.
            if (_downloadTasks.Count > 0)
            {
                RequestDownload(_downloadTasks.Dequeue());
            }
            else
            {
                _downloadInProcess = false;
                _eventService.GetEvent<EnablePlayerControlsOnDownload>().Publish(true);
            }
        }

        /// <summary>
        /// Mirrors the tail of OnDownloadComplete without converting or deleting anything, so the
        /// queue keeps draining after an error.
        /// </summary>
        private void OnDownloadFailed()
        {
            _logger.Error("Download failed.");
            _toastService.NotifyFail(Resources.msg_download_fail);
            _prevSequence = ulong.MaxValue;

            // Process next task.
            if (_downloadTasks.Count > 0)
            {
                RequestDownload(_downloadTasks.Dequeue());
            }
            else
            {
                _downloadInProcess = false;
                _eventService.GetEvent<EnablePlayerControlsOnDownload>().Publish(true);
            }
        }

        public void RequestDownload((Session, Burst) download)
        {
            _downloadInProcess = true;
            _prevSequence = ulong.MaxValue;
            _toastService.NotifyInfo(Resources.msg_downloading);

            // _currentBurst and the two paths are overwritten here. Chunks still arriving for an
            // earlier request would be written to the new file.
            var (session, burst) = download;
            _currentBurst = burst;

            _downloadPath = _fileService.FormatBurstFilePath(_currentBurst.talker_name,
                session.SessionName, session.SessionType,
                _currentBurst.time_start);
            // Appending UtcNow ticks gives each download its own .bin file, so leftovers from
            // failed downloads do not mix with new audio.
            _binaryPath = _storage.GetAudioBinaryPath() + DateTime.UtcNow.Ticks + ".bin";
            var download_packet = new DownloadBurstRequestPacket();
            download_packet.Initialize(_storage.GetToken(), session.SessionId);
            download_packet.SetSpan(_currentBurst.time_start, _currentBurst.time_end);
            download_packet.SetSessionType(session.SessionType);
            download_packet.SetRecipientID(session.ReceiverId);
            download_packet.SetFileName(session.FileName);
            _streamer.DownloadAudio(download_packet);
        }

        private void SubscribeToEvents()
        {
            _eventService.GetEvent<DownloadAudioReceived>().Subscribe(OnAudioReceived);
            _eventService.GetEvent<ResponseReceived>().Subscribe(HandleResponse);
        }
    }
}
