/*
 * Builds typed request packets and routes them through a socket service and an event service, both
 * taken from the service locator. Most request methods go through ExecuteRequest. It stamps a
 * running sequence number on the packet, publishes the packet and that number, and keeps the
 * packet so Retry can resend it with a fresh token once a token refresh completes. Statistics
 * requests and SendPacket skip all of that: they only log the packet and write it to the socket.
 * The date span from the last bursts-by-user or sessions-by-dates request is kept so a later
 * report export reuses it.
 */
using System;
using System.Windows;
using System.Composition;

using Common;
using Common.Interfaces;
using Common.Models;
using Common.Services;

namespace ParameterSelection.Services
{
    /// <summary>
    /// Shared means the container hands out one instance, so the sequence counter, last packet and
    /// stored span are common to all callers.
    /// </summary>
    [Export(typeof(IRequestService))]
    [Shared]
    public class RequestService : BaseService, IRequestService
    {
        private ISocketService _sender;
        private IResponseService responseService;
        private ResponsePacketHandler packetHandler;


        /// <summary>
        /// Holds the most recent packet that went through ExecuteRequest, and Retry reads it.
        /// </summary>
        private RequestPacket lastPacket;
        /// <summary>
        /// S_time and E_time are set only by GetBurstsByUser and GetSessionsByDates, not by the
        /// ranged GetSessionsByUser. Until one of those runs they stay zero.
        /// </summary>
        private ulong S_time { get; set; }
        private ulong E_time { get; set; }
        /// <summary>
        /// Starts at 1, so the first sequenced packet is numbered 1 and the next one 2.
        /// </summary>
        private int sequence_id = 1;

        [ImportingConstructor]
        public RequestService()
        {
            _sender = _serviceLocator.GetService<ISocketService>();
            responseService = _serviceLocator.GetService<IResponseService>();
            packetHandler = new ResponsePacketHandler();

            // A completed token refresh resends the last packet, and a cancel-export event sends a
            // cancel packet.
            _eventService.GetEvent<TokenRefreshComplete>().Subscribe(Retry);
            _eventService.GetEvent<CancelExportReport>().Subscribe(ExecuteCancelExportReport);
            log4net.Config.XmlConfigurator.Configure();
        }

        private void ExecuteRequest(RequestPacket packet)
        {
            // The number is stamped before publishing so that listeners see the same id on the
            // packet and in both events. It is incremented only afterwards.
            packet.SetSequenceNum(sequence_id);
            _eventService.GetEvent<HideViewsSendRequest>().Publish((packet, sequence_id));
            _eventService.GetEvent<PendingRequest>().Publish(sequence_id);
            lastPacket = packet;
            sequence_id++;
        }

        public void SendPacket(RequestPacket packet)
        {
            _logger.Info("Request: " + packet.Print());
            _sender.Send(packet);
        }

        /// <summary>
        /// Sends the packet directly, without sequencing or publishing events
        /// </summary>
        private void ExecuteStatisticsRequest(RequestPacket packet)
        {
            _logger.Info("Request: " + packet.Print());
            _sender.Send(packet);
        }

        /// <summary>
        /// Resend last request with new token
        /// </summary>
        private void Retry(string new_token)
        {
            // For example, if the last packet went out as 3, sequence_id is now 4. The resent
            // packet carries 4, and the counter then moves to 5.
            lastPacket.UpdateToken(new_token);
            lastPacket.UpdateField(FIELDS.SEQUENCE, sequence_id);
            ExecuteRequest(lastPacket);
        }


        /// <summary>
        /// Resend the same request packet in case of failure during conversion.
        /// </summary>
        private void Resend(RequestPacket p)
        {
            _logger.Warn("Resending packet that failed to be converted...");
            ExecuteRequest(p);
        }


        #region Request Functions

        /// <summary>
        /// Send request to server to receive all sessions and users.
        /// </summary>
        public void GetAllUsers(string token)
        {
            // Create request packet with all information
            SessionsRequestPacket packet = new SessionsRequestPacket();
            packet.SetToken(token);

            // Send packet to analyzer
            ExecuteRequest(packet);
        }

