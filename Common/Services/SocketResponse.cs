/*
 * Keeps its own copy of the first byteCount bytes of a receive buffer, so later reuse of that
 * buffer leaves the data intact.
 */
using System;

namespace Common.Services
{
    public class SocketResponse
    {
        private readonly byte[] _data;

        public SocketResponse(byte[] bytes, int byteCount)
        {
            _data = new byte[byteCount];
            Array.Copy(bytes, 0, _data, 0, byteCount);
        }

        public byte[] GetData()
        {
            return _data;
        }
    }
}
