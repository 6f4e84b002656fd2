/*
 * Request packets for the server. The base constructor sets the expected field count to the
 * subclass's extra count plus 3 (command, token, sequence id) and adds the command field at once.
 * Callers then add the token and the request fields through the setters. SocketService.Send
 * assigns the sequence id, then calls GetRequest, which throws unless the JSON holds exactly the
 * expected number of fields. Subclasses differ only in their command, their extra count and a few
 * setters. SpanList builds the array of time spans that BurstsStreamRequestPacket sends.
 */
using log4net;
using log4net.Config;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using Common.Interfaces;

namespace Common.Models
{
    public abstract class RequestPacket
    {
        protected RequestBuilder request;
        protected string m_token { get; set; }
        protected APICommands m_command { get; set; }
        protected int m_seqId { get; set; }
        /// <summary>
        /// Starts at 0. SetFieldsCount adds the subclass's extra fields and the constructor then
        /// adds 3.
        /// </summary>
        protected int m_fields_count { get; set; } //begin with 3 for command, token and sequence id

        /// <summary>
        /// A single static logger named after RequestPacket, shared by every subclass.
        /// </summary>
        protected static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public RequestPacket(APICommands command)
        {
            // log4net is configured again from the application's configuration each time a packet
            // is constructed.
            log4net.Config.XmlConfigurator.Configure();
            // A virtual call from the base constructor, so each override runs before its own
            // class's constructor body. Overrides therefore only add a constant to m_fields_count.
            SetFieldsCount();
            // For example, StreamRequestPacket adds 6 and this adds 3, so a valid stream request
            // has 9 fields: command, token, sequence_id and six request fields.
            m_fields_count += 3;
            // -1 means no sequence id has been assigned yet. SetSequenceNum accepts a value only
            // while this is negative.
            m_seqId = -1;
            request = new RequestBuilder();
            m_command = command; /* Reference for now */
            // Every packet therefore begins with one field, the command, stored as its numeric
            // code.
            AddField(FIELDS.COMMAND, command);
        }
        public abstract void SetFieldsCount();

        public string Print() { return request.Print(); }
        /// <summary>
        /// Adds two fields, the token and the session id. A second call would fail on the duplicate
        /// names.
        /// </summary>
        public void Initialize(string token, ulong session_id)
        {
            SetToken(token);
            SetSessionID(session_id);
        }

        /// <summary>
        /// Adds the two time fields and logs them. The logged times are the milliseconds added to
        /// 1970-01-01 with no time zone conversion, so 3600000 logs one o'clock on that day.
        /// </summary>
        public void SetSpan(ulong s_time, ulong e_time)
        {
            SetStartTime(s_time);
            SetEndTime(e_time);
            var startJsTime = TimeSpan.FromMilliseconds(s_time);
            DateTime startLocalTime = new DateTime(1970, 1, 1) + startJsTime;
            var endJsTime = TimeSpan.FromMilliseconds(e_time);
            DateTime endLocalTime = new DateTime(1970, 1, 1) + endJsTime;
            logger.Info("<time><start><" + startLocalTime.ToString() + "><end><" + endLocalTime.ToString() + ">");
        }

        public void SetToken(string t)
        {
            m_token = t;
            AddField(FIELDS.TOKEN, t);
        }
        public void SetSessionID(ulong s_id)
        {
            AddField(FIELDS.SESSION_ID, s_id);
        }
        public void SetSessionType(SESSION_TYPE type)
        {
            // The server receives PRIVATE_EMERGENCY sessions as PRIVATE_GROUP.
            if(type == SESSION_TYPE.PRIVATE_EMERGENCY)
            {
                type = SESSION_TYPE.PRIVATE_GROUP;
            }
            AddField(FIELDS.TYPE, type);
        }
        public void SetRecipientID(ulong r_id)
        {
            AddField(FIELDS.RECIPIENT_ID, r_id);
        }
        public void SetFileName(string r_filename)
        {
            AddField(FIELDS.FILE, r_filename);
        }        
        public void SetBurstNote(string note)
        {
            AddField(FIELDS.BURST_NOTE, note);
        }
        public void SetStartTime(ulong s_time)
        {
            AddField(FIELDS.TIME_START, s_time);
        }
        public void SetEndTime(ulong e_time)
        {
            AddField(FIELDS.TIME_END, e_time);
        }
        /// <summary>
        /// Replaces the token already in the packet, so the field count stays the same and the
        /// packet can be sent again with a refreshed token.
        /// </summary>
        public void UpdateToken(string token)
        {
            m_token = token;
            UpdateField(FIELDS.TOKEN, token);
        }

