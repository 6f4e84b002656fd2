using Common.Interfaces;
using Common.Models;

using System;
using System.Composition;
using System.Threading;

namespace Common.Services
{
    [Export(typeof(IResponseService))]
    [Shared]
    public class ResponseService : BaseService, IResponseService
    {
        private readonly ITaskService _taskService;
        private readonly ResponsePacketHandler _dataPacketHandler;
        private readonly AudioPacketHandler _audioPacketHandler;

        [ImportingConstructor]
        public ResponseService()
        {
            log4net.Config.XmlConfigurator.Configure();
            
            // The task service must be resolved before BeginServiceThread, because the loop starts
            // reading from it at once.
            _taskService = _serviceLocator.GetService<ITaskService>();
            _dataPacketHandler = new ResponsePacketHandler();
            _audioPacketHandler = new AudioPacketHandler();

            /* Updating encryption key. */
            _eventService.GetEvent<EncryptionKeyModification>().Subscribe((EncryptionKeyOptions options) =>
            {
                // This class publishes Modify=true events itself; it reacts only to Modify=false
                // ones, by reloading the key from storage into the audio decoder.
                if (!options.Modify)
                {
                    // The EncryptionKeyOptions is handled in the responseservice since it catches the encryption properly.
                    _audioPacketHandler.UpdateEncryptionKey(_storage.GetEncryptionKey());
                }
            });

            // Starts Service
            BeginServiceThread();
        }

        public void BeginServiceThread()
        {
            new Thread(BeginService).Start();
        }

        // Infinite running thread that receives work from queue.
        public void BeginService()
        {
            // Runs until the task service reports completion; an InvalidOperationException from
            // Pop is logged and also ends the loop.
            while (!_taskService.IsCompleted())
            {
                try
                {
                    var task = _taskService.Pop();
                    HandleTask(task);
                }
                catch (InvalidOperationException e)
                {
                    _logger.Error(e.ToString());
                    break;
                }
            }
            _logger.Info("Response service ended.");
        }

        public void HandleTask(ResponseTask task)
        {
            switch (task.GetTaskType())
            {
                case TaskType.Control:
                    if(_dataPacketHandler.TryConvert(task.GetData(), out ResponsePacket res))
                    {
                        // ResponseReceived is published first, so handlers such as the download
                        // failure check see the packet before CompletedRequest stops the error
                        // watchdog.
                        _eventService.GetEvent<ResponseReceived>().Publish(res);
                        _eventService.GetEvent<CompletedRequest>().Publish();
                    }
                    break;
                case TaskType.Audio:
                    if (_audioPacketHandler.TryConvert(task.GetData(), out AudioPacket packet))
                    {
                        // A key change is requested only for encrypted packets while the archive
                        // is connected, and only when the packet time is after the stored end or
                        // before the stored start. The packet is still published with the current
                        // key either way.
                        if (packet.IsEncrypted && _storage.IsArchiveConnected() &&
                            (packet.Time > _storage.GetEncryptionKeyEndTime() ||
                           packet.Time < _storage.GetEncryptionKeyStartTime()))
                        {
                            _eventService.GetEvent<EncryptionKeyModification>().Publish(
                                new EncryptionKeyOptions()
                                {
                                    Modify = true,
                                    Start = packet.Time
                                });
                        }

                        _logger.Debug(packet.SequenceId);
                        _eventService.GetEvent<AudioReceived>().Publish(packet);
                    }
                    break;
                case TaskType.Download:
                    if (_audioPacketHandler.TryConvert(task.GetData(), out AudioPacket downloadpacket))
                    {
                        if (downloadpacket.IsEncrypted && _storage.IsArchiveConnected() &&
                            (downloadpacket.Time > _storage.GetEncryptionKeyEndTime() ||
                           downloadpacket.Time < _storage.GetEncryptionKeyStartTime()))
                        {
                            _eventService.GetEvent<EncryptionKeyModification>().Publish(
                                new EncryptionKeyOptions()
                                {
                                    Modify = true,
                                    Start = downloadpacket.Time
                                });
                        }

                        _logger.Debug(downloadpacket.SequenceId);
                        // Consumed by DownloadService.OnAudioReceived, which appends the chunk or
                        // treats a repeated sequence id as the end of the download.
                        _eventService.GetEvent<DownloadAudioReceived>().Publish(downloadpacket);
                    }
                    break;
                default:
                    _logger.Error("Packet unrecognized: " + task.GetTaskType().ToString());
                    break;
            }
        }
    }
}
