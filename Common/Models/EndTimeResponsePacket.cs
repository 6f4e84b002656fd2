/*
 * Response that adds only an end time to the shared packet fields.
 */
namespace Common.Models
{
    public class EndTimeResponsePacket : ResponsePacket
    {
        public ulong time_end { get; set; }
    }
}
