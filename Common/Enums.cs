/*
 * Enumerations shared by the client: server command codes, reply status, the kind of message that
 * opens each server message, request field names, and the session filters.
 */
namespace Common
{
    /// <summary>
    /// Server API commands. The player reads some replies under its own names, which stand for the
    /// same commands.
    /// </summary>
    public enum APICommands
    {
        AUTHORIZE = 500,
        SERVER_PROMPT = 501,
        STREAM = 502,
        DOWNLOAD_BURST = 503,
        SET_BURST_NOTE = 504,
        GET_ALL_SESSIONS = 505,
        BURSTS_STREAM = 506,
        GET_SESSIONS_BY_USER = 507,
        GET_BURSTS_BY_USER = 508,
        CANCEL_EXPORT_REPORT = 509,
        GET_SESSIONS_BY_DATES = 510,
        EXPORT_REPORT_BY_DATES = 511,
        GET_ALL_BURSTS_SESSION = 512,
        PLAYER_SERVER_STATISTICS = 513,
        SINGLE_BURST = 514,
        REQUEST_AUDIO_URI = 515,
        STOP_AUDIO = 516,
        UPDATE_ARCHIVE_STATE = 517,
        /// <summary>
        /// Each alias has the value of the command it names, so 502, 503 and 504 each have two
        /// names. Enum.ToString on such a value may return either name.
        /// </summary>
        PLAY_AUDIO = STREAM,
        UPDATE_BURST_NOTES = SET_BURST_NOTE,
        DOWNLOAD_AUDIO = DOWNLOAD_BURST
    }

    public enum status
    {
        SUCCESS,
        failed,
        error,
        refreshToken,
        accountBlocked,
        passwordExpired,
        strongNewPasswordInvalid,
        newPasswordInvalid
    }

    /// <summary>
    /// The first four bytes of every server message.
    /// </summary>
    public enum TaskType
    {
        /// <summary>
        /// ResponseTask reads this as a UInt32 from the first four bytes of each received message.
        /// </summary>
        Control = 0,
        Audio = 1,
        Download = 2
    }

    public enum FIELDS
    {
        /// <summary>
        /// RequestBuilder.GetFieldName turns these into JSON keys by lowercasing them, so
        /// TIME_START becomes "time_start". SEQUENCE is the one exception and becomes
        /// "sequence_id".
        /// </summary>
        COMMAND,
        TOKEN,
        SEQUENCE,
        SESSION_ID,
        TYPE,
        RECIPIENT_ID,
        FILE,
        BURST_NOTE,
        TIME_START,
        TIME_END,
        USERNAME,
        PASSWORD,
        NEW_PASSWORD,
        VERSION,
        USER_ID,
        SPANS
    }

    public enum SESSION_TYPE
    {
        /// <summary>
        /// ANY is the first value and means no filter in SessionsByDateViewModel.ShowData.
        /// SetSessionType sends PRIVATE_EMERGENCY as PRIVATE_GROUP.
        /// </summary>
        ANY,
        ONE_TO_ONE,
        GROUP,
        PRIVATE_GROUP,
        PRIVATE_EMERGENCY,
        PRIVATE,
        BROADCAST,
        GROUP_BROADCAST,
        ORGANIZATION_BROADCAST,
        CONFERENCE,
        ADHOC,
        RADIO,
        OTHER
    }

    public enum SESSION_PRIORITY
    {
        /// <summary>
        /// ANY is the first value and means no filter when sessions are listed by priority.
        /// </summary>
        ANY,
        NONE,
        LOW,
        NORMAL,
        HIGH,
        URGENT,
        EMERGENCY,
        BREAKDOWN
    }

    public enum PROMPT
    {
        NONE
    }

    public enum FailReason
    {
        NONE
    }
}
