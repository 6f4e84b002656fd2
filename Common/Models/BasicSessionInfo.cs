/*
 * Session summary used in session lists, built either through the parameterless constructor or
 * from a Session object. Its display name is computed on read: for one-to-one sessions it looks up
 * user names by id through the inherited _storage, so the id fields must be filled before
 * session_name is read. The session_type setter reads session_priority, so the priority has to be
 * assigned first for an emergency promotion to take effect.
 */
using Common.Services;
using System;
using log4net;

namespace Common.Models
{
    public class BasicSessionInfo : BaseService
    {
        /// <summary>
        /// Raw stored name, which the session_name getter either returns as is or combines with
        /// looked-up user names.
        /// </summary>
        public string session_name_private;

        public ulong session_id { get; set; }
        public ulong receiver_id { get; set; }
        public ulong sender_id { get; set; }
        private SESSION_TYPE _session_type;
        public SESSION_TYPE session_type
        {
            get { return _session_type; }
            set {
                // A private group with emergency priority is stored as PRIVATE_EMERGENCY. The
                // check reads the current session_priority, so assigning the type before the
                // priority stores PRIVATE_GROUP unchanged.
                if (session_priority == SESSION_PRIORITY.EMERGENCY && value == SESSION_TYPE.PRIVATE_GROUP) _session_type = SESSION_TYPE.PRIVATE_EMERGENCY;
                else _session_type = value;
            }
        }
        public SESSION_PRIORITY session_priority { get; set; }
        public ulong time_start { get; set; }
        public string session_name
        {
            get
            {
                // Only one-to-one sessions whose stored name lacks the "<-->" separator get a
                // computed name; every other session returns the stored name unchanged.
                if (session_type == SESSION_TYPE.ONE_TO_ONE && (session_name_private == null || !session_name_private.Contains("<-->")))
                {
                    var sender = _storage.GetUserNameFromId(sender_id);
                    var receiver = _storage.GetUserNameFromId(receiver_id);

                    // A stored name of "----" shows only the receiver's name.
                    if (session_name_private == "----")
                        return receiver;
                    else
                    {
                        // With no sender id, the stored name is used as the sender label. Example:
                        // stored "Ops", sender_id 0 and receiver_id 5 named "Bob" gives "Ops <-->
                        // Bob"; with receiver_id 0 it gives just "Ops".
                        if (sender_id == 0)
                            sender = session_name_private;

                        if (sender == string.Empty)
                            return receiver;
                        else if (receiver_id == 0)
                            return sender;
                        else
                            return $"{sender} <--> {receiver}";
                    }
                }
                else return session_name_private;
            }
            set
            {
                session_name_private = value;
            }
        }
        public ulong time_end { get; set; }
        public string user_name { get; set; }

        /// <summary>
        /// Copies the ids, name, times and type from the Session. sender_id and session_priority
        /// keep their defaults, so the type setter's emergency check sees only the default
        /// priority.
        /// </summary>
        public BasicSessionInfo(Session s)
        {
            session_id = s.SessionId;
            receiver_id = s.ReceiverId;
            session_name = s.SessionName;
            time_start = s.TimeStart;
            time_end = s.TimeEnd;
            session_type = s.SessionType;
            session_name_private = s.SessionName;
        }

        public BasicSessionInfo()
        {
        }
    }
}
