/*
 * Holds a single message string and, unlike the response packets, does not derive from
 * ResponsePacket.
 */
namespace Common.Models
{
    public class ArchiverAuthenticationPacket
    {
        public string message { get; set; }
    }
}
