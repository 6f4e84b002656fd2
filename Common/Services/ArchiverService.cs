/*
 * Asks the archiver named by the login reply, one JSON request and one JSON reply per TCP
 * connection: the nonce check, and the key of encrypted audio for a given time.
 */
using System;
using System.Composition;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Common.Interfaces;
using Common.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Services
{
    /// <summary>
    /// MEF export marked Shared, so the container hands out one instance.
    /// </summary>
    [Export(typeof(IArchiverService))]
    [Shared]
    public class ArchiverService : BaseService, IArchiverService
    {
        [ImportingConstructor]
        public ArchiverService()
        {
            // With Prism's default options the handler runs on the publisher's thread, so a key
            // request blocks whoever published the event.
            _eventService.GetEvent<EncryptionKeyModification>().Subscribe(options =>
            {
                // Events with Modify false are the ones this class publishes after storing a key.
                // Skipping them stops the class from fetching again in a loop.
                if (options.Modify) GetEncryptionKey(options.Start);
            });
        }

        public void AsyncVerify()
        {
            // Runs in the background. A network or parse error is logged and recorded as not
            // connected.
            Task.Run(() =>
            {
                try
                {
                    var nonce = _storage.GetArchiverNonce();
                    var reply = Ask(new ArchiverAuthenticationPacket { message = nonce });
                    // The archiver counts as connected only when it sends back the same nonce it
                    // was given.
                    _storage.ArchiverConnected(reply.ToObject<ArchiverAuthenticationPacket>().message == nonce);
                }
                catch (Exception e)
                {
                    _logger.Error("Archiver verification failed: " + e.Message);
                    _storage.ArchiverConnected(false);
                }
            });
        }

        public void GetEncryptionKey(ulong start)
        {
            try
            {
                // The anonymous object is serialized as {"time_start": start}.
                var reply = Ask(new { time_start = start });
                // The key arrives as Base64 and is stored with the time span the reply says it
                // covers. A missing or malformed field throws and ends in the catch.
                _storage.SetEncryptionKey(Convert.FromBase64String((string)reply["key"]), (ulong)reply["time_start"], (ulong)reply["time_end"]);
                // Tells subscribers the key for this start time is now in storage.
                _eventService.GetEvent<EncryptionKeyModification>().Publish(new EncryptionKeyOptions { Modify = false, Start = start });
            }
            catch (Exception e)
            {
                _logger.Error("Encryption key request failed: " + e.Message);
            }
        }

        private JObject Ask(object request)
        {
            // Opens a new TCP connection for each request and closes it after the reply.
            using (var client = new TcpClient(_storage.GetArchiverIp(), _storage.GetArchiverPort()))
            using (var stream = client.GetStream())
            {
                var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(request));
                stream.Write(bytes, 0, bytes.Length);
                // Closing the send side tells the archiver the request is complete. ReadToEnd then
                // reads until the archiver closes the connection.
                client.Client.Shutdown(SocketShutdown.Send);
                return JObject.Parse(new StreamReader(stream, Encoding.UTF8).ReadToEnd());
            }
        }
    }
}
