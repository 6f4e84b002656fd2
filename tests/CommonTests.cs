using System;
using System.IO;
using System.Text;
using Common;
using Common.Interfaces;
using Common.Models;
using Common.Services;
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    [Collection("client")]
    public class CommonTests
    {
        private readonly ClientFixture _client;

        public CommonTests(ClientFixture client)
        {
            _client = client;
        }

        /// <summary>
        /// Builds a reply buffer whose first four bytes stay zero, with the UTF-8 JSON from offset
        /// 4. The size uses GetByteCount, so characters that take more than one byte still fit;
        /// "{}" gives a 6-byte buffer. The whole buffer length is passed to ResponseTask.
        /// </summary>
        private static ResponseTask Control(string json)
        {
            var bytes = new byte[4 + Encoding.UTF8.GetByteCount(json)];
            Encoding.UTF8.GetBytes(json, 0, json.Length, bytes, 4);
            return new ResponseTask(bytes, bytes.Length);
        }

        /// <summary>
        /// The JSON is compared with JToken.DeepEquals on parsed objects, so property order in
        /// GetRequest's output does not matter.
        /// </summary>
        [Fact]
        public void RequestPacketGivesTheJsonOfItsFields()
        {
            var packet = new SessionsByDatesRequestPacket();
            packet.SetToken("abc");
            packet.SetSpan(1000, 2000);
            packet.SetSequenceNum(7);

            Assert.True(JToken.DeepEquals(JObject.Parse("{\"command\":510,\"token\":\"abc\",\"time_start\":1000,\"time_end\":2000,\"sequence_id\":7}"),
                JObject.Parse(packet.GetRequest())));
        }

        /// <summary>
        /// A private emergency session is expected to go out with the private group value in
        /// "type".
        /// </summary>
        [Fact]
        public void PrivateEmergencyIsAskedForAsPrivateGroup()
        {
            var packet = new BurstsBySessionRecordRequestPacket();
            packet.SetSessionType(SESSION_TYPE.PRIVATE_EMERGENCY);

            Assert.Equal((int)SESSION_TYPE.PRIVATE_GROUP, (int)JObject.Parse(packet.Print())["type"]);
        }

        /// <summary>
        /// The first assertion expects that no names are stored yet for ids 102 and 103, so the
        /// name falls back to "sender &lt;--&gt; receiver" ids. After SaveUsers, the same fields
        /// give user names. A session with only a receiver and the name "----" is expected to take
        /// the receiver's name alone. Group sessions keep the name they were given.
        /// </summary>
        [Fact]
        public void OneToOneSessionIsNamedAfterItsTalkersIdsUntilUsersAreSynced()
        {
            Assert.Equal("102 <--> 103", new BasicSessionInfo { session_type = SESSION_TYPE.ONE_TO_ONE, sender_id = 102, receiver_id = 103, session_name = "x" }.session_name);

            _client.Storage.SaveUsers(new System.Collections.Generic.List<User> { new User { user_id = 102, user_name = "bob" }, new User { user_id = 103, user_name = "carol" } }, false);

            Assert.Equal("carol", new BasicSessionInfo { session_type = SESSION_TYPE.ONE_TO_ONE, receiver_id = 103, session_name = "----" }.session_name);
            Assert.Equal("bob <--> carol", new BasicSessionInfo { session_type = SESSION_TYPE.ONE_TO_ONE, sender_id = 102, receiver_id = 103, session_name = "x" }.session_name);
            Assert.Equal("Dispatch", new BasicSessionInfo { session_type = SESSION_TYPE.GROUP, session_name = "Dispatch" }.session_name);
        }

        /// <summary>
        /// SetSpan is left out, so GetRequest is expected to throw InvalidOperationException rather
        /// than send a packet without the span.
        /// </summary>
        [Fact]
        public void RequestPacketMissingAFieldIsRefused()
        {
            var packet = new SessionsByDatesRequestPacket();
            packet.SetToken("abc");
            packet.SetSequenceNum(7);

            Assert.Throws<InvalidOperationException>(() => packet.GetRequest());
        }

        /// <summary>
        /// Publishing PendingRequest 41 first registers that sequence id, so the reply carrying
        /// sequence_id 41 is accepted. The reply's session_type of 3 is expected to surface as
        /// PRIVATE_EMERGENCY.
        /// </summary>
        [Fact]
        public void ControlReplyReachesResponseReceivedAsItsPacketType()
        {
            _client.Events.GetEvent<PendingRequest>().Publish(41);
            var task = Control("{\"command\":510,\"status\":0,\"sequence_id\":41,\"total_chunk\":1,\"current_chunk\":1," +
                "\"sessions\":[{\"session_id\":9,\"session_priority\":6,\"session_type\":3,\"session_name\":\"Rescue\"}]}");

            // Next subscribes to ResponseReceived before HandleTask runs, so a reply raised at
            // once is not missed.
            var packet = _client.Next<ResponseReceived, ResponsePacket>(() => _client.Export<IResponseService>().HandleTask(task));

            var sessions = Assert.IsType<AllSessionsResponsePacket>(packet);
            Assert.Equal(9UL, sessions.sessions[0].session_id);
            Assert.Equal(SESSION_TYPE.PRIVATE_EMERGENCY, sessions.sessions[0].session_type);
        }
    

        /// <summary>
        /// The handler is created before 42 is published, yet it is expected to refuse 41 and
        /// accept 42. So it follows the latest PendingRequest on the shared aggregator, not a value
        /// taken when it was built.
        /// </summary>
        [Fact]
        public void ReplyForAnotherSequenceIsDropped()
        {
            var handler = new ResponsePacketHandler();
            _client.Events.GetEvent<PendingRequest>().Publish(42);

            Assert.False(handler.TryConvert(Control("{\"command\":510,\"status\":0,\"sequence_id\":41,\"sessions\":[]}").GetData(), out _));
            Assert.True(handler.TryConvert(Control("{\"command\":510,\"status\":0,\"sequence_id\":42,\"sessions\":[]}").GetData(), out _));
        }

        /// <summary>
        /// The JSON is cut off after "command". TryConvert must return false, and the raised flag
        /// is read right after it, so the test relies on DataPacketError being delivered
        /// synchronously.
        /// </summary>
        [Fact]
        public void MalformedReplyRaisesDataPacketError()
        {
            bool raised = false;
            _client.Events.GetEvent<DataPacketError>().Subscribe(() => raised = true);

            Assert.False(new ResponsePacketHandler().TryConvert(Control("{\"command\":510,").GetData(), out _));
            Assert.True(raised);
        }

        /// <summary>
        /// The fixture's INI lacks these keys. Constructing a StorageService is expected to write
        /// their defaults into testhost.ini, and a second instance must read the changed values
        /// back. The password must not appear in the file as plain text. Turning single-file saving
        /// on is expected to turn multifile off, so the two flags act as opposites.
        /// </summary>
        [Fact]
        public void StorageWritesItsDefaultsAndReadsChangedValuesBack()
        {
            var storage = new StorageService();
            var ini = File.ReadAllText("testhost.ini");
            Assert.Contains("responseTimeout = 5", ini);
            Assert.Contains("playbackVolume = 7", ini);
            Assert.Contains("saveMultifile = True", ini);

            storage.SetPlaybackVolume(3);
            storage.SetIsSaveSingleFile(true);
            storage.SetPassword("secret");
            var reread = new StorageService();

            Assert.Equal(3, reread.GetPlaybackVolume());
            Assert.True(reread.GetIsSaveSingleFile());
            Assert.False(reread.GetIsSaveMultifile());
            Assert.Equal("secret", reread.GetPassword());
            Assert.DoesNotContain("secret", File.ReadAllText("testhost.ini"));
            // The fixture's password and multifile setting are put back so that later tests log in
            // and save as before.
            reread.SetPassword("alice-pass");
            reread.SetIsSaveMultifile(true);

            var saved = File.ReadAllText("testhost.ini");
            // An unparsable port is expected to fall back to 6670, and saveMultifile = False to
            // imply single-file saving. The finally block rewrites the saved text, so the server
            // address and port survive even if an assertion fails.
            File.WriteAllText("testhost.ini", "[Settings]\nserverPort = abc\nsaveMultifile = False\naudioPath = " + _client.AudioFolder + "\n");
            try
            {
                var unparsed = new StorageService();
                Assert.Equal(6670, unparsed.GetPort());
                Assert.False(unparsed.GetIsSaveMultifile());
                Assert.True(unparsed.GetIsSaveSingleFile());
            }
            finally
            {
                File.WriteAllText("testhost.ini", saved);
            }
        }

        /// <summary>
        /// The server's tone generator supplies the PCM. Reading the file back must give 8000 Hz,
        /// 16-bit mono and exactly the bytes that went in.
        /// </summary>
        [Fact]
        public void FileServiceTurnsPcmIntoAWavFile()
        {
            var path = Path.Combine(_client.AudioFolder, "pcm.wav");
            var pcm = RecordingsServer.Server.Tone(101, 0, 0, 500);

            new FileService().CreateWavFile(path, pcm);

            using (var reader = new WaveFileReader(path))
            {
                Assert.Equal(new WaveFormat(8000, 16, 1), reader.WaveFormat);
                var data = new byte[reader.Length];
                reader.Read(data, 0, data.Length);
                Assert.Equal(pcm, data);
            }
        }
    }
}
