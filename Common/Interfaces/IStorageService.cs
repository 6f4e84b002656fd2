using Common.Models;
using System.Collections.Generic;
using System.Linq;

namespace Common.Interfaces
{
    /// <summary>
    /// This service is similar to a settings service but it pervades the entire system
    /// as such it cannot be included in any specific class. 
    /// Does not handle the file management part of the required sessions data or audio.
    /// This is purely data related.
    /// </summary>
    public interface IStorageService
    {
        /// <summary>
        /// Retuns a List of all basic session info.
        /// </summary>
        /// <returns></returns>
        List<BasicSessionInfo> GetAllSessions();
        
        /// <summary>
        /// Gets a list of available languages.
        /// Language is a simple POCO that acts as a field mapping device.
        /// </summary>
        /// <returns>A list of all loaded languages containing field mappings.</returns>
        List<Language> GetLanguages();
        
        /// <summary>
        /// Gets a list of all users.
        /// This list is appended as new users are loaded (like scroll)
        /// </summary>
        /// <returns>A list of all users loaded.</returns>
        List<User> GetUsers();

        /// <summary>
        /// Gets the current language
        /// </summary>
        /// <returns>the current language set in the settings</returns>
        Language GetCurrentLanguage();

        /// <summary>
        /// Gets the server IP from the settings.ini
        /// </summary>
        /// <returns>the server IP</returns>
        string GetServerIp();

        /// <summary>
        /// Saves all sessions to the current list, (update happens at the beginning of each request session)
        /// It should overwrite existing sessions with the same ID if they exist.
        /// </summary>
        /// <param name="sessions">the sessions to save</param>
        /// <param name="addData">Whether or not to save them at the top of the list or replace the list</param>
        void SaveAllSessions(List<BasicSessionInfo> sessions, bool addData);

        /// <summary>
        /// Saves the token to the appdata/Iprs/ directory. 
        /// </summary>
        /// <param name="t">The login token.</param>
        void SaveToken(string t);

        /// <summary>
        /// Clears a list of saved sessions in the appdata/Iprs/ directory. 
        /// </summary>
        void ClearSessions();

        /// <summary>
        /// Saves a list of sessions to the appdata/Iprs/session.xml namespace
        /// </summary>
        /// <param name="sessions">The session to save</param>
        void SaveSessionInfo(List<BasicSessionInfo> sessions, bool addData);

        /// <summary>
        /// Saves a list of users to the appdata/Iprs/users.xml file
        /// </summary>
        /// <param name="users">The users to save</param>
        void SaveUsers(List<User> users, bool addData);

        /// <summary>
        /// Sets wether the login creds are saved in this session
        /// </summary>
        /// <param name="missing">True if the info was saved, false if it was not (login page)</param>
        void SetIsMissing(bool missing);

        /// <summary>
        /// Saves the username to the ini ini
        /// </summary>
        /// <param name="s">the username to save</param>
        void SetUsername(string s);

        /// <summary>
        /// Saves the password to the ini ini
        /// </summary>
        /// <param name="p">the password to save</param>
        void SetPassword(string p);

        /// <summary>
        /// Sets the versions of the server and iprs engine
        /// </summary>
        /// <param name="sv">the current server version</param>
        /// <param name="iprsv">the current iprs version</param>
        void SetServerAndIprsVersions(string sv, string iprsv, string archIp, string archSecondaryIp, int archPort);

        /// <summary>
        /// Saves the users to the users saved, appending data.
        /// </summary>
        /// <param name="bursts">The bursts to extract users from</param>
        void AddUsers(List<Burst> bursts);

        /// <summary>
        /// gets if the login info was saved this session
        /// </summary>
        /// <returns>whether or not login info has been saved this session</returns>
        bool IsMissingInfo();

        /// <summary>
        /// gets the iprs version
        /// </summary>
        /// <returns>the iprs version currently in use (displays on login page)</returns>
        string GetIprsVersion();

        /// <summary>
        /// gets the login token
        /// </summary>
        /// <returns>returns the login token, null if not yet set.</returns>
        string GetToken();

        /// <summary>
        /// gets a user by id
        /// </summary>
        /// <param name="userId">the user id to query</param>
        /// <returns>the user's name</returns>
        /// <exception cref="KeyNotFoundException">User doesn't exist</exception>
        string GetUserNameFromId(ulong userId);

        /// <summary>
        /// gets the server version from login
        /// </summary>
        /// <returns>the server version string</returns>
        string GetServerVersion();

        /// <summary>
        /// gets the login password
        /// </summary>
        /// <returns>the password</returns>
        string GetPassword();

        /// <summary>
        /// gets the login username
        /// </summary>
        /// <returns>the username</returns>
        string GetUsername();

