using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Common;
using Common.Interfaces;
using Common.Models;
using Common.Properties;
using NAudio.Wave;
using RecordingsServer;
using Xunit;

namespace Tests
{
    [Collection("client")]
    public class ConnectionTests
    {
        /// <summary>
        /// Dec17, Dec18 and Dec19 are 86,400,000 apart, one day in milliseconds. The burst start
        /// constants fall inside those days.
        /// </summary>
        private const ulong Dec17 = 1797465600000, Dec18 = 1797552000000, Dec19 = 1797638400000;
        private const ulong DispatchStart = 1797498000000, RescueStart = 1797581700000, MaintenanceStart = 1797583200000;
        private readonly ClientFixture _client;
        private readonly IRequestService _requests;

        public ConnectionTests(ClientFixture client)
        {
            _client = client;
            _requests = client.Export<IRequestService>();
        }

        /// <summary>
        /// Replies are filtered by command because other replies, such as a login, pass through the
        /// same ResponseReceived event. Assert.IsType then fails if the packet for that command is
        /// not of the expected class.
        /// </summary>
        private T Reply<T>(Action trigger, APICommands command) where T : ResponsePacket
        {
            return Assert.IsType<T>(_client.Next<ResponseReceived, ResponsePacket>(trigger, p => p.command == command));
        }

        /// <summary>
        /// The connection type is stored before the restart so that the new start uses it. Waiting
        /// for SocketServiceConnected keeps the test from sending requests before the login
        /// finishes.
        /// </summary>
        private void Reconnect(int connectionType)
        {
            _client.Storage.SetConnectionType(connectionType);
            _client.Socket.StopService();
            _client.Next<SocketServiceConnected, string>(() => _client.Socket.StartService());
        }

        /// <summary>
        /// Session 1, named "Dispatch", is the first session returned for Dec17 in the dates test.
        /// Its file name is what the bursts reply for it reports.
        /// </summary>
        private static Session Dispatch()
        {
            return new Session { SessionId = 1, SessionName = "Dispatch", SessionType = SESSION_TYPE.GROUP, FileName = "dispatch_20261217.rec" };
        }

        /* Builds the packet as the player service does. */
        private RequestPacket Stream(Session session, ulong start, ulong end)
        {
            var packet = new StreamRequestPacket();
            packet.Initialize(_client.Storage.GetToken(), session.SessionId);
            packet.SetSpan(start, end);
            packet.SetSessionType(session.SessionType);
            packet.SetRecipientID(session.ReceiverId);
            packet.SetFileName(session.FileName);
            return packet;
        }

        /* Plays the span; its audio must come at the pace it plays, with no "no more audio" reply after it. */
        private byte[] PlayedAudio(Session session, ulong start, ulong end)
        {
            // A failed PLAY_AUDIO reply is how the server says there is no more audio. After the
            // audio is collected, waiting 500 ms for one checks that none follows a span that has
            // audio.
            var ended = new ManualResetEventSlim();
            _client.Events.GetEvent<ResponseReceived>().Subscribe(p =>
            {
                if (p.command == APICommands.PLAY_AUDIO && p.RequestFailed()) ended.Set();
            });
            int bytes = 0;
            var clock = Stopwatch.StartNew();
            // At 8000 Hz, 16-bit mono, a millisecond is 16 bytes, so collection stops once the
            // running byte total reaches the span times 16. For 2000 ms that is 32,000 bytes. The
            // last lambda adds to bytes as a side effect, and packets of other sessions are
            // skipped.
            var packets = _client.Collect<AudioReceived, AudioPacket>(() => _client.Export<IStreamerService>().RequestAudio(Stream(session, start, end)),
                p => p.SessionId == session.SessionId, p => (bytes += p.Audio.Length) >= (int)(end - start) * 16);
            // Audio must arrive at roughly playback speed. For a 2000 ms span, the elapsed time
            // must fall between 1600 and 4000 ms.
            Assert.InRange(clock.ElapsedMilliseconds, (long)(end - start) * 8 / 10, (long)(end - start) * 2);
            Assert.False(ended.Wait(500), "no more audio in a span that has audio");
            // Payloads are joined in arrival order to compare with the generated tone.
            return packets.SelectMany(p => p.Audio).ToArray();
        }

