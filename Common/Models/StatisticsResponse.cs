/*
 * Statistics response holding two online viewer counts.
 */
namespace Common.Models
{
    public class StatisticsResponse : ResponsePacket
    {
        public uint online_viewers { get; set; }
        public uint online_viewers_per_org { get; set; }
    }
}
