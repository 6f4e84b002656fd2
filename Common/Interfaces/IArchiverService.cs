namespace Common.Interfaces
{
    /// <summary>
    /// Talks to the archiver that holds the keys of encrypted audio.
    /// </summary>
    public interface IArchiverService
    {
        /// <summary>
        /// Checks the archiver in the background and records whether it answered.
        /// </summary>
        void AsyncVerify();

        /// <summary>
        /// Fetches and stores the key that covers the given time.
        /// </summary>
        void GetEncryptionKey(ulong start);
    }
}
