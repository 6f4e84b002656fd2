using System.Collections.ObjectModel;
using Common.Models;

namespace Common.Interfaces
{
    /// <summary>
    /// Downloads bursts of a session into WAV files in the audio folder.
    /// </summary>
    public interface IDownloadService
    {
        void DownloadAudio(Session session, Burst burst);
        void DownloadAllAudio(Session session, ObservableCollection<Burst> Bursts);
        void DownloadOnlySelectedAudio(Session session, ObservableCollection<Burst> Bursts);
    }
}
