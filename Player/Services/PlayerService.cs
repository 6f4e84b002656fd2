/*
 * Plays streamed audio for one session. SetSession chooses the session and deletes its saved audio
 * file. Play resets the NAudio output and sends a span request through the streamer service. Audio
 * packets then arrive through the AudioReceived event and are queued into a buffered wave
 * provider, and may also be saved to a binary file. Stop sends a zero span request, which
 * re-enables the player controls. The _playing and _prevSeqId fields are shared by these paths,
 * and Play needs SetSession to have been called first.
 */
using System;
using System.Composition;
using Common.Interfaces;
using Common.Models;
using log4net.Config;
using NAudio.Utils;
using NAudio.Wave;
using Prism.Events;
using Common;
using Common.Services;
using System.IO;

namespace Player.Services
{
    [Export(typeof(IPlayerService))]
    [Shared]
    public class PlayerService : BaseService, IPlayerService
    {
        #region fields
        private readonly IStreamerService _streamer;
        private readonly IFileService _fileService;
        private BufferedWaveProvider _waveProvider;
        private Session _sessionToStream;
        private bool _playing;
        private bool _isBufferReady;
        private WaveOut _outputSound = null;
        /// <summary>
        /// ulong.MaxValue means that no packet has been accepted yet, so the first packet is never
        /// treated as a new burst or as a duplicate.
        /// </summary>
        private ulong _prevSeqId = ulong.MaxValue;
        #endregion

        [ImportingConstructor]
        public PlayerService()
        {
            log4net.Config.XmlConfigurator.Configure();
            _streamer = _serviceLocator.GetService<IStreamerService>();
            _fileService = _serviceLocator.GetService<IFileService>();
            InitializePlayerMembers();
            SubscribeToEvents();
            // _playing is still false here, so this call only resets _prevSeqId and sends no
            // request.
            Stop();
        }