        public int FieldsCount()
        {
            return request.FieldsCount();
        }

        /// <summary>
        /// Goes through RequestBuilder.AddField, which throws on a name already present, so each
        /// setter can be called only once per packet.
        /// </summary>
        public void AddField<T>(FIELDS field, T value)
        {
            request.AddField(new ValuePair<T>() { Name = request.GetFieldName(field), Value = value });
        }
        public void UpdateField<T>(FIELDS field, T value)
        {
            request.UpdateField(new ValuePair<T>() { Name = request.GetFieldName(field), Value = value });
        }
        public string GetRequest()
        {
            // The check is exact equality, so both a missing field and an extra one make the
            // packet invalid.
            if (ValidatePacket())
                return request.GetRequest();
            else
            {
                logger.Error("Packet does not contain all necessary fields.");
                throw new InvalidOperationException("Packet does not contain all necessary fields.");
            }
        }

        public void SetSequenceNum(int seq)
        {
            // Only the first assignment is kept, so a packet that is sent again keeps its original
            // sequence id and the field is not added twice.
            if (m_seqId < 0)
            {
                m_seqId = seq;
                AddField(FIELDS.SEQUENCE, seq);
            }
        }

        public int GetSequenceNum()
        {
            return m_seqId;
        }

        public bool ValidatePacket()
        {
            if(FieldsCount() == m_fields_count)
                return true;
            return false;
        }
    }

    public class AuthenticationRequestPacket : RequestPacket
    {
        private string password { get; set; } 
        private string new_password { get; set; }
        private string username { get; set; }

        public AuthenticationRequestPacket() : base(APICommands.AUTHORIZE) { }
        public void SetPassword(string p)
        {
            password = p;
            AddField(FIELDS.PASSWORD, p);
        }
        public void SetNewPassword(string p)
        {
            new_password = p;
            AddField(FIELDS.NEW_PASSWORD, p);
        }
        public void SetUsername(string u)
        {
            username = u;
            AddField(FIELDS.USERNAME, u);
        }
        public void SetVersion(string v)
        {
            AddField(FIELDS.VERSION, v);
        }

        /// <summary>
        /// Username, password and version. SocketService.Login adds these plus an empty token, and
        /// Send adds sequence_id, which gives the 6 fields expected (3 + 3).
        /// </summary>
        public override void SetFieldsCount()
        {
            m_fields_count += 3;
        }
    }

    public class SessionsRequestPacket : RequestPacket
    {
        public SessionsRequestPacket() : base(APICommands.GET_ALL_SESSIONS) { }
        /// <summary>
        /// No extra fields: a valid packet holds only command, token and sequence_id.
        /// </summary>
        public override void SetFieldsCount()
        {
        }
    }

    public class StatisticsRequest : RequestPacket
    {
        public StatisticsRequest() : base(APICommands.PLAYER_SERVER_STATISTICS) { }
        public override void SetFieldsCount()
        {
        }
    }

    public class StreamRequestPacket : RequestPacket
    {
        private ulong m_startTime { get; set; }
        private ulong m_endTime { get; set; }
        private ulong m_sessionID { get; set; }
        private ulong m_recipientID { get; set; }
        private SESSION_TYPE m_session_type { get; set; }
        private ulong m_FileName { get; set; }
        public StreamRequestPacket() : base(APICommands.STREAM) { }
        public override void SetFieldsCount()
        {
            // Six request fields beyond the base three, for example session id, type, recipient,
            // file name and the two times.
            m_fields_count += 6;
        }
    }

