/*
 * Prism pub/sub events that carry messages between services and view models through the shared
 * IEventAggregator. The type argument is the payload, and events declared without one carry no
 * data.
 */
using Common.Models;
using Prism.Events;

namespace Common
{
    public class AudioReceived : PubSubEvent<AudioPacket> { }
    public class DownloadAudioReceived : PubSubEvent<AudioPacket> { }
    /// <summary>
    /// SocketService subscribes to this and acts only on login replies, ignoring every other packet
    /// type.
    /// </summary>
    public class ResponseReceived : PubSubEvent<ResponsePacket> { }
    public class PendingRequest : PubSubEvent<int> { }
    public class ViewActivated : PubSubEvent<int> { }
    public class HideViewsSendRequest : PubSubEvent<(RequestPacket, int)> { }
    /// <summary>
    /// The payload is (title, error, action), the same order IErrorHandlerService.DisplayMessage
    /// takes. SocketService publishes it for connection failures and failed logins.
    /// </summary>
    public class WarnUser : PubSubEvent<(string, string, string)> { }
    public class SessionSelected : PubSubEvent<Session> { }
    /// <summary>
    /// ArchiverService fetches a key when Modify is true. It publishes the event again with Modify
    /// false once the key is stored, and its own handler ignores that second event.
    /// </summary>
    public class EncryptionKeyModification : PubSubEvent<EncryptionKeyOptions> { }
    /// <summary>
    /// The payload is the new token. It is published only after a successful login that a
    /// RefreshToken event started.
    /// </summary>
    public class TokenRefreshComplete : PubSubEvent<string> { }
    public class SocketServiceConnected : PubSubEvent<string> { }
    public class SaveAudio : PubSubEvent<bool> { }
    public class EnablePlayerControls : PubSubEvent<bool> { }
    public class EnablePlayerControlsOnDownload : PubSubEvent<bool> { }
    public class SessionsLoaderVisibled : PubSubEvent<bool> { }
    public class UpdateVisibilityExportButton : PubSubEvent<bool> { }
    public class CompletedRequest : PubSubEvent { }
    public class PlaybackReady : PubSubEvent { }
    public class WindowClosed : PubSubEvent { }
    public class UpdateBurstsUI : PubSubEvent { }
    public class StartPlaying : PubSubEvent { }
    public class SocketServiceReconnecting : PubSubEvent { }
    public class ServerUnresponsive : PubSubEvent { }
    public class ServerTimeoutModified : PubSubEvent { }
    public class PlaybackVolumeChanged : PubSubEvent { }
    public class ForceAppExitNoPlaybackDevice : PubSubEvent { }
    public class DataPacketError : PubSubEvent { }
    /// <summary>
    /// SocketService answers this event by sending a fresh login and marking that the login is a
    /// refresh.
    /// </summary>
    public class RefreshToken : PubSubEvent { }
    public class StreamError : PubSubEvent { }
    public class PlaybackError : PubSubEvent { }
    public class FinishExportReportProcess : PubSubEvent { }
    public class CancelExportReport : PubSubEvent { }
}
