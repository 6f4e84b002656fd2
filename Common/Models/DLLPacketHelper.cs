using log4net.Config;
using NAudio.Wave;
using System;
using System.Runtime.InteropServices;
using Common.Models;
using System.Linq;
using Common.Interfaces;

namespace Common.Models
{
    class DLLPacketHelper
    {
        protected static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// API Constructor
        /// </summary>
        public DLLPacketHelper()
        {
            XmlConfigurator.Configure();
        }

        /// <summary>
        /// Set the encryption key to a given key obtained from the archive key file.
        /// </summary>
        public void SetEncryptionKeyFromArchiver(byte[] keyFile)
        {
            int keyCount = 0;
            if (keyFile.Length < 16)
            {
                Logger.Info("<encryption_key><using_default>");
            }
            else
            {
                keyCount = keyFile.Length / 32;
                if (keyCount == 16)
                {
                    Logger.Info("<encryption_key><using_default><keys_only>");
                }
            }

            IntPtr keyPtr = Marshal.AllocHGlobal(keyFile.Length);
            Marshal.Copy(keyFile, 0, keyPtr, keyFile.Length);
            PacketHandlerDLL.SetEncryptionKey(keyPtr, keyCount);   
            Marshal.FreeHGlobal(keyPtr);
        }

        /// <summary>
        /// Takes in a byte array and attempts to convert it into
        /// a raw AudioPacket object to be played.
        /// </summary>
        /// <param name="packetStream">Byte array to convert into AudioPacket.</param>
        /// <returns>
        /// AudioPacket - if byte array was a complete response packet with a 
        ///                valid data section.
        /// NULL - if byte array was a response packet but the data section is 
        ///        invalid
        ///        or
        ///        byte array was not a well defined response packet.
        /// </returns>
        public unsafe AudioPacket GetAudioPacket(byte[] packetStream)
        {
            IntPtr unmanagedStream = Marshal.AllocHGlobal(packetStream.Length);
            Marshal.Copy(packetStream, 0, unmanagedStream, packetStream.Length);
            ulong[] senderId = new ulong[1];
            int[] size = new int[1];
            int[] isEncrypted = new int[1];
            ulong[] sequenceId = new ulong[1];
            ulong[] time = new ulong[1];
            ulong[] sessionId = new ulong[1];
            byte[] bytesOutput = new byte[30000];
            fixed (byte* Bptr = bytesOutput)
            fixed (ulong* senderIdPtr = senderId)
            fixed (int* sizePtr = size)
            fixed (int* isEncryptedPtr = isEncrypted)
            fixed (ulong* sequenceIdPtr = sequenceId)
            fixed (ulong* timePtr = time)
            fixed (ulong* sessionIdPtr = sessionId)
            {
                PacketHandlerDLL.DecompressAudio(
                    unmanagedStream, Bptr,
                    sessionIdPtr, senderIdPtr, sequenceIdPtr, timePtr,
                sizePtr, isEncryptedPtr);
                if (*sizePtr == -1)
                {
                    Marshal.FreeHGlobal(unmanagedStream);
                    return null;
                }
                else 
                {
                    AudioPacket packet = new AudioPacket(*sessionIdPtr, *senderIdPtr, bytesOutput.Take(*sizePtr).ToArray(),*sequenceIdPtr, 
                                                            *timePtr,*isEncryptedPtr);
                    Marshal.FreeHGlobal(unmanagedStream);
                    return packet;
                }
            }
        }

        /// <summary>
        /// Encrypt a given string password into the common AES encryption.
        /// </summary>
        /// <param name="password">String to encrypt</param>
        public unsafe void Encrypt(string password)
        {
            IntPtr unmanagedStream = Marshal.StringToHGlobalAnsi(password);
            byte[] bytesOutput = new byte[100]; //estimated
            fixed (byte* Bptr = bytesOutput)
            {
                PacketHandlerDLL.encrypt(unmanagedStream, Bptr);
            }
            Marshal.FreeHGlobal(unmanagedStream);
        }
    }
}
