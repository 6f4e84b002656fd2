using Common.Models;

namespace Common.Interfaces
{
    /// <summary>
    /// Service that manages playback of audio.
    /// </summary>
    public interface IPlayerService
    {
        void Stop();
        void SetSession(Session s);
        void Play(ulong startTime, ulong endTime);
        void SetBurstNote(ulong startTime, ulong endTime, string burstNote);
        byte[] GetChannelAudio();
    }
}
