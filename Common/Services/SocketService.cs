/*
 * Connects to the recordings server over UDP (connectionType 0) or TCP (connectionType 1, every
 * message prefixed by its 4-byte little-endian length), logs in with the stored credentials and
 * hands every message it receives to the task service as a ResponseTask.
 */
using System;
using System.Composition;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using Common.Interfaces;
using Common.Models;
using Common.Properties;

namespace Common.Services
{
    /// <summary>
    /// MEF export marked Shared, so one socket, one sequence counter and one receive thread serve
    /// the whole program.
    /// </summary>
    [Export(typeof(ISocketService))]
    [Shared]
    public class SocketService : BaseService, ISocketService
    {
        private readonly ITaskService _taskService;
        private readonly object _sendLock = new object();
        /// <summary>
        /// The receive buffer. On TCP it is replaced with a larger one when a message is longer; on
        /// UDP a datagram larger than this cannot be read in full.
        /// </summary>
        private byte[] _buffer = new byte[65536];
        private Socket _socket;
        private Thread _receiveThread;
        /// <summary>
        /// Incremented for each packet sent without a sequence id, and set back to 1 after each
        /// successful login.
        /// </summary>
        private int _sequence = 1;
        private bool _running;
        /// <summary>
        /// Set while a login started by RefreshToken is pending, so a successful reply also
        /// publishes TokenRefreshComplete.
        /// </summary>
        private bool _refreshing;

        [ImportingConstructor]
        public SocketService()
        {
            _taskService = _serviceLocator.GetService<ITaskService>();
            _eventService.GetEvent<ResponseReceived>().Subscribe(HandleResponse);
            _eventService.GetEvent<RefreshToken>().Subscribe(() =>
            {
                _refreshing = true;
                Login();
            });
        }

        public bool StartService()
        {
            _running = true;
            bool connected = Connect();
            // The receive thread starts even when connecting failed. Its loop then fails, waits
            // two seconds and tries to connect again until it succeeds.
            _receiveThread = new Thread(BeginReceive) { IsBackground = true };
            _receiveThread.Start();
            // Without a connection the login is left to the receive loop, which logs in after a
            // reconnect succeeds.
            if (connected) Login();
            return connected;
        }

        public void StopService()
        {
            // Clearing _running before closing the socket matters: the blocked Receive then
            // throws, the second catch swallows it, and the loop ends so Join can return.
            _running = false;
            _socket?.Close();
            _receiveThread?.Join();
        }

        public void ShutdownService()
        {
            StopService();
            _logger.Info("Socket service shut down.");
        }

        public string ConnectionTypeString()
        {
            return _storage.GetConnectionType() == 1 ? "TCP" : "UDP";
        }

        public void Send(RequestPacket msg)
        {
            // A packet sent again keeps its number. For example, with _sequence at 5 a new packet
            // gets 5 and the counter moves to 6.
            if (msg.GetSequenceNum() < 0) msg.SetSequenceNum(_sequence++);
            // GetRequest is outside the try, so an invalid packet throws InvalidOperationException
            // to the caller.
            var bytes = Encoding.UTF8.GetBytes(msg.GetRequest());
            try
            {
                // The lock keeps each length prefix and its body together when several threads
                // send at once.
                lock (_sendLock)
                {
                    // TCP only: a 120-byte request goes out as the 4-byte length 120 in the
                    // machine's byte order, followed by the 120 bytes.
                    if (_socket.SocketType == SocketType.Stream) _socket.Send(BitConverter.GetBytes(bytes.Length));
                    _socket.Send(bytes);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Send failed: " + e.Message);
            }
        }

        public void BeginReceive()
        {
            while (_running)
            {
                try
                {
                    // On UDP each Receive returns one datagram. On TCP ReceiveFramed returns one
                    // whole message.
                    int count = _socket.SocketType == SocketType.Stream ? ReceiveFramed() : _socket.Receive(_buffer);
                    // A message shorter than 4 bytes cannot hold the TaskType header, so it is
                    // dropped.
                    if (count < 4) continue;
                    // ResponseTask takes the first four bytes as the TaskType and copies the
                    // remaining count - 4 bytes.
                    _taskService.Insert(new ResponseTask(new SocketResponse(_buffer, count).GetData(), count));
                }
                catch (Exception e) when (_running)
                {
                    _logger.Error("Receive failed: " + e.Message);
                    _eventService.GetEvent<SocketServiceReconnecting>().Publish();
                    Thread.Sleep(2000);
                    // After a successful reconnect the service logs in again, because the server
                    // needs a fresh login on the new connection.
                    if (_running && Connect()) Login();
                }
                catch (Exception)
                {
                }
            }
        }

        public int GetSequenceNum()
        {
            return _sequence;
        }

        public void ResetSequenceNumber()
        {
            _sequence = 1;
        }

        private bool Connect()
        {
            try
            {
                bool tcp = _storage.GetConnectionType() == 1;
                _socket?.Close();
                _socket = tcp
                    ? new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp)
                    : new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                _socket.Connect(_storage.GetServerIp(), tcp ? _storage.GetTCPPort() : _storage.GetPort());
                _logger.Info("<connected><" + ConnectionTypeString() + ">");
                return true;
            }
            catch (Exception e)
            {
                _logger.Error("Connection failed: " + e.Message);
                _eventService.GetEvent<WarnUser>().Publish((Resources.msg_error_occured, Resources.msg_error_communication_error, Resources.msg_error_check_IP));
                return false;
            }
        }

