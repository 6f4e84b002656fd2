/*
 * Response payload pairing a list of talker users with a list of basic session summaries, on top
 * of the shared packet fields.
 */
using System.Collections.Generic;
using Common.Models;

namespace Common.Models
{
    public class AllSessionsResponsePacket : ResponsePacket
    {
        public List<User> talkers { get; set; }
        public List<BasicSessionInfo> sessions { get; set; }

    }
}
