using System;
using Common.Services;
using Common.Models;
using Common.Interfaces;

namespace Common.Models
{
    /// <summary>
    /// Represents a task in the context of sending a task to the server.
    /// This class can convert a sever response buffer into a runnable task
    /// that contains the request information embedded in the byte array.
    /// </summary>
    public class ResponseTask
    {
        public ResponseTask(byte[] bytes, int byteCount)
        {
            _taskType = (TaskType)BitConverter.ToUInt32(bytes, 0);
            _data = new byte[byteCount - 4];
            Array.Copy(bytes, 4, _data, 0, byteCount - 4);
        }

        public byte[] GetData()
        {
            return this._data;
        }

        public TaskType GetTaskType()
        {
            return this._taskType;
        }

        private readonly byte[] _data;
        private readonly TaskType _taskType;
    }
}