        #region public APIs
        public void Play(ulong startTime, ulong endTime)
        {
            try
            {
                _logger.Info("regular");
                // Clearing _playing first makes AddAudio drop any packets that arrive while the
                // output is rebuilt and the new request is built. Playback is only re-armed after
                // the request has been sent.
                _playing = false;
                ResetPlayerMembers();
                _prevSeqId = ulong.MaxValue;
                _isBufferReady = false;
                // If no session has been set, reading _sessionToStream throws a
                // NullReferenceException, which the catch below logs, and _playing stays false.
                AddAudioRequest(startTime, endTime);
                _playing = true;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public void Stop()
        {
            try
            {
                if (_playing)
                {
                    _playing = false;
                    // A zero span is the stop request. AddAudioRequest also treats it as the
                    // signal to re-enable the player controls.
                    AddAudioRequest(0, 0);
                    _outputSound.Stop();
                }
                _prevSeqId = ulong.MaxValue;
                _playing = false;
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public void SetBurstNote(ulong startTime, ulong endTime, string burstNote)
        {
            try
            {
                _logger.Info("regular: sent burst note");
                UpdateAudioBurstNoteRequest(startTime, endTime, burstNote);
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
        #endregion

        public void AddAudioRequest(ulong timeStart, ulong timeEnd)
        {
            // The player controls are disabled for the whole time a real span is being streamed,
            // and are enabled again only by the (0, 0) request that Stop sends.
            if (timeStart == 0 && timeEnd == 0)
                _eventService.GetEvent<Common.EnablePlayerControls>().Publish(true);
            else
                _eventService.GetEvent<Common.EnablePlayerControls>().Publish(false);

            var packet = new StreamRequestPacket();
            packet.Initialize(_storage.GetToken(), _sessionToStream.SessionId);
            packet.SetSpan(timeStart, timeEnd);
            packet.SetSessionType(_sessionToStream.SessionType);
            packet.SetRecipientID(_sessionToStream.ReceiverId);
            packet.SetFileName(_sessionToStream.FileName);

            _logger.Info("<tx>" + packet.Print());
            _streamer.RequestAudio(packet);
        }

        public void UpdateAudioBurstNoteRequest(ulong timeStart, ulong timeEnd, string burstNote)
        {
            var packet = new SetBurstNoteRequestPacket();
            packet.Initialize(_storage.GetToken(), _sessionToStream.SessionId);
            packet.SetSpan(timeStart, timeEnd);
            packet.SetSessionType(_sessionToStream.SessionType);
            packet.SetRecipientID(_sessionToStream.ReceiverId);
            packet.SetBurstNote(burstNote);

            _logger.Info("<tx>" + packet.Print());
            _streamer.RequestSetBurstNote(packet);
        }

        private void AddAudio(AudioPacket packet)
        {
            // Packets that arrive while not playing are dropped before they touch the output
            // device.
            if (!_playing)
                return;

            try
            {
                /* 1000 ms * bytes / (bits-per-byte-sample * 1 channel) * (8 bits / 1 byte) * 1 sample/8000  */
                ulong diff = (ulong)((packet.Audio.Length * 1000.0) / _outputSound.OutputWaveFormat.BitsPerSample / _outputSound.OutputWaveFormat.Channels * 8.0 / _outputSound.OutputWaveFormat.SampleRate);
                
                // The first accepted packet starts the WaveOut device and publishes StartPlaying.
                // Play clears _isBufferReady, so this happens once per Play call.
                if (!_isBufferReady)
                {
                    _isBufferReady = true;
                    _outputSound.Play();
                    _eventService.GetEvent<StartPlaying>().Publish();
                }

                if (_prevSeqId != ulong.MaxValue)
                if (IsNewBurst(packet.SequenceId))
                {
                    _logger.Info("<burst><new><seq_id><" + packet.SequenceId.ToString() + "><seq_id><previous>" + _prevSeqId + ">");
                }

                // ShouldAddSample also records this sequence ID, so a repeated packet is dropped
                // before it is saved to the file or queued for playback.
                if (!ShouldAddSample(packet.SequenceId))
                    return;
                
                WriteToBinaryFile(packet.Audio);
                _waveProvider.AddSamples(packet.Audio, 0, packet.Audio.Length);
            }
            catch (InvalidOperationException e)
            {
                // The handler treats an InvalidOperationException from AddSamples as a full
                // buffer. It discards all queued audio so that new packets can be buffered again.
                _logger.Error("BUFFER FULL." + _waveProvider.BufferedBytes);
                _logger.Info(e);
                _waveProvider.ClearBuffer();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        /// <summary>
        /// Treats a gap of more than 10 sequence IDs, in either direction, as a new burst. With a
        /// previous ID of 100, the ID 115 gives 15 and returns true, while 95 gives 5 and returns
        /// false. Checking the order first keeps the unsigned subtraction from wrapping around.
        /// </summary>
        private bool IsNewBurst(ulong seq)
        {
            if (_prevSeqId <= seq)
                return seq - _prevSeqId > 10;

            if (_prevSeqId - seq > 10)
                return true;

            return false;
        }

        private void ShouldSaveAudio(bool save)
        {
            string path = _storage.GetAudioBinaryPath() + "channel_audio.bin";
            File.Delete(path);
        }

        private bool ShouldAddSample(ulong seqId)
        {
            // Only an exact repeat of the last accepted ID is rejected. Gaps and IDs that go
            // backwards are still accepted.
            if (seqId == _prevSeqId)
            {
                _logger.Warn("Sample not added with sequence ID: " + seqId);
                return false;
            }
            else
            {
                _prevSeqId = seqId;
                return true;
            }
        }

        private void WriteToBinaryFile(byte[] audio)
        {
            try
            {
                // Packets are saved to the file only when saving recordings is turned on in
                // storage.
                if (_storage.GetIsSaveRecordings())
                {
                    var path = _storage.GetAudioBinaryPath() + "channel_audio.bin";
                    _fileService.WriteBinary(path, audio);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }

        public byte[] GetChannelAudio()
        {
            var path = _storage.GetAudioBinaryPath() + "channel_audio.bin";

            // Returns null both when the file does not exist and when reading it fails.
            if (!File.Exists(path))
            {
                return null;
            }
            else
            {
                _logger.Info("Getting channel binary.");
                try
                {
                    var audio = _fileService.GetBinary(path);
                    // The file is deleted after it is read, so each saved recording is returned
                    // once and the next write starts a new file.
                    File.Delete(path);
                    return audio;
                }
                catch (Exception e)
                {
                    _logger.Error(e);
                    return null;
                }
            }
        }

        private void ClearAudioFiles()
        {
            var path = _storage.GetAudioBinaryPath() + "channel_audio.bin";

            try
            {
                File.Delete(path);
            }
            catch(Exception e)
            {
                _logger.Info(e);
            }
        }

        #region private functions

        private void InitializePlayerMembers()
        {
            if (_outputSound != null)
            {
                // Once playback has started, the old WaveOut is disposed and replaced with a new
                // one. If it never started, stopping it is enough.
                if (_isBufferReady)
                { 
                    _outputSound.Dispose();
                    _outputSound = new WaveOut();
                }
                else
                {
                    _outputSound.Stop();
                }
            }
            else
            {
                _outputSound = new WaveOut(); 
            }

            if (_waveProvider != null)
            {
                _waveProvider.ClearBuffer();
            }
            else
            { 
                // The buffer is 8 kHz, 16-bit, mono, which is 16000 bytes per second, so the
                // 800000-byte buffer set below holds 50 seconds of audio.
                _waveProvider = new BufferedWaveProvider(new WaveFormat(8000, 16, 1)); 
            }

            // The stored volume is divided by 10, so a stored 7 becomes 0.7 on the device.
            _outputSound.Volume = (float)(_storage.GetPlaybackVolume() / 10.0);
            _outputSound.NumberOfBuffers = 2;
            _waveProvider.BufferLength = 800000;
            // Init has to come after the buffer length and the number of buffers are set, because
            // it binds the output to the provider configured here.
            _outputSound.Init(_waveProvider);
        }

        private void ResetPlayerMembers()
        {
            try
            {
                InitializePlayerMembers();
            }
            catch (Exception e)
            {
                _logger.Error(e);
                // If the output cannot be created, the app is told to exit because there is no
                // playback device.
                _eventService.GetEvent<ForceAppExitNoPlaybackDevice>().Publish();
            }
        }

        private void SubscribeToEvents()
        {
            _eventService.GetEvent<AudioReceived>().Subscribe(AddAudio);
            _eventService.GetEvent<SaveAudio>().Subscribe(ShouldSaveAudio);
            _eventService.GetEvent<PlaybackVolumeChanged>().Subscribe(UpdatePlaybackVolume);

            _logger.Info("Success");
        }

        private void UpdatePlaybackVolume()
        {
            try
            {
                if (_outputSound != null)
                {
                    _outputSound.Volume = (float)(_storage.GetPlaybackVolume() / 10.0);
                }
            }
            catch (Exception e)
            {
                _logger.Info(e);
            }
        }

        #endregion

        public void SetSession(Session s)
        {
            _sessionToStream = s;
            // Deletes the saved audio file from the previous session so its audio does not mix
            // with the new session's.
            ClearAudioFiles();
        }
    }
}
