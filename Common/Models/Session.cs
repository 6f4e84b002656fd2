/*
 * Holds the session opened for playing: its identifiers, its time span and its bursts.
 * SessionsByDateViewModel fills it as burst reply chunks arrive.
 */
using System.Collections.Generic;

namespace Common.Models
{
    /// <summary>
    /// A session opened for playing, with its bursts.
    /// </summary>
    public class Session
    {
        public ulong SessionId { get; set; }
        public ulong ReceiverId { get; set; }
        public string SessionName { get; set; }
        public ulong TimeStart { get; set; }
        public ulong TimeEnd { get; set; }
        public SESSION_TYPE SessionType { get; set; }
        public string FileName { get; set; }
        public List<Burst> Bursts { get; set; } = new List<Burst>();
        /// <summary>
        /// The ulong difference of the two times, turned into a double and kept in the same unit as
        /// the times.
        /// </summary>
        public double Duration => TimeEnd - TimeStart;
    }
}
