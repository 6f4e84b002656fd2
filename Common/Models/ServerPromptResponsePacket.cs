/*
 * Response carrying one PROMPT value from the server.
 */
namespace Common.Models
{
    public class ServerPromptResponsePacket : ResponsePacket
    {
        public PROMPT prompt { get; set; }
    }
}
