/*
 * Declares unmanaged entry points from two native libraries through P/Invoke, using the Cdecl
 * calling convention.
 */
using System;
using System.Linq;

namespace Common.Models
{
    /// <summary>
    /// decompresses an audio response packet recieved from the iprs server
    /// </summary>
    static class PacketHandlerDLL
    {
        /// <summary>
        /// Results come back through the pointer parameters, so callers need unsafe code and fixed
        /// buffers; out_audio must hold the whole decoded output.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("PacketHandler.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static unsafe extern void DecompressAudio(IntPtr streamArray, byte* out_audio, ulong* sessionID, ulong* senderID, ulong* seqId, ulong* time, int* size, int* is_encrypted);

        [System.Runtime.InteropServices.DllImport("PacketHandler.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static extern void SetEncryptionKey(IntPtr streamArray, int keyCount);

        /// <summary>
        /// Writes into out_audio and returns an int to the caller.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("OpenSSLEncypt.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public static unsafe extern int encrypt(IntPtr streamArray, byte* out_audio);
    }
}
