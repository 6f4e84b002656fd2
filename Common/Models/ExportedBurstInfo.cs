/*
 * Flat per-burst row for exported reports that joins session identity, type and priority with the
 * burst's times, talker and note.
 */
namespace Common.Models
{
    public class ExportedBurstInfo
    {
        public ulong session_id { get; set; }
        public ulong receiver_id { get; set; }
        public ulong sender_id { get; set; }
        private SESSION_TYPE _session_type;
        public SESSION_TYPE session_type
        {
            get { return _session_type; }
            set
            {
                // Applies the same rule as BasicSessionInfo: an emergency private group becomes
                // PRIVATE_EMERGENCY, but only if session_priority was already set when
                // session_type is assigned.
                if (session_priority == SESSION_PRIORITY.EMERGENCY && value == SESSION_TYPE.PRIVATE_GROUP)
                    _session_type = SESSION_TYPE.PRIVATE_EMERGENCY;
                else
                    _session_type = value;
            }
        }
        public SESSION_PRIORITY session_priority { get; set; }
        public ulong time_start { get; set; }
        public ulong burst_time_start { get; set; }
        public ulong burst_time_end { get; set; }
        public string talker_name { get; set; }
        public ulong talker_id { get; set; }
        public string session_name { get; set; }
        public string burst_note { get; set; }
    }
}