    public class DownloadBurstRequestPacket : RequestPacket
    {
        private ulong m_startTime { get; set; }
        private ulong m_endTime { get; set; }
        private ulong m_sessionID { get; set; }
        private ulong m_recipientID { get; set; }
        private SESSION_TYPE m_session_type { get; set; }
        private ulong m_FileName { get; set; }
        public DownloadBurstRequestPacket() : base(APICommands.DOWNLOAD_BURST) { }
        public override void SetFieldsCount()
        {
            m_fields_count += 6;
        }
    }

    public class BurstsStreamRequestPacket : RequestPacket
    {
        public BurstsStreamRequestPacket() : base(APICommands.BURSTS_STREAM) { }
        public override void SetFieldsCount()
        {
            // Six request fields beyond the base three. The spans array added by AddBurstsTimes
            // counts as one of them.
            m_fields_count += 6;
        }

        public void AddBurstsTimes(SpanList spans)
        {
            // Sent as a JSON array of objects, each with time_start and time_end.
            AddField(FIELDS.SPANS, spans.GetSpans());
        }
    }

    public class SessionsByUserRequestPacket : RequestPacket
    {
        public SessionsByUserRequestPacket() : base(APICommands.GET_SESSIONS_BY_USER) { }

        public void SetUserID(ulong id)
        {
            AddField(FIELDS.USER_ID, id);
        }
        public override void SetFieldsCount()
        {
            // Three fields beyond the base three, one of them the user id from SetUserID.
            m_fields_count += 3;
        }
    }

    public class SessionsByDatesRequestPacket : RequestPacket
    {
        public SessionsByDatesRequestPacket() : base(APICommands.GET_SESSIONS_BY_DATES) { }
        public override void SetFieldsCount()
        {
            // Two fields beyond the base three, which match the two times that SetSpan adds.
            m_fields_count += 2;
        }
    }

    public class BurstsBySessionRecordRequestPacket : RequestPacket
    {
        public BurstsBySessionRecordRequestPacket() : base(APICommands.GET_ALL_BURSTS_SESSION) { }

        public override void SetFieldsCount()
        {
            // Four fields beyond the base three.
            m_fields_count += 4;
        }
    }
    public class SetBurstNoteRequestPacket : RequestPacket
    {
        private ulong m_startTime { get; set; }
        private ulong m_endTime { get; set; }
        private ulong m_sessionID { get; set; }
        private ulong m_recipientID { get; set; }
        private SESSION_TYPE m_session_type { get; set; }
        private ulong m_burst_note { get; set; }
        public SetBurstNoteRequestPacket() : base(APICommands.SET_BURST_NOTE) { }
        public override void SetFieldsCount()
        {
            m_fields_count += 6;
        }
    }

    public class ExportReportByDatesRequestPacket : RequestPacket
    {
        public ExportReportByDatesRequestPacket() : base(APICommands.EXPORT_REPORT_BY_DATES) { }
        public override void SetFieldsCount()
        {
            m_fields_count += 2;
        }
    }

    public class CancelExportReportRequestPacket : RequestPacket
    {
        public CancelExportReportRequestPacket() : base(APICommands.CANCEL_EXPORT_REPORT) { }

        public override void SetFieldsCount()
        {
        }
    }
    public class BurstsByUserRequestPacket : RequestPacket
    {
        public BurstsByUserRequestPacket() : base(APICommands.GET_BURSTS_BY_USER) { }

        public void SetUserID(ulong id)
        {
            AddField(FIELDS.USER_ID, id);
        }
        public override void SetFieldsCount()
        {
            // Six fields beyond the base three, one of them the user id.
            m_fields_count += 6;
        }
    }

    public class SpanList
    {
        private List<JObject> spans { get; set; }
        public SpanList()
        {
            spans = new List<JObject>();
        }

        public void AddSpan(ulong s, ulong e)
        {
            spans.Add(Span.BuildSpan(s, e));
        }

        public List<JObject> GetSpans()
        {
            return spans;
        }

        internal class Span
        {
            public static JObject BuildSpan(ulong s, ulong e)
            {
                JObject temp = new JObject();
                // These keys match the names FIELDS.TIME_START and FIELDS.TIME_END produce for a
                // single request.
                temp.Add("time_start", s);
                temp.Add("time_end", e);
                return temp;
            }
        }
    }
}