        [Theory]
        [InlineData(1)]
        [InlineData(0)]
        public void LogsInOverUdpAndTcpAndStoresTheToken(int connectionType)
        {
            // The token is cleared first, so a non-null token afterwards proves that this
            // reconnect logged in.
            _client.Storage.SaveToken(null);

            Reconnect(connectionType);

            Assert.NotNull(_client.Storage.GetToken());
            Assert.Equal(connectionType == 1 ? "TCP" : "UDP", _requests.GetConnectionTypeString());
        }

        [Fact]
        public void TcpStartedWhileTheServerIsDownLogsInOnceItIsUp()
        {
            // The ports are kept so that the new server binds the same ports the INI points at.
            int udpPort = _client.Server.UdpPort, tcpPort = _client.Server.TcpPort, archiverPort = _client.Server.ArchiverPort;
            _client.Storage.SetConnectionType(1);
            _client.Socket.StopService();
            _client.Server.Dispose();

            // With the server gone, StartService is expected to fail. The connected event must
            // still come once the server is back, without another StartService call.
            Assert.False(_client.Socket.StartService());
            _client.Next<SocketServiceConnected, string>(() =>
            {
                _client.Server = new Server("recordings.json", udpPort, tcpPort, archiverPort);
                _client.Server.Start();
            });

            // Switches back to UDP so that later tests connect as the fixture did.
            Reconnect(0);
        }

        [Fact]
        public void WrongPasswordComesBackAsWarnUser()
        {
            _client.Storage.SetPassword("wrong");
            try
            {
                // Restarting with the wrong password is expected to publish WarnUser, with the
                // credentials message as its second item. The finally block restores the password
                // and reconnects even if that assertion fails.
                var warning = _client.Next<WarnUser, (string, string, string)>(() =>
                {
                    _client.Socket.StopService();
                    _client.Socket.StartService();
                });
                Assert.Equal(Resources.msg_error_wrong_credentials, warning.Item2);
            }
            finally
            {
                _client.Storage.SetPassword("alice-pass");
                Reconnect(0);
            }
        }

        [Fact]
        public void SessionsByDatesAreThoseOfTheSpan()
        {
            // The span Dec17 to Dec18 is expected to hold sessions 1 and 2 only.
            var reply = Reply<AllSessionsResponsePacket>(() => _requests.GetSessionsByDates(_client.Storage.GetToken(), Dec17, Dec18), APICommands.GET_SESSIONS_BY_DATES);

            Assert.Equal(new ulong[] { 1, 2 }, reply.sessions.Select(s => s.session_id));
            Assert.Equal("Dispatch", reply.sessions[0].session_name);
        }

        [Fact]
        public void AllUsersAreTheTalkersOfTheData()
        {
            // The users list arrives as the talkers of a GET_ALL_SESSIONS reply.
            var reply = Reply<AllSessionsResponsePacket>(() => _requests.GetAllUsers(_client.Storage.GetToken()), APICommands.GET_ALL_SESSIONS);

            Assert.Equal(new[] { "alice", "bob", "carol" }, reply.talkers.Select(u => u.user_name));
        }

        [Fact]
        public void SessionsByUserAreThoseTheUserTookPartIn()
        {
            // User 102 is expected in sessions 1, 2 and 4 between Dec17 and Dec19.
            var reply = Reply<UserSessionsResponsePacket>(() => _requests.GetSessionsByUser(_client.Storage.GetToken(), 102, Dec17, Dec19), APICommands.GET_SESSIONS_BY_USER);

            Assert.Equal(new ulong[] { 1, 2, 4 }, reply.sessions.Select(s => s.session_id));
        }

