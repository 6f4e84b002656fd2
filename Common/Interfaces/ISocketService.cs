using Common.Models;

namespace Common.Interfaces
{
    /// <summary>
    /// This service manages the network connection.
    /// </summary>
    /// <example> Sending API Request packets:
    /// <code>
    ///     SocketService().Send(packet);
    /// </code>
    /// </example>
    public interface ISocketService
    {
        /// <summary>
        /// Sends a RequestPacket to the socket server
        /// </summary>
        /// <param name="msg">RequestPacket to be sent via socket</param>
        void Send(RequestPacket msg);

        /// <summary>
        /// Recieves API Response packets
        /// </summary>
        void BeginReceive();

        /// <summary>
        /// Gets the sequence number for sending required packets 
        /// </summary>
        /// <returns>the current sequence number</returns>
        int GetSequenceNum();

        /// <summary>
        /// Sets the sequence number back to 1
        /// used after a login packet is sent
        /// </summary>
        void ResetSequenceNumber();
        bool StartService();
        void StopService();
        void ShutdownService();
        string ConnectionTypeString();
    }
}
