/*
 * Response packet carrying a burst list with its end time, next start time and filename.
 */
using System.Collections.Generic;

namespace Common.Models
{
    public class BurstsResponsePacket : ResponsePacket
    {
        public List<Burst> bursts { get; set; }
        public ulong time_end { get; set; }
        public ulong next_start_time { get; set; }
        public string filename { get; set; }
    }
}