        /* Reads one length-prefixed message of the TCP stream into the buffer. */
        private int ReceiveFramed()
        {
            // The 4-byte length is read first and then overwritten by the body, which also starts
            // at offset 0, so the message always sits at the start of the buffer.
            ReceiveExactly(4);
            int length = BitConverter.ToInt32(_buffer, 0);
            if (length > _buffer.Length) _buffer = new byte[length];
            ReceiveExactly(length);
            return length;
        }

        private void ReceiveExactly(int count)
        {
            for (int read = 0; read < count;)
            {
                int n = _socket.Receive(_buffer, read, count - read, SocketFlags.None);
                // Receive returns 0 when the peer has closed the connection. Raising
                // ConnectionReset sends the receive loop into its reconnect path.
                if (n == 0) throw new SocketException((int)SocketError.ConnectionReset);
                read += n;
            }
        }

        private void Login()
        {
            var packet = new AuthenticationRequestPacket();
            // The login carries an empty token. With username, password, version, command and
            // sequence id that makes the 6 fields the packet expects.
            packet.SetToken(string.Empty);
            packet.SetUsername(_storage.GetUsername());
            packet.SetPassword(_storage.GetPassword());
            packet.SetVersion(Assembly.GetExecutingAssembly().GetName().Version.ToString());
            Send(packet);
        }

        private void HandleResponse(ResponsePacket packet)
        {
            // Only login replies are handled here; every other reply is ignored.
            if (!(packet is AuthenticationResponsePacket login)) return;
            if (login.status != status.SUCCESS)
            {
                _refreshing = false;
                // The checks run in this order: blocked account, expired password, generic
                // failure, and anything else counts as a server error.
                string reason = login.RequestFailedAccountBlocked() ? Resources.msg_error_account_blocked
                    : login.RequestFailedPasswordExpired() ? Resources.msg_error_password_expired
                    : login.RequestFailed() ? Resources.msg_error_wrong_credentials
                    : Resources.msg_error_server_error;
                _eventService.GetEvent<WarnUser>().Publish((Resources.msg_error_occured, reason, Resources.msg_contact_admin));
                return;
            }
            // The new token, the server details and the archiver address are saved before
            // subscribers hear of the connection, so their handlers can read them from storage.
            _storage.SaveToken(login.GetToken());
            _storage.SetServerAndIprsVersions(login.server_version, login.iprs_version, login.archiver_ip, null, login.archiver_port);
            // After each successful login the counter restarts, so the next request is numbered 1.
            ResetSequenceNumber();
            _eventService.GetEvent<SocketServiceConnected>().Publish(ConnectionTypeString());
            if (_refreshing)
            {
                _refreshing = false;
                _eventService.GetEvent<TokenRefreshComplete>().Publish(login.GetToken());
            }
        }
    }
}
