/*
 * Response packet carrying a burst list and its duration.
 */
using System.Collections.Generic;

namespace Common.Models
{
    public class BurstsStreamResponsePacket : ResponsePacket
    {
        public List<Burst> bursts { get; set; }
        public ulong duration { get; set; }
    }
}
