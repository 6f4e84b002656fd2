using Common.Converters;
using Common.Interfaces;
using NAudio.Wave;
using System;
using System.Composition;
using System.IO;

namespace Common.Services
{
    [Export(typeof(IFileService))]
    [Shared]
    public class FileService : BaseService, IFileService
    {
        [ImportingConstructor]
        public FileService()
        {
            log4net.Config.XmlConfigurator.Configure();
        }

        /// <summary>
        /// Returns false instead of throwing: any exception while reading or writing is logged and
        /// turned into a false result.
        /// </summary>
        public bool BinToWavFile(string binPath, string wavPath)
        {
            try
            {
                // Read the raw binary file as an input stream for NAudio.
                // By doing so, we don't need to dynamically create a file every time
                // memory is updated.
                var fileStream = new FileStream(binPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var binaryReader = new BinaryReader(fileStream);
                // The entire file is loaded into memory and described as raw 8 kHz 16-bit mono
                // PCM, because the .bin file has no header.
                var rawSource = new RawSourceWaveStream(new MemoryStream(binaryReader.ReadBytes((int)fileStream.Length)), new WaveFormat(8000, 16, 1));

                WaveFileWriter.CreateWaveFile(wavPath, rawSource);

                // Clean
                rawSource.Dispose();
                fileStream.Dispose();
                _logger.Error($"<file><created>{wavPath}");

                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Failed to create wave file: " + e);
                return false;
            }
        }

        public void ClearFile(string path)
        {
            File.WriteAllText(path, string.Empty);
        }

        /// <summary>
        /// Same audio format as BinToWavFile, but exceptions are not caught here and reach the
        /// caller.
        /// </summary>
        public void CreateWavFile(string path, byte[] binary)
        {
            var memorySource = new RawSourceWaveStream(new MemoryStream(binary), new WaveFormat(8000, 16, 1));
            WaveFileWriter.CreateWaveFile(path, memorySource);
        }

        public void DeleteFile(string path)
        {
            if (File.Exists(path)) File.Delete(path);
        }

        /* Format file path for burst file. */
        public string FormatBurstFilePath(string talker, string sessionName, SESSION_TYPE type, ulong start)
        {
            // Spaces and characters invalid in file names are removed, and the session name is cut
            // at its first '<'. For example, "Ops A<x>" becomes "Ops A" and then "OpsA".
            string fileName = $"timeNow-{DateTime.Now.ToLocalTime().ToString("dd-MM-yyyy_HH-mm-ss-fff")}-time-{FormatDate(start)}-speaker-{RemoveInvalidFileNameChars(talker.Replace(" ", ""))}-sessName-{RemoveInvalidFileNameChars(sessionName.Split('<')[0].Replace(" ", ""))}-sessType-{new TypeConverter().Convert(type, null, null, null)?.ToString()}";
            return _storage.GetAudioPath() + "\\" + fileName + ".wav";
        }

        public string FormatCallFilePath(string sessionName, SESSION_TYPE type, ulong start)
        {
            string fileName = $"timeNow-{DateTime.Now.ToLocalTime().ToString("dd-MM-yyyy_HH-mm-ss-fff")}-time-{FormatDate(start)}-name-{RemoveInvalidFileNameChars(sessionName.Split('<')[0].Replace(" ", ""))}-{new TypeConverter().Convert(type, null, null, null)?.ToString()}";
            return _storage.GetAudioPath() + "\\" + fileName + ".wav";
        }

        private static string RemoveInvalidFileNameChars(string value)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                value = value.Replace(c.ToString(), "");
            }
            return value;
        }

        private string FormatDate(ulong time)
        {
            // Reads the value as milliseconds since 1970-01-01. The unspecified-kind result is
            // treated as UTC by ToLocalTime, so 1000 gives 00:00:01.000 UTC shifted to local time.
            TimeSpan t = TimeSpan.FromMilliseconds(time);
            DateTime date = new DateTime(1970, 1, 1) + t;
            return date.ToLocalTime().ToString("dd-MM-yyyy_HH-mm-ss-fff");
        }

        /// <summary>
        /// Returns null on any failure, so callers must check for null before using the bytes.
        /// </summary>
        public byte[] GetBinary(string path)
        {
            try
            {
                // Open files in ReadWrite as data may be written to file while we read.
                var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                var binaryReader = new BinaryReader(fileStream);
                byte[] bytes = binaryReader.ReadBytes((int)fileStream.Length);
                fileStream.Close();
                return bytes;
            }
            catch (Exception e)
            {
                _logger.Error(e);
                return null;
            }
        }

        public void WriteBinary(string path, byte[] binary)
        {
            try
            {
                // FileMode.Append creates the file if it does not exist, so the first chunk of a
                // download needs no setup. Write errors are logged and otherwise ignored.
                var binaryWriter = new BinaryWriter(File.Open(path, FileMode.Append));
                binaryWriter.Write(binary);
                binaryWriter.Close();
            }
            catch (Exception e)
            {
                _logger.Error(e);
            }
        }
    }
}
