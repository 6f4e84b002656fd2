/*
 * Declares streaming requests, each driven by a RequestPacket: audio retrieval, burst notes,
 * downloads.
 */
using Common.Models;

namespace Common.Interfaces
{
    public interface IStreamerService
    {
        bool RequestAudio(RequestPacket p);
        bool RequestSetBurstNote(RequestPacket p);
        void DownloadAudio(RequestPacket p);
    }
}