        [Fact]
        public void BurstsOfASessionComeWithTheirTalkers()
        {
            var reply = Reply<BurstsResponsePacket>(() => _requests.GetBurstsFromOneSessionRecord(_client.Storage.GetToken(), 1, SESSION_TYPE.GROUP, Dec17, Dec18, 0),
                APICommands.GET_ALL_BURSTS_SESSION);

            Assert.Equal(new[] { "alice", "bob", "alice" }, reply.bursts.Select(b => b.talker_name));
            Assert.Equal(DispatchStart, reply.bursts[0].time_start);
            Assert.Equal("dispatch_20261217.rec", reply.filename);
            // Doubling the bursts and reversing them gives an unordered list with duplicates. For
            // starts t1<t2<t3 it gives t3,t2,t1,t3,t2,t1, and Sort must yield t1,t1,t2,t2,t3,t3,
            // so Burst's comparison orders by time_start.
            var sorted = reply.bursts.Concat(reply.bursts).Reverse().ToList();
            sorted.Sort();
            Assert.Equal(sorted.Select(b => b.time_start).OrderBy(t => t), sorted.Select(b => b.time_start));
        }

        [Fact]
        public void StreamedAudioIsTheBurstsPcmAtThePaceItPlays()
        {
            // Expects talker 101's tone for the first 2000 ms of the Dispatch burst.
            Assert.Equal(Server.Tone(101, DispatchStart, DispatchStart, DispatchStart + 2000), PlayedAudio(Dispatch(), DispatchStart, DispatchStart + 2000));
        }

        [Fact]
        public void ASpanBetweenBurstsGetsNoMoreAudio()
        {
            // The span from 2000 to 3000 ms after DispatchStart lies between bursts; the next
            // burst, bob's, starts at +3000. The reply is expected to be a failed PLAY_AUDIO
            // reply.
            var reply = Reply<BurstsStreamResponsePacket>(() => _client.Export<IStreamerService>().RequestAudio(Stream(Dispatch(), DispatchStart + 2000, DispatchStart + 3000)),
                APICommands.PLAY_AUDIO);

            Assert.True(reply.RequestFailed());
        }

        [Fact]
        public void EncryptedBurstPlaysAsTheSamePcmOnceTheKeyIsFetched()
        {
            var archiver = _client.Export<IArchiverService>();
            // Verification runs in the background, so the loop polls up to 100 times at 100 ms, 10
            // seconds in all. The key for RescueStart is fetched before playing, because that
            // burst is encrypted.
            archiver.AsyncVerify();
            for (int i = 0; i < 100 && !_client.Storage.IsArchiveConnected(); i++) Thread.Sleep(100);
            Assert.True(_client.Storage.IsArchiveConnected());
            archiver.GetEncryptionKey(RescueStart);

            var rescue = new Session { SessionId = 3, SessionName = "Rescue", SessionType = SESSION_TYPE.PRIVATE_EMERGENCY };
            Assert.Equal(Server.Tone(103, RescueStart, RescueStart, RescueStart + 1000), PlayedAudio(rescue, RescueStart, RescueStart + 1000));
        }

        [Fact]
        public void DownloadWritesTheBurstAsWav()
        {
            // Bob's burst runs from 3000 to 4500 ms after DispatchStart, 1500 ms of audio from
            // talker 102.
            var burst = new Burst { talker_name = "bob", sender_id = 102, time_start = DispatchStart + 3000, time_end = DispatchStart + 4500 };

            _client.Export<IDownloadService>().DownloadAudio(Dispatch(), burst);

            // Saw skips other recorded toasts until the success message appears or 10 seconds pass
            // without one. The file is found by its talker and session name, and Single fails if
            // there is not exactly one match.
            Assert.True(_client.Notifications.Saw("success: " + Resources.msg_download_complete));
            var file = Directory.GetFiles(_client.AudioFolder, "*speaker-bob-sessName-Dispatch*.wav").Single();
            using (var reader = new WaveFileReader(file))
            {
                var data = new byte[reader.Length];
                reader.Read(data, 0, data.Length);
                Assert.Equal(Server.Tone(102, burst.time_start, burst.time_start, burst.time_end), data);
            }
        }

