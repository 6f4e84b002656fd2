/*
 * Holds one received audio packet's payload and identifiers, turning the integer encryption flag
 * into a bool when it is built.
 */
namespace Common.Models
{
    public class AudioPacket
    {
        public AudioPacket(ulong session, ulong sender, byte[] decompressedAudio, ulong seqId, ulong time, int isEncrypted)
        {
            Audio = decompressedAudio;
            SenderId = sender;
            SessionId = session;
            SequenceId = seqId;
            Time=time;
            // Only the value 1 counts as encrypted; 0 or any other value gives false.
            IsEncrypted = isEncrypted == 1;
        }

        public byte[] Audio { get; set; }
        public ulong SessionId { get; set; }
        public ulong SenderId { get; set; }
        public ulong SequenceId { get; set; }
        public ulong Time { get; set; }

        public bool IsEncrypted { get; set; }
    }
}
