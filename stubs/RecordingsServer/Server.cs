/*
 * Stand-in for the recordings server and its archiver (neither can be had here). It answers the
 * client's wire protocol from the users, sessions, bursts and notes of its JSON data file:
 *   request: one UTF-8 JSON object; UDP one per datagram, TCP each prefixed by its 4-byte length.
 *   reply: 4-byte little-endian task type (0 control, 1 audio, 2 download), then the JSON of a
 *   control reply, or an audio packet: u64 session_id, u64 sender_id, u64 seq_id, u64 time,
 *   i32 is_encrypted, i32 size, then size bytes of 8 kHz 16-bit mono PCM.
 * A burst's audio is a tone whose pitch depends on its talker; an encrypted burst's PCM is XORed
 * with the archiver's key. The archiver answers one JSON request per TCP connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RecordingsServer
{
    public class Server : IDisposable
    {
        private const int Control = 0, Audio = 1, Download = 2;
        private const int Success = 0, Failed = 1, Error = 2, RefreshToken = 3;
        private const int Authorize = 500, Stream = 502, DownloadBurst = 503, SetBurstNote = 504, AllSessions = 505,
            SessionsByUser = 507, BurstsByUser = 508, CancelExport = 509, SessionsByDates = 510, ExportReport = 511,
            BurstsOfSession = 512, Statistics = 513;
        private const int ChunkSize = 4, PacketMs = 100;

        private readonly JObject _data;
        private readonly Dictionary<string, ulong> _tokens = new Dictionary<string, ulong>();
        private readonly Dictionary<string, int> _streams = new Dictionary<string, int>();
        private readonly UdpClient _udp;
        private readonly TcpListener _tcp;
        private readonly TcpListener _archiver;
        private volatile bool _running = true;

        public Server(string dataFile, int udpPort, int tcpPort, int? archiverPort = null)
        {
            _data = JObject.Parse(File.ReadAllText(dataFile));
            foreach (var session in _data["sessions"])
            {
                session["time_start"] = session["bursts"].Min(b => (ulong)b["time_start"]);
                session["time_end"] = session["bursts"].Max(b => (ulong)b["time_end"]);
            }
            _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, udpPort));
            _tcp = new TcpListener(IPAddress.Loopback, tcpPort);
            _archiver = new TcpListener(IPAddress.Loopback, archiverPort ?? (int)_data["archiver"]["port"]);
        }

        public int UdpPort => ((IPEndPoint)_udp.Client.LocalEndPoint).Port;
        public int TcpPort => ((IPEndPoint)_tcp.LocalEndpoint).Port;
        public int ArchiverPort => ((IPEndPoint)_archiver.LocalEndpoint).Port;

        public void Start()
        {
            _tcp.Start();
            _archiver.Start();
            Run(ServeUdp);
            Run(() => Accept(_tcp, ServeTcp));
            Run(() => Accept(_archiver, ServeArchiver));
        }

        public void Dispose()
        {
            _running = false;
            _udp.Close();
            _tcp.Stop();
            _archiver.Stop();
        }

        /* The PCM of a burst between two times: a tone of the talker's pitch, counted from the burst's start. */
        public static byte[] Tone(ulong senderId, ulong burstStart, ulong from, ulong to)
        {
            double pitch = 300 + 100 * (senderId % 8);
            long first = (long)(from - burstStart) * 8, count = (long)(to - from) * 8;
            var pcm = new byte[count * 2];
            for (long i = 0; i < count; i++)
            {
                short sample = (short)(8000 * Math.Sin(2 * Math.PI * pitch * (first + i) / 8000));
                pcm[2 * i] = (byte)sample;
                pcm[2 * i + 1] = (byte)(sample >> 8);
            }
            return pcm;
        }

        private static void Run(Action loop)
        {
            new Thread(() => loop()) { IsBackground = true }.Start();
        }

        private void ServeUdp()
        {
            while (_running)
            {
                try
                {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    var bytes = _udp.Receive(ref from);
                    Handle(bytes, from.ToString(), reply => _udp.Send(reply, reply.Length, from));
                }
                catch (Exception e) when (_running && !(e is ObjectDisposedException))
                {
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            while (_running)
            {
                try
                {
                    var client = listener.AcceptTcpClient();
                    Run(() => serve(client));
                }
                catch (Exception)
                {
                    return;
                }
            }
        }

        private void ServeTcp(TcpClient client)
        {
            var stream = client.GetStream();
            var name = client.Client.RemoteEndPoint.ToString();
            Action<byte[]> send = reply =>
            {
                lock (stream)
                {
                    stream.Write(BitConverter.GetBytes(reply.Length), 0, 4);
                    stream.Write(reply, 0, reply.Length);
                }
            };
            try
            {
                while (_running)
                    Handle(ReadExactly(stream, BitConverter.ToInt32(ReadExactly(stream, 4), 0)), name, send);
            }
            catch (Exception)
            {
                client.Close();
            }
        }

        private static byte[] ReadExactly(NetworkStream stream, int count)
        {
            var bytes = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(bytes, read, count - read);
                if (n == 0) throw new EndOfStreamException();
                read += n;
            }
            return bytes;
        }

        private void ServeArchiver(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                var request = JObject.Parse(new StreamReader(stream, Encoding.UTF8).ReadToEnd());
                var archiver = (JObject)_data["archiver"];
                JObject reply = request["message"] != null
                    ? new JObject { ["message"] = (string)request["message"] == (string)archiver["nonce"] ? archiver["nonce"] : "" }
                    : new JObject { ["key"] = archiver["key"], ["time_start"] = archiver["time_start"], ["time_end"] = archiver["time_end"] };
                var bytes = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /* Answers one request; one that can't be answered gets status error. */
        private void Handle(byte[] bytes, string client, Action<byte[]> send)
        {
            JObject request = null;
            try
            {
                request = JObject.Parse(Encoding.UTF8.GetString(bytes));
                Answer(request, client, send);
            }
            catch (Exception e) when (!(e is IOException))
            {
                SendControl(send, new JObject { ["command"] = request?["command"], ["status"] = Error, ["sequence_id"] = request?["sequence_id"] });
            }
        }

        private void Answer(JObject request, string client, Action<byte[]> send)
        {
            int command = (int)request["command"];
            var reply = new JObject { ["command"] = command, ["status"] = Success, ["sequence_id"] = request["sequence_id"] };
            ulong start = (ulong?)request["time_start"] ?? 0, end = (ulong?)request["time_end"] ?? 0;
            if (command == Authorize)
            {
                Login(request, reply);
                SendControl(send, reply);
                return;
            }
            ulong userId;
            lock (_tokens)
            {
                if (!_tokens.TryGetValue((string)request["token"] ?? "", out userId))
                {
                    reply["status"] = RefreshToken;
                    SendControl(send, reply);
                    return;
                }
            }
            var session = Sessions().FirstOrDefault(s => (ulong)s["session_id"] == ((ulong?)request["session_id"] ?? 0));
            switch (command)
            {
                case AllSessions:
                    SendChunks(send, reply, ("talkers", Users()), ("sessions", Sessions().Select(Info)));
                    break;
                case SessionsByDates:
                    SendChunks(send, reply, ("sessions", InSpan(start, end).Select(Info)));
                    break;
                case SessionsByUser:
                    ulong user = (ulong)request["user_id"];
                    reply["user_id"] = user;
                    SendChunks(send, reply, ("sessions", InSpan(start, end).Where(s => Takes(s, user)).Select(Info)));
                    break;
                case BurstsOfSession:
                case BurstsByUser:
                    reply["time_end"] = session["time_end"];
                    reply["next_start_time"] = 0;
                    reply["filename"] = session["file"];
                    var bursts = BurstsIn(session, start, end)
                        .Where(b => command == BurstsOfSession || (ulong)b["sender_id"] == (ulong)request["user_id"]);
                    SendChunks(send, reply, ("bursts", bursts.Select(b => BurstInfo(session, b))));
                    break;
                case Stream:
                    int generation;
                    lock (_streams) generation = _streams[client] = (_streams.TryGetValue(client, out var g) ? g : 0) + 1;
                    if (start == 0 && end == 0) return;
                    Func<bool> current = () => { lock (_streams) return _streams[client] == generation; };
                    Task.Run(() =>
                    {
                        if (SendAudio(send, Audio, session, start, end, current, PacketMs) || !current()) return;
                        reply["status"] = Failed;
                        SendControl(send, reply);
                    });
                    break;
                case DownloadBurst:
                    if (!SendAudio(send, Download, session, start, end, () => true, 2))
                    {
                        reply["status"] = Failed;
                        SendControl(send, reply);
                    }
                    break;
                case SetBurstNote:
                    var burst = BurstsIn(session, start, end).FirstOrDefault(b => (ulong)b["time_start"] == start && (ulong)b["time_end"] == end);
                    foreach (var field in new[] { "time_start", "time_end", "session_id", "type", "burst_note" })
                        reply[field == "type" ? "session_type" : field] = request[field];
                    if (burst == null) reply["status"] = Failed;
                    else lock (_data) burst["burst_note"] = request["burst_note"];
                    SendControl(send, reply);
                    break;
                case ExportReport:
                    SendChunks(send, reply, ("burst_info", InSpan(start, end).SelectMany(s => BurstsIn(s, start, end).Select(b => Exported(s, b)))));
                    break;
                case CancelExport:
                    SendControl(send, reply);
                    break;
                case Statistics:
                    lock (_tokens) reply["online_viewers"] = reply["online_viewers_per_org"] = _tokens.Values.Distinct().Count();
                    SendControl(send, reply);
                    break;
                default:
                    reply["status"] = Error;
                    SendControl(send, reply);
                    break;
            }
        }

        private void Login(JObject request, JObject reply)
        {
            var user = _data["users"].FirstOrDefault(u => (string)u["user_name"] == (string)request["username"] && (string)u["password"] == (string)request["password"]);
            if (user == null)
            {
                reply["status"] = Failed;
                return;
            }
            var token = Guid.NewGuid().ToString("N");
            lock (_tokens) _tokens[token] = (ulong)user["user_id"];
            reply["token"] = token;
            reply["server_version"] = _data["server_version"];
            reply["iprs_version"] = _data["iprs_version"];
            reply["archiver_ip"] = _data["archiver"]["ip"];
            reply["archiver_port"] = ArchiverPort;
        }

        /* Sends the bursts' audio in the span as packets of PacketMs, pausing between packets; false when there was none. */
        private bool SendAudio(Action<byte[]> send, int type, JToken session, ulong start, ulong end, Func<bool> going, int pauseMs)
        {
            byte[] last = null;
            var key = Convert.FromBase64String((string)_data["archiver"]["key"]);
            foreach (var burst in session == null ? Enumerable.Empty<JToken>() : BurstsIn(session, start, end))
            {
                ulong burstStart = (ulong)burst["time_start"], burstEnd = Math.Min((ulong)burst["time_end"], end);
                bool encrypted = (bool)burst["is_enc"];
                for (ulong t = Math.Max(start, burstStart); t < burstEnd && going(); t += PacketMs)
                {
                    var pcm = Tone((ulong)burst["sender_id"], burstStart, t, Math.Min(t + PacketMs, burstEnd));
                    for (int i = 0; encrypted && i < pcm.Length; i++) pcm[i] ^= key[i % key.Length];
                    var packet = new MemoryStream();
                    var writer = new BinaryWriter(packet);
                    writer.Write(type);
                    writer.Write((ulong)session["session_id"]);
                    writer.Write((ulong)burst["sender_id"]);
                    writer.Write(t / PacketMs);
                    writer.Write(t);
                    writer.Write(encrypted ? 1 : 0);
                    writer.Write(pcm.Length);
                    writer.Write(pcm);
                    send(last = packet.ToArray());
                    Thread.Sleep(pauseMs);
                }
            }
            if (last != null && type == Download) send(last);
            return last != null;
        }

        private static void SendControl(Action<byte[]> send, JObject reply)
        {
            if (reply["total_chunk"] == null) reply["total_chunk"] = reply["current_chunk"] = 1;
            var json = Encoding.UTF8.GetBytes(reply.ToString(Formatting.None));
            send(BitConverter.GetBytes(Control).Concat(json).ToArray());
        }

        /* Splits long lists into chunks of ChunkSize, one reply each. */
        private static void SendChunks(Action<byte[]> send, JObject reply, params (string name, IEnumerable<JToken> items)[] lists)
        {
            var arrays = lists.Select(l => (l.name, items: l.items.ToList())).ToList();
            int total = Math.Max(1, arrays.Max(l => (l.items.Count + ChunkSize - 1) / ChunkSize));
            for (int chunk = 0; chunk < total; chunk++)
            {
                var part = (JObject)reply.DeepClone();
                part["total_chunk"] = total;
                part["current_chunk"] = chunk + 1;
                foreach (var (name, items) in arrays) part[name] = new JArray(items.Skip(chunk * ChunkSize).Take(ChunkSize));
                SendControl(send, part);
            }
        }

        private IEnumerable<JToken> Users()
        {
            return _data["users"].Select(u => new JObject { ["user_id"] = u["user_id"], ["user_name"] = u["user_name"] });
        }

        private IEnumerable<JToken> Sessions()
        {
            return _data["sessions"];
        }

        private IEnumerable<JToken> InSpan(ulong start, ulong end)
        {
            return Sessions().Where(s => (ulong)s["time_start"] <= end && (ulong)s["time_end"] >= start);
        }

        private static IEnumerable<JToken> BurstsIn(JToken session, ulong start, ulong end)
        {
            return session["bursts"].Where(b => (ulong)b["time_start"] < end && (ulong)b["time_end"] > start);
        }

        private static bool Takes(JToken session, ulong user)
        {
            return (ulong)session["receiver_id"] == user || session["bursts"].Any(b => (ulong)b["sender_id"] == user);
        }

        private string UserName(JToken id)
        {
            return (string)_data["users"].FirstOrDefault(u => (ulong)u["user_id"] == (ulong)id)?["user_name"] ?? "";
        }

        /* The priority comes before the type: the client reads the type knowing the priority. */
        private static JObject Info(JToken s)
        {
            return new JObject
            {
                ["session_id"] = s["session_id"], ["receiver_id"] = s["receiver_id"], ["sender_id"] = s["sender_id"],
                ["session_priority"] = s["session_priority"], ["session_type"] = s["session_type"],
                ["time_start"] = s["time_start"], ["time_end"] = s["time_end"], ["session_name"] = s["session_name"]
            };
        }

        private JObject BurstInfo(JToken session, JToken b)
        {
            return new JObject
            {
                ["time_start"] = b["time_start"], ["time_end"] = b["time_end"], ["talker_name"] = UserName(b["sender_id"]),
                ["sender_id"] = b["sender_id"], ["talker_priority"] = session["session_priority"],
                ["sequence_id"] = (session["bursts"].ToList().IndexOf(b) + 1).ToString(), ["is_enc"] = b["is_enc"], ["burst_note"] = b["burst_note"]
            };
        }

        private JObject Exported(JToken s, JToken b)
        {
            return new JObject
            {
                ["session_id"] = s["session_id"], ["receiver_id"] = s["receiver_id"], ["sender_id"] = s["sender_id"],
                ["session_priority"] = s["session_priority"], ["session_type"] = s["session_type"], ["time_start"] = s["time_start"],
                ["burst_time_start"] = b["time_start"], ["burst_time_end"] = b["time_end"], ["talker_name"] = UserName(b["sender_id"]),
                ["talker_id"] = b["sender_id"], ["session_name"] = s["session_name"], ["burst_note"] = b["burst_note"]
            };
        }
    }
}
