using Common.Models;
using System;
using System.Linq;

namespace Common.Interfaces
{
    /// <summary>
    /// This service builds full session request and passes them to the socket service
    /// </summary>
    public interface IRequestService
    {
        /// <summary>
        /// Sends a request packet of domain 505 which expects a list of all users in response.
        /// </summary>
        /// <param name="token">The auth token aquired from login</param>
        void GetAllUsers(String token);

        /// <summary>
        /// Sends a request packet of domain 507 with which expects a list of all sessions between a time range for a user.
        /// </summary>
        /// <param name="token">An authentication token</param>
        /// <param name="user_id">The user's id to query</param>
        /// <param name="s_time">the epoch unix start time</param>
        /// <param name="e_time">the epoch unix end time</param>
        void GetSessionsByUser(String token, ulong user_id, ulong s_time, ulong e_time);

        /// <summary>
        /// Sends a request packet of domain 508 which expects a list of session ids in response for one user.
        /// </summary>
        /// <param name="token">An authentication token</param>
        /// <param name="session_id">The session id associated with this session</param>
        /// <param name="recipient_id">The id of the recipient</param>
        /// <param name="s_time">the epoch unix start time</param>
        /// <param name="e_time">the epoch unix end time</param>
        /// <param name="user_id">The user's id to query</param>
        void GetBurstsByUser(String token, ulong session_id, SESSION_TYPE type, ulong recipient_id, ulong s_time, ulong e_time, ulong user_id);

        /// <summary>
        /// Sends a request packet of domain 510 which expects a full list of session ids in response between the time range.
        /// </summary>
        /// <param name="token">An authentication token</param>
        /// <param name="s_time">the epoch unix start time</param>
        /// <param name="e_time">the epoch unix end time</param>
        void GetSessionsByDates(String token, ulong s_time, ulong e_time);

        /// <summary>
        /// Sends a packet of domain 511 expecting a full report list
        /// </summary>
        /// <param name="token">An authentication token aquired from login</param>
        void ExportReportByDates(String token);

        /// <summary>
        /// Cancels a report export that is currently in progress.
        /// </summary>
        void ExecuteCancelExportReport();

        /// <summary>
        /// Send a packet of domain 512 expecting burst ids in response from one session 
        /// </summary>
        /// <param name="token">An authentication token</param>
        /// <param name="session_id">The session id associated with this session</param>
        /// <param name="recipient_id">The id of the recipient</param>
        /// <param name="s_time">the epoch unix start time</param>
        /// <param name="e_time">the epoch unix end time</param>
        void GetBurstsFromOneSessionRecord(string token, ulong session_id, SESSION_TYPE type, ulong s_time, ulong e_time, ulong recipient_id);

        /// <summary>
        /// Send a packet of domain 513 expecting statistics for the last hour in response
        /// </summary>
        /// <param name="token">An authentication token aquired on login</param>
        void GetStatistics(String token);

        /// <summary>
        /// Sends a request packet
        /// </summary>
        /// <param name="packet">the finished RequestPacket object</param>
        void SendPacket(RequestPacket packet);
        string GetConnectionTypeString();
    }
}