        /// <summary>
        /// gets the server nonce
        /// </summary>
        /// <returns>the server nonce for login requests</returns>
        string GetServerNonce();

        /// <summary>
        /// gets the archiver nonce
        /// </summary>
        /// <returns>nonce for archiver</returns>
        string GetArchiverNonce();

        /// <summary>
        /// gets the archiver IP
        /// </summary>
        /// <returns>the IP used by the archiver</returns>
        string GetArchiverIp();

        /// <summary>
        /// gets the archiver secondary IP
        /// </summary>
        /// <returns>the secondary IP used for iprs archiver</returns>
        string GetSecondArchiverIp();

        /// <summary>
        /// gets the audio folder path
        /// </summary>
        /// <returns>the path to save audio recordings at</returns>
        string GetAudioPath();

        /// <summary>
        /// get the audio file binary path
        /// </summary>
        /// <returns>path to recent audio.bin file</returns>
        string GetAudioBinaryPath();

        /// <summary>
        /// gets the playback volume
        /// </summary>
        /// <returns>a number between 0-100 representing a percent volume</returns>
        int GetPlaybackVolume();

        /// <summary>
        /// gets the udp port
        /// </summary>
        /// <returns>the udp port used for communication</returns>
        int GetPort();

        /// <summary>
        /// get the tcp port
        /// </summary>
        /// <returns>the tcp port used for communication</returns>
        int GetTCPPort();

        /// <summary>
        /// gets the server timeout setting
        /// </summary>
        /// <returns>the number of seconds used by the connection socket before timeout.</returns>
        int GetServerTimeout();

        /// <summary>
        /// gets the connection type setting
        /// 0 = udp
        /// 1 = tcp
        /// </summary>
        /// <returns>0 or 1 depending on if udp or tcp will be used</returns>
        int GetConnectionType();

        /// <summary>
        /// gets the archiver port from the settings
        /// </summary>
        /// <returns>the port used by the archiver</returns>
        int GetArchiverPort();

        /// <summary>
        /// Gets the enncryption key end time.
        /// </summary>
        /// <returns>the end time for the encryption key (start time if not set)</returns>
        ulong GetEncryptionKeyEndTime();

        /// <summary>
        /// Gets the encryption key start time.
        /// </summary>
        /// <returns>the start time for the encryption key (start time if not set)</returns>
        ulong GetEncryptionKeyStartTime();

        /// <summary>
        /// gets the current encryption key
        /// </summary>
        /// <returns>the encryption key in byte[] format</returns>
        byte[] GetEncryptionKey();

        /// <summary>
        /// Gets if the current application is in multifile save mode
        /// </summary>
        /// <returns>true if in multifile mode</returns>
        bool GetIsSaveMultifile();

        /// <summary>
        /// Gets if the current application in single file mode
        /// </summary>
        /// <returns>true if in single file mode</returns>
        bool GetIsSaveSingleFile();

        /// <summary>
        /// Gets if the current application is in save recodings mode
        /// </summary>
        /// <returns>true if in save recordings mode</returns>
        bool GetIsSaveRecordings();

        /// <summary>
        /// Sets the start and end time for the encryption key
        /// </summary>
        /// <param name="enc">the encryption key</param>
        /// <param name="s">the start time</param>
        /// <param name="e">the end time</param>
        void SetEncryptionKey(byte[] enc, ulong s, ulong e);

        /// <summary>
        /// Sets the single file save mode
        /// </summary>
        /// <param name="value">whether or not the application is in single file mode.</param>
        void SetIsSaveSingleFile(bool value);

        /// <summary>
        /// Sets the multifile save mode
        /// </summary>
        /// <param name="value">whether or not the application is in multifile mode.</param>
        void SetIsSaveMultifile(bool value);

        /// <summary>
        /// Sets the save recordings mode
        /// </summary>
        /// <param name="value">whether or not the application is in save recordings mode.</param>
        void SetIsSaveRecordings(bool value);

        /// <summary>
        /// Saves the audio fil path
        /// </summary>
        /// <param name="path">the path to save both .wav and .bin files at</param>
        void SetAudioPath(string path);
        void SetServerTimeout(int timeout);
        void SetConnectionType(int connectiontype);
        bool IsArchiveConnected();

        /// <summary>
        /// Sets the archiver connection
        /// </summary>
        /// <param name="v">if the archiver is connected (this session)</param>
        void ArchiverConnected(bool v);
        void SetRememberPassword(bool b);
        void SetServerIp(string saveIp);
        bool GetRememberPassword();
        bool ContainsUser(ulong userId);
        void SetPlaybackVolume(int playbackVol);
    }
}
