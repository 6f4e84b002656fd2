/*
 * Response to setting a burst note that carries the burst's time range, session id and type, and
 * the note text.
 */
namespace Common.Models
{
    public class SetBurstResponsePacket : ResponsePacket
    {
        public ulong time_start { get; set; }
        public ulong time_end { get; set; }
        public ulong session_id { get; set; }
        public SESSION_TYPE session_type { get; set; }
        public string burst_note { get; set; }
    }
}
