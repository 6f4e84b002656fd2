/*
 * Turns raw received bytes into AudioPacket objects through a native packet helper, logging
 * failures and returning null or false instead of throwing. The constructor creates the helper
 * once, and if that fails it logs the error and leaves the field null.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Security;
using Common.Services;

namespace Common.Models
{
    /// <summary>
    ///  Converts the broadcast bytes receieved from the server into an Audio Packet containing 
    /// the speaker id, the session id and the audio inside the packets.
    /// </summary>
    public sealed class AudioPacketHandler : BaseService
    {
        private readonly DLLPacketHelper _dllHelper;

        public AudioPacketHandler()
        {
            log4net.Config.XmlConfigurator.Configure();
            try
            {
                _dllHelper = new DLLPacketHelper();
            }
            catch (Exception e)
            {
                _logger.Error( "DLL Error: " + e);
            }
        }


        /// <summary>
        /// Passes the key straight to the helper with no catch, so any exception reaches the
        /// caller.
        /// </summary>
        public void UpdateEncryptionKey(byte[] key)
        {
            _dllHelper.SetEncryptionKeyFromArchiver(key);
        }

        /// <summary>
        /// These attributes let the catch below also receive corrupted-state exceptions, such as
        /// access violations from native code, which managed catch blocks otherwise skip.
        /// </summary>
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public  AudioPacket GetPacket(byte[] bytes)
        {
            try
            {
                return _dllHelper.GetAudioPacket(bytes);
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        public bool TryConvert(byte[] bytes, out AudioPacket audio)
        {
            try
            {
                audio = GetPacket(bytes);
                // A null here means GetPacket has already logged the helper's failure.
                if (null == audio)
                    return false;

            }
            catch (Exception e)
            {
                _logger.Error("Audio packet conversion failed" + e);
                audio = null;
                return false;
            }
            return true;
        }
    }
}
