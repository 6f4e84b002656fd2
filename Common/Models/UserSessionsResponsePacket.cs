/*
 * Response listing session summaries together with a user id.
 */
using System.Collections.Generic;

namespace Common.Models
{
    public class UserSessionsResponsePacket : ResponsePacket
    {
        public ulong user_id { get; set; }
        public List<BasicSessionInfo> sessions { get; set; }
    }
}