        [Fact]
        public void DownloadOfASpanWithoutAudioFails()
        {
            // The first second of Dec17 has no audio, so a failure toast is expected.
            var burst = new Burst { talker_name = "bob", time_start = Dec17, time_end = Dec17 + 1000 };

            _client.Export<IDownloadService>().DownloadAudio(Dispatch(), burst);

            Assert.True(_client.Notifications.Saw("fail: " + Resources.msg_download_fail));
        }

        [Fact]
        public void DownloadOfSelectedBurstsWithNoneSelectedSaysSo()
        {
            // The collection holds only a default Burst, which counts as not selected, so the
            // "nothing selected" failure is expected.
            _client.Export<IDownloadService>().DownloadOnlySelectedAudio(Dispatch(), new ObservableCollection<Burst> { new Burst() });

            Assert.True(_client.Notifications.Saw("fail: " + Resources.msg_no_select_autio_file_to_download));
        }

        [Fact]
        public void BurstNoteIsReportedAndReturnedWithTheBursts()
        {
            var packet = new SetBurstNoteRequestPacket();
            packet.Initialize(_client.Storage.GetToken(), 4);
            packet.SetSpan(MaintenanceStart + 2500, MaintenanceStart + 3400);
            packet.SetSessionType(SESSION_TYPE.GROUP);
            packet.SetRecipientID(0);
            packet.SetBurstNote("checked");

            // The note reply is awaited before the bursts are fetched, so the note is stored
            // before it is read back. It is expected on the second burst of session 4.
            var reply = Reply<SetBurstResponsePacket>(() => _client.Export<IStreamerService>().RequestSetBurstNote(packet), APICommands.UPDATE_BURST_NOTES);
            var bursts = Reply<BurstsResponsePacket>(() => _requests.GetBurstsFromOneSessionRecord(_client.Storage.GetToken(), 4, SESSION_TYPE.GROUP, Dec18, Dec19, 0),
                APICommands.GET_ALL_BURSTS_SESSION);

            Assert.Equal(status.SUCCESS, reply.status);
            Assert.Equal("checked", bursts.bursts[1].burst_note);
        }

        [Fact]
        public void ExportReportReturnsEveryBurstOfTheSpanInChunks()
        {
            // ExportReportByDates takes only the token, so a dates query over Dec17 to Dec19 comes
            // first to set the span it reports.
            Reply<AllSessionsResponsePacket>(() => _requests.GetSessionsByDates(_client.Storage.GetToken(), Dec17, Dec19), APICommands.GET_SESSIONS_BY_DATES);

            // Chunks are gathered until one reports itself as the last. Three chunks holding ten
            // bursts in all are expected.
            var chunks = _client.Collect<ResponseReceived, ResponsePacket>(() => _requests.ExportReportByDates(_client.Storage.GetToken()),
                p => p.command == APICommands.EXPORT_REPORT_BY_DATES, p => p.LastChunk());

            Assert.Equal(3, chunks.Count);
            Assert.Equal(10, chunks.Cast<ExportReportByDatesResponsePacket>().Sum(c => c.burst_info.Count));
        }

        [Fact]
        public void StatisticsAnswer()
        {
            var reply = Reply<StatisticsResponse>(() => _requests.GetStatistics(_client.Storage.GetToken()), APICommands.PLAYER_SERVER_STATISTICS);

            // At least one viewer is expected, because this client is connected while the
            // statistics are taken.
            Assert.True(reply.online_viewers >= 1);
        }

        [Fact]
        public void StaleTokenLogsInAgainAndRetriesTheRequest()
        {
            // With a stale token, the request is still expected to answer for Dec18 to Dec19 with
            // sessions 3 and 4. The stored token must change, showing that the client logged in
            // again and resent the request.
            _client.Storage.SaveToken("stale");

            var reply = Reply<AllSessionsResponsePacket>(() => _requests.GetSessionsByDates("stale", Dec18, Dec19), APICommands.GET_SESSIONS_BY_DATES);

            Assert.Equal(new ulong[] { 3, 4 }, reply.sessions.Select(s => s.session_id));
            Assert.NotEqual("stale", _client.Storage.GetToken());
        }
    }
}
