/*
 * Turns raw response bytes into typed response packets and routes the error and failed statuses to
 * callbacks. Each byte array is deserialized twice: first as a base ResponsePacket to read the
 * status and command, then again as the concrete type chosen by the command. The handler keeps the
 * sequence number of the latest pending request, taken from PendingRequest events, and drops
 * replies to the session, export and cancel commands whose sequence_id no longer matches.
 * Refresh-token replies, unknown commands and conversion failures yield null with their own
 * logging or event, and TryConvert reports a null packet as false.
 */
using System;
using System.Diagnostics.Eventing;
using System.Reflection;
using log4net; 
using log4net.Config;
using Common.Converters;
using Common.Models;
using Common.Interfaces;
using Common.Services;

namespace Common.Models
{
    public class ResponsePacketHandler : BaseService
    {
        private readonly IErrorHandlerService _errorHandler;
        /// <summary>
        /// Holds the last sequence announced through PendingRequest and is 0 until one arrives.
        /// </summary>
        private int _currentSequence;
        public ResponsePacketHandler()
        {
            log4net.Config.XmlConfigurator.Configure(); 
            // Resolved once per handler; BasicServiceLocator returns null if no error handler is
            // registered.
            _errorHandler = _serviceLocator.GetService<IErrorHandlerService>();
            // Each newer pending request replaces the stored sequence, so only replies to that
            // request pass the sequence checks in GetPacket.
            _eventService.GetEvent<PendingRequest>().Subscribe((sequence) =>
            {
                _currentSequence = sequence;
            });
        }

        private ResponsePacket GetPacket(byte[] bytes)
        {
            try
            {
                // The first pass reads only the shared fields; the same bytes are converted again
                // below into the concrete type.
                var responsePacket = new ResponseConverter<ResponsePacket>().Convert(bytes);
                if (responsePacket == null) return null;
                // A refresh-token status is checked before the command: it publishes RefreshToken
                // and yields no packet, whatever the command.
                if (responsePacket.status == status.refreshToken)
                {
                    _logger.Info("<rx><command><" + responsePacket.command.ToString() +"><refresh_token>");
                    _eventService.GetEvent<RefreshToken>().Publish();
                    return null;
                }

                switch (responsePacket.command)
                {
                    case APICommands.AUTHORIZE:
                        return new ResponseConverter<AuthenticationResponsePacket>().Convert(bytes);
                    case APICommands.GET_ALL_SESSIONS:
                        // Drops a stale reply: if sequence 7 is pending, a GET_ALL_SESSIONS answer
                        // tagged 6 returns null.
                        if (responsePacket.sequence_id != this._currentSequence) return null;
                        return new ResponseConverter<AllSessionsResponsePacket>().Convert(bytes);
                    case APICommands.GET_SESSIONS_BY_USER:
                        if (responsePacket.sequence_id != this._currentSequence) return null;
                        return new ResponseConverter<UserSessionsResponsePacket>().Convert(bytes);
                    case APICommands.GET_BURSTS_BY_USER:
                        return new ResponseConverter<BurstsResponsePacket>().Convert(bytes);
                    // Queries by date reuse the all-sessions packet shape.
                    case APICommands.GET_SESSIONS_BY_DATES:
                        if (responsePacket.sequence_id != this._currentSequence) return null;
                        return new ResponseConverter<AllSessionsResponsePacket>().Convert(bytes);
                    case APICommands.BURSTS_STREAM:
                        return new ResponseConverter<BurstsStreamResponsePacket>().Convert(bytes);
                    case APICommands.GET_ALL_BURSTS_SESSION:
                        return new ResponseConverter<BurstsResponsePacket>().Convert(bytes);
                    case APICommands.EXPORT_REPORT_BY_DATES:                    
                        if (responsePacket.sequence_id != this._currentSequence) return null;
                        return new ResponseConverter<ExportReportByDatesResponsePacket>().Convert(bytes);
                    case APICommands.SERVER_PROMPT:
                        return new ResponseConverter<ServerPromptResponsePacket>().Convert(bytes);
                    case APICommands.STREAM:
                        return new ResponseConverter<BurstsStreamResponsePacket>().Convert(bytes);
                    // DOWNLOAD_BURST and CANCEL_EXPORT_REPORT add no fields, so the bytes are
                    // converted to the base type again.
                    case APICommands.DOWNLOAD_BURST:                        
                        return new ResponseConverter<ResponsePacket>().Convert(bytes);
                    case APICommands.PLAYER_SERVER_STATISTICS:
                        return new ResponseConverter<StatisticsResponse>().Convert(bytes);
                    case APICommands.SET_BURST_NOTE:
                        return new ResponseConverter<SetBurstResponsePacket>().Convert(bytes);
                    case APICommands.CANCEL_EXPORT_REPORT:
                        if (responsePacket.sequence_id != this._currentSequence) return null; 
                        return new ResponseConverter<ResponsePacket>().Convert(bytes);
                    default:
                        _logger.Error("Unrecognized Command: " + responsePacket.command.ToString());
                        return null;
                }
            }
            catch (Exception e)
            {
                // An exception in either conversion pass is logged, announced with DataPacketError
                // and turned into null.
                _logger.Error("Packet conversion failed: " + e?.ToString());
                _eventService.GetEvent<DataPacketError>().Publish();
                return null;
            }    
        }


        /// <summary>
        /// Returns true for the error and failed statuses after running the matching callback, or
        /// the error handler's NoDataError when that callback is null. Any other status returns
        /// false and runs nothing.
        /// </summary>
        public bool HandleErrors(status packetStatus, Action serverError, Action requestFailed)
        {
            switch (packetStatus)
            {
                case status.error:
                    _eventService.GetEvent<CompletedRequest>();
                    if (serverError == null) _errorHandler.NoDataError();
                    else serverError();
                    return true;
                case status.failed:
                    _eventService.GetEvent<CompletedRequest>();
                    if (requestFailed == null) _errorHandler.NoDataError();
                    else requestFailed();
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Wraps GetPacket in the Try pattern. False means the bytes were stale, a refresh-token
        /// reply, an unrecognized command or unconvertible, and responseToReturn is then null.
        /// </summary>
        public bool TryConvert(byte[] bytes, out ResponsePacket responseToReturn)
        {
            var responsePacket = GetPacket(bytes);
            if (responsePacket == null)
            {
                responseToReturn = null;
                return false;
            }
            responseToReturn = responsePacket;
            return true;
        }
    }
}
