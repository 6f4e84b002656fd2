using Common.Models;
using System;
using System.Linq;

namespace Common.Interfaces
{
    /// <summary>
    /// Service that manages file interactions with audio and session data
    /// </summary>
    public interface IFileService
    {
        /// <summary>
        /// Saves a given array of bytes to path
        /// </summary>
        /// <param name="path">the path to save at</param>
        /// <param name="binary">the data to save</param>
        void WriteBinary(string path, byte[] binary);

        /// <summary>
        /// Gets a byte[] from a given file path
        /// </summary>
        /// <param name="path">the file path</param>
        /// <returns>the data from the file</returns>
        /// <exception cref="FileNotFoundException">File was not found at given path</exception>
        byte[] GetBinary(string path);

        /// <summary>
        /// Clears all data from a file
        /// </summary>
        /// <param name="path">the path of the file to clear</param>
        void ClearFile(string path);

        /// <summary>
        /// Deletes a file from the file system.
        /// </summary>
        /// <param name="path">the path to the file</param>
        void DeleteFile(string path);

        /// <summary>
        /// Conveniece function to automatically convert binary audio packets into WAV format
        /// </summary>
        /// <param name="binPath">The path to the .bin file</param>
        /// <param name="wavPath">the path to save the .wav file at</param>
        /// <returns>whether or not the conversion was successful</returns>
        /// <exception cref="ArgumentNullException">Either path was null</exception>
        /// <exception cref="ArgumentException">A path was empty</exception>
        bool BinToWavFile(string binPath, string wavPath);

        /// <summary>
        /// Converts byte[] to usable .wav file
        /// </summary>
        /// <param name="path">file path</param>
        /// <param name="binary">audio file as byte[]</param>
        void CreateWavFile(string path, byte[] binary);
        string FormatBurstFilePath(string talker, string sessionName, SESSION_TYPE type, ulong start);
        string FormatCallFilePath(string sessionName, SESSION_TYPE type, ulong start);
    }
}