        /// <summary>
        /// Request statistics
        /// </summary>
        public void GetStatistics(string token)
        {
            StatisticsRequest packet = new StatisticsRequest();
            packet.SetToken(token);
            // Because it bypasses ExecuteRequest, no sequence number or event is produced and
            // lastPacket is left alone, so Retry never resends a statistics request.
            ExecuteStatisticsRequest(packet);

        }
        /// <summary>
        /// Get server connection type
        /// </summary>
        public string GetConnectionTypeString()
        {
            return _sender.ConnectionTypeString();
        }

        public void GetSessionsByUser(String token, ulong user_id)
        {
            SessionsByUserRequestPacket packet = new SessionsByUserRequestPacket();
            packet.SetToken(token);
            packet.SetUserID(user_id);
            ExecuteRequest(packet);
            // Per-user session lists hide the export button, while GetSessionsByDates shows it.
            _eventService.GetEvent<UpdateVisibilityExportButton>().Publish(false);
        }

        public void GetBurstsByUser(String token, ulong session_id, SESSION_TYPE type, ulong recipient_id, ulong s_time, ulong e_time, ulong user_id)
        {
            this.S_time = s_time;
            this.E_time = e_time;

            BurstsByUserRequestPacket packet = new BurstsByUserRequestPacket();
            packet.Initialize(token, session_id);
            packet.SetSessionType(type);

            // Group sessions address the given recipient. Any other session type reuses the
            // session id as the recipient, and recipient_id is ignored.
            if (type == SESSION_TYPE.GROUP)
                packet.SetRecipientID(recipient_id);
            else
                packet.SetRecipientID(session_id);

            packet.SetSpan(s_time, e_time);

            packet.SetUserID(user_id);

            ExecuteRequest(packet);
        }

        public void GetSessionsByDates(String token, ulong s_time, ulong e_time)
        {
            this.S_time = s_time;
            this.E_time = e_time;

            SessionsByDatesRequestPacket packet = new SessionsByDatesRequestPacket();
            packet.SetToken(token);
            packet.SetSpan(s_time, e_time);
            ExecuteRequest(packet);
            _eventService.GetEvent<UpdateVisibilityExportButton>().Publish(true);
        }

        public void GetSessionsByUser(String token, ulong user_id, ulong s_time, ulong e_time)
        {
            SessionsByUserRequestPacket packet = new SessionsByUserRequestPacket();
            packet.SetToken(token);
            packet.SetUserID(user_id);
            packet.SetSpan(s_time, e_time);
            ExecuteRequest(packet);
            _eventService.GetEvent<UpdateVisibilityExportButton>().Publish(false);

        }
        public void GetBurstsFromOneSessionRecord(String token, ulong session_id, SESSION_TYPE type, ulong s_time, ulong e_time, ulong recipient_id)
        {
            BurstsBySessionRecordRequestPacket packet = new BurstsBySessionRecordRequestPacket();
            packet.Initialize(token, session_id);
            packet.SetSessionType(type);
            packet.SetSpan(s_time, e_time);
            ExecuteRequest(packet);
        }

        public void ExportReportByDates(String token)
        {
            ExportReportByDatesRequestPacket packet = new ExportReportByDatesRequestPacket();
            packet.SetToken(token);
            // Reuses the span stored by the last bursts-by-user or sessions-by-dates call. For
            // example, after GetSessionsByDates(token, 100, 200), the export covers 100 to 200.
            packet.SetSpan(this.S_time, this.E_time);
            ExecuteRequest(packet);
        }


        public void ExecuteCancelExportReport()
        {
            CancelExportReportRequestPacket packet = new CancelExportReportRequestPacket();
            // The cancel event passes no token, so the current token is read from storage.
            packet.SetToken(_storage.GetToken());
            ExecuteRequest(packet);
        }
        #endregion
    }
}
