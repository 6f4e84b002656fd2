/*
 * Keeps the client's settings in memory and mirrors each one to an INI file named after the entry
 * assembly's product, in a "Settings" section plus a "Language" section. The constructor loads the
 * file once and writes defaults back for absent keys. Each setter updates its field, then rereads,
 * edits and rewrites the whole file, logging failures instead of throwing them. Alongside this it
 * caches session lists, session and user names, session priorities, versions, the archiver address
 * and key data, which other services push in and read back. Name lookups give an id's number
 * until SaveUsers has filled the user set.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using Common.Interfaces;
using Common.Models;
using Common.Properties;
using CommonServiceLocator;
using IniParser;
using IniParser.Exceptions;
using IniParser.Model;
using log4net;
using Prism.Events;

namespace Common.Services
{
    /// <summary>
    /// One shared instance is handed to every importer, so all cached state below is common to the
    /// whole application.
    /// </summary>
    [Export(typeof(IStorageService))]
    [Shared]
    public class StorageService : IStorageService
    {
        /// <summary>
        /// Holds the cached session list; its expiry decides whether SaveAllSessions appends or
        /// replaces.
        /// </summary>
        private BasicSessionsWithExpiration _basicSessions;
        private readonly IDictionary<ulong, UserSessionsWithExpiration> _userSessions;
        /// <summary>
        /// Keyed by id and type together, so the same id under two session types keeps two separate
        /// names.
        /// </summary>
        private readonly IDictionary<(ulong, SESSION_TYPE), string> _sessionNames;
        private readonly IDictionary<ulong, string> _userNames;
        /// <summary>
        /// Keyed by id alone and filled only on first sight, so the first priority seen for an id
        /// is kept.
        /// </summary>
        private readonly IDictionary<ulong, SESSION_PRIORITY> _sessionPriorities;
        /// <summary>
        /// Fixed at construction and only ever returned by GetServerNonce and GetArchiverNonce.
        /// </summary>
        private readonly string _serverNonce;
        private readonly string _archiverNonce;
        private readonly FileIniDataParser _parser;
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null until SaveUsers first runs.
        /// </summary>
        private HashSet<User> _users;

        /// <summary>
        /// Key bytes whose validity range is held in _encryptionKeyStart and _encryptionKeyEnd; all
        /// three are set together by SetEncryptionKey.
        /// </summary>
        private byte[] _encryptionKey;

        private List<Language> _languages;
        private string _username;
        /// <summary>
        /// Held only in memory and never written to the file.
        /// </summary>
        private string _token;
        private string _audioPath;
        private string _serverVersion;
        private string _ip;
        private string _archiverIp;
        private string _archiverSecondaryIp;
        /// <summary>
        /// Plain text in memory; only the copy in the file is protected, through ProtectPassword.
        /// </summary>
        private string _password;
        private string _iprsVersion;

        private bool _rememberPassword;
        private bool _saveSingleFile;
        private bool _saveMultifile;
        private bool _saveRecordings;
        /// <summary>
        /// True from construction until a caller changes it through SetIsMissing.
        /// </summary>
        private bool _missingInfo;
        private bool _archiverConnected;

        private int _port;
        private int _tcpport;
        private int _archiverPort;
        private int _serverTimeout;
        private int _connectionType;

        private ulong _encryptionKeyEnd;
        private ulong _encryptionKeyStart;
        /// <summary>
        /// Kept between 0 and 10 when set through SetPlaybackVolume; the default written for an
        /// absent key is 7.
        /// </summary>
        private int _playbackVol;

        [ImportingConstructor]
        public StorageService()
        {
            // Configures log4net from the application config before anything in this constructor
            // logs.
            log4net.Config.XmlConfigurator.Configure();
            _userSessions = new Dictionary<ulong, UserSessionsWithExpiration>();
            _sessionNames = new Dictionary<(ulong, SESSION_TYPE), string>();
            _userNames = new Dictionary<ulong, string>();
            _sessionPriorities = new Dictionary<ulong, SESSION_PRIORITY>();
            _basicSessions = new BasicSessionsWithExpiration(null);

            _parser = new FileIniDataParser();

            _serverNonce = "YOUR_SERVER_NONCE";
            _archiverNonce = "YOUR_ARCHIVER_NONCE";
            // Until SetEncryptionKey runs, the key range spans 0 to int.MaxValue.
            _encryptionKeyEnd = int.MaxValue;
            _encryptionKeyStart = 0UL;
            SetIsMissing(true);

            FillLanguages();
            // Must run before the directory check below, because it is what sets _audioPath.
            InitializeUserSettings();
            // Makes sure the configured audio folder exists; after creating it, the same path is
            // written back to the file through SetAudioPath.
            if (Directory.Exists(_audioPath)) return;
            Logger.Info("Directory is not exists, Create a new one: " + _audioPath);
            Directory.CreateDirectory(_audioPath);
            SetAudioPath(_audioPath);
        }

        /// <summary>
        /// Pairs display names with culture codes for the language choice; GetCurrentLanguage
        /// returns only a code.
        /// </summary>
        private void FillLanguages()
        {
            _languages = new List<Language>();
            _languages.Add(new Language("English", "en-US"));
            _languages.Add(new Language("עברית", "he-IL"));
            _languages.Add(new Language("Español (es-CO)", "es-CO"));
            _languages.Add(new Language("Español (es-MX)", "es-MX"));
        }
        
        /// <summary>
        /// Empties the cached list in place and leaves its expiry unchanged, so a later
        /// SaveAllSessions with addData still appends while the expiry hasn't passed.
        /// </summary>
        public void ClearSessions()
        {
            _basicSessions.Sessions.Clear();
        }

        /// <summary>
        /// Reads each Settings key. An absent key gets a default, which is stored in its field and
        /// written back at once, so the whole file is rewritten once per missing key. A numeric or
        /// boolean value that doesn't parse counts as absent. Any other exception is logged and
        /// ends loading; fields not yet reached keep their type defaults.
        /// </summary>
        private void InitializeUserSettings()
        {
            try
            {
                // The file name comes from the entry assembly's AssemblyProduct attribute. Being a
                // relative path, it resolves against the process's current directory, not the
                // executable's folder.
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;
                var file = product + ".ini";
                if (!File.Exists(file))
                {
                    // Creates an empty file so that ReadFile below has something to parse.
                    File.CreateText(file).Close();
                }

                var data = _parser.ReadFile(product + ".ini");

                var IP = data["Settings"]["serverIp"];
                var Port = data["Settings"]["serverPort"];
                var TCPport = data["Settings"]["serverTCPPort"];
                var username = data["Settings"]["userName"];
                var password = data["Settings"]["password"];
                var remember = data["Settings"]["rememberPassword"];
                var saveMulti = data["Settings"]["saveMultifile"];
                var saveSingle = data["Settings"]["saveSingleFile"];
                var saveRecordings = data["Settings"]["saveRecordings"];
                var defaultAudioPath = "C:\\Recordings-Player";

                var audioPath = data["Settings"]["audioPath"];
                var timeout = data["Settings"]["responseTimeout"];
                var playbackVolume = data["Settings"]["playbackVolume"];
                var connectionType = data["Settings"]["connectionType"];

                // For IP, user name and password, only null counts as absent and an empty value is
                // kept. The numeric and boolean keys below fall back to defaults on null, empty or
                // unparseable text.
                if (IP != null)
                {
                    _ip = IP;
                }
                else
                {
                    _ip = "";
                    data["Settings"]["serverIp"] = _ip;
                    _parser.WriteFile(product + ".ini", data);
                }

                if (username != null)
                {
                    _username = username;
                }
                else
                {
                    _username = "";
                    data["Settings"]["userName"] = _username;
                    _parser.WriteFile(product + ".ini", data);
                }

                if (int.TryParse(Port, out int port))
                {
                    _port = port;
                }
                else
                {
                    _port = 6670;
                    data["Settings"]["serverPort"] = _port.ToString();
                    _parser.WriteFile(product + ".ini", data);
                }

                if (int.TryParse(TCPport, out int tcpPort))
                {
                    _tcpport = tcpPort;
                }
                else
                {
                    _tcpport = 6671;
                    data["Settings"]["serverTCPPort"] = _tcpport.ToString();
                    _parser.WriteFile(product + ".ini", data);
                }

                if (password != null)
                {
                    // Text that isn't valid protected base64 comes back unchanged, so a plain-text
                    // password in the file still loads.
                    _password = UnprotectPassword(password);
                }
                else
                {
                    _password = "";
                    data["Settings"]["password"] = _password;
                    _parser.WriteFile(product + ".ini", data);
                }

                if (bool.TryParse(remember, out bool rememberPassword))
                {
                    _rememberPassword = rememberPassword;
                }
                else
                {
                    _rememberPassword = false;
                    data["Settings"]["rememberPassword"] = _rememberPassword.ToString();
                    _parser.WriteFile(product + ".ini", data);
                }

                if (audioPath != null && audioPath.Length != 0)
                {
                    _audioPath = audioPath;
                }
                else
                {
                    _audioPath = defaultAudioPath;
                    data["Settings"]["audioPath"] = _audioPath;
                    _parser.WriteFile(product + ".ini", data);
                }

                // The two save flags are kept as opposites. When both keys are absent, this block
                // sets multi to true and single to false. The next block then writes single false
                // and multi true again, so multi-file saving ends up on.
                if (bool.TryParse(saveMulti, out bool saveMultifile))
                {
                    _saveMultifile = saveMultifile;
                }
                else
                {
                    _saveMultifile = true;
                    _saveSingleFile = !_saveMultifile;
                    data["Settings"]["saveMultifile"] = _saveMultifile.ToString();
                    data["Settings"]["saveSingleFile"] = _saveSingleFile.ToString();
                    _parser.WriteFile(product + ".ini", data);
                }

                if (bool.TryParse(saveSingle, out bool saveSingleFile))
                {
                    _saveSingleFile = saveSingleFile;
                }
                else
                {
                    _saveSingleFile = !_saveMultifile;
                    data["Settings"]["saveSingleFile"] = _saveSingleFile.ToString();
                    data["Settings"]["saveMultifile"] = _saveMultifile.ToString();
                    _parser.WriteFile(product + ".ini", data);
                }

                if (bool.TryParse(saveRecordings, out bool isSaveRecordings))
                {
                    _saveRecordings = isSaveRecordings;
                }
                else
                {
                    _saveRecordings = false;
                    data["Settings"]["saveRecordings"] = _saveRecordings.ToString();
                    _parser.WriteFile(product + ".ini", data);
                }

                if (int.TryParse(timeout, out int serverTimeout))
                {
                    _serverTimeout = serverTimeout;
                }
                else
                {
                    _serverTimeout = 5;
                    data["Settings"]["responseTimeout"] = _serverTimeout.ToString();
                    _parser.WriteFile(product + ".ini", data);
                }

                if (int.TryParse(connectionType, out int connection))
                {
                    _connectionType = connection;
                }
                else
                {
                    _connectionType = 0;
                    data["Settings"]["connectionType"] = _connectionType.ToString();
                    _parser.WriteFile(product + ".ini", data);
                }

                if (int.TryParse(playbackVolume, out int playbackVol))
                {
                    _playbackVol = playbackVol;
                }
                else
                {
                    // The default 7 lies inside the 0–10 range that SetPlaybackVolume enforces; a
                    // value read from the file is taken as written.
                    _playbackVol = 7;
                    data["Settings"]["playbackVolume"] = _playbackVol.ToString();
                    _parser.WriteFile(product + ".ini", data);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// When addData is set and the holder's expiry (one day after the holder was built) hasn't
        /// passed, the sessions are appended; otherwise the list is cleared and refilled. Example:
        /// addData true with 3 cached and 2 new gives 5 before expiry, but only 2 after it. The
        /// expiry is set only when the holder is built, so once that day is over every call
        /// replaces the list.
        /// </summary>
        public void SaveAllSessions(List<BasicSessionInfo> sessions, bool addData)
        {
            if (_basicSessions == null)
            {
                _basicSessions = new BasicSessionsWithExpiration(sessions);
            }
            else if (addData && _basicSessions.Expiration > DateTime.Now)
            {
                _basicSessions.Sessions.AddRange(sessions);
            }
            else
            {
                _basicSessions.Sessions.Clear();
                _basicSessions.Sessions.AddRange(sessions);
            }
        }

        /// <summary>
        /// addData is not read here. The sessions update only the name and priority maps, not the
        /// cached list that GetAllSessions returns.
        /// </summary>
        public void SaveSessionInfo(List<BasicSessionInfo> sessions, bool addData)
        {
            CreateSessionIdMap(sessions);
        }

        public void SaveToken(string t)
        {
            _token = t;
        }

        /// <summary>
        /// Users with an empty name take their id as text, so id 42 becomes "42"; null names stay
        /// null. With addData and an existing set, the users merge into it under User's own
        /// equality; otherwise the set is replaced. The name map is then refreshed from the whole
        /// set.
        /// </summary>
        public void SaveUsers(List<User> u, bool addData)
        {
            foreach (var user in u)
            {
                if (user.user_name != null && user.user_name.Length == 0)
                {
                    user.user_name = user.user_id.ToString();
                }
            }
            if (_users != null && addData)
            {
                foreach (User user in u)
                {
                    _users.Add(user);
                }
            }
            else
            {
                _users = new HashSet<User>(u);
            }
            CreateUserIdMap();
        }

        /// <summary>
        /// Names are overwritten per (id, type) pair on every call, so the latest name wins.
        /// Priorities are added only for unseen ids, so the first one sticks: id 5 seen first with
        /// priority A and later with B keeps A.
        /// </summary>
        private void CreateSessionIdMap(List<BasicSessionInfo> sessions)
        {
            foreach (var ses in sessions)
            {
                if (!_sessionNames.ContainsKey((ses.session_id, ses.session_type)))
                {
                    _sessionNames.Add((ses.session_id, ses.session_type), ses.session_name_private);
                }
                else
                {
                    _sessionNames.Remove((ses.session_id, ses.session_type));
                    _sessionNames.Add((ses.session_id, ses.session_type), ses.session_name_private);
                }
                if (!_sessionPriorities.ContainsKey(ses.session_id))
                {
                    _sessionPriorities.Add(ses.session_id, ses.session_priority);
                }
            }
        }

        /// <summary>
        /// Rewrites the name of every user in the set. Entries for ids no longer in the set stay in
        /// the map.
        /// </summary>
        private void CreateUserIdMap()
        {
            foreach (User user in _users)
            {
                if (!_userNames.ContainsKey(user.user_id))
                {
                    _userNames.Add(user.user_id, user.user_name);
                }
                else
                {
                    _userNames.Remove(user.user_id);
                    _userNames.Add(user.user_id, user.user_name);
                }
            }
        }

        /// <summary>
        /// Scans the user set linearly, comparing ids. Before the first SaveUsers no id is in it.
        /// </summary>
        public bool ContainsUser(ulong userId)
        {
            if (_users == null) return false;
            foreach (User user in _users)
            {
                if (userId == user.user_id)
                    return true;
            }
            return false;
        }

        public bool IsMissingInfo()
        {
            return _missingInfo;
        }

        /// <summary>
        /// Adds names from burst senders only for unknown ids and never overwrites a name set by
        /// SaveUsers. GetUserNameFromId checks the user set first, so a name added here is returned
        /// only for a sender that is also in that set.
        /// </summary>
        public void AddUsers(List<Burst> bursts)
        {
            foreach (Burst burst in bursts)
            {
                if (!_userNames.ContainsKey(burst.sender_id))
                {
                    _userNames.Add(burst.sender_id, burst.talker_name);
                }
            }
        }

        /// <summary>
        /// Writes the address to application Settings before writing the INI file. The fallback in
        /// the catch reads that setting back, and it already holds saveIp unless the assignment
        /// itself failed.
        /// </summary>
        public void SetServerIp(string saveIp)
        {
            try
            {
                Settings.Default.server_ip = saveIp;
                Settings.Default.Save();

                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["serverIp"] = saveIp;
                _parser.WriteFile(product + ".ini", data);

                _ip = saveIp;
            }
            catch (Exception ex)
            {
                _ip = Settings.Default.server_ip;
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// The field changes before the file write, so a failed write leaves the new value in
        /// memory only.
        /// </summary>
        public void SetRememberPassword(bool value)
        {
            _rememberPassword = value;
            try
            {
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["rememberPassword"] = _rememberPassword.ToString();
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Setting one save mode also sets the other to its opposite, both in memory and in the
        /// file, so the two flags always disagree after either setter.
        /// </summary>
        public void SetIsSaveSingleFile(bool value)
        {
            _saveSingleFile = value;
            _saveMultifile = !_saveSingleFile;
            try
            {
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["saveSingleFile"] = _saveSingleFile.ToString();
                data["Settings"]["saveMultifile"] = _saveMultifile.ToString();
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void SetIsSaveMultifile(bool value)
        {
            _saveMultifile = value;
            _saveSingleFile = !_saveMultifile;
            try
            {
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["saveMultifile"] = _saveMultifile.ToString();
                data["Settings"]["saveSingleFile"] = _saveSingleFile.ToString();
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public void SetIsSaveRecordings(bool value)
        {
            _saveRecordings = value;
            try
            {
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["saveRecordings"] = _saveRecordings.ToString();
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Only records the path; the constructor and GetAudioPath are what create the folder.
        /// </summary>
        public void SetAudioPath(string path)
        {
            try
            { 
                _audioPath = path;

                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["audioPath"] = path;
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// These values are held in memory only; none of them reach the file.
        /// </summary>
        public void SetServerAndIprsVersions(string sv, string iprsv, string archIp, string archSecondaryIp, int archPort)
        {
            _serverVersion = sv;
            _iprsVersion = iprsv;
            _archiverIp = archIp;
            _archiverSecondaryIp = archSecondaryIp;
            _archiverPort = archPort;
        }

        public void SetIsMissing(bool missing)
        {
            _missingInfo = missing;
        }

        /// <summary>
        /// An end equal to the start is widened to the largest signed 64-bit value, so s = e = 100
        /// yields the range 100 to long.MaxValue. The array is stored as passed, without a
        /// copy.
        /// </summary>
        public void SetEncryptionKey(byte[] enc, ulong s, ulong e)
        {
            _encryptionKey = enc;
            _encryptionKeyStart = s;
            _encryptionKeyEnd = s == e ? long.MaxValue : e;
        }

        /// <summary>
        /// Updates memory first, then application Settings, then the INI file. A failure part way
        /// through leaves the earlier stores already updated.
        /// </summary>
        public void SetUsername(string s)
        {
            try
            {
                _username = s;
                Settings.Default.username = s;
                Settings.Default.Save();

                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["userName"] = s;
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Memory keeps the plain text; the file gets the protected form.
        /// </summary>
        public void SetPassword(string p)
        {
            _password = p;
            try
            {
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["password"] = ProtectPassword(p);
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        /// <summary>
        /// Encrypts the UTF-8 bytes with Windows DPAPI for the current user and returns them as
        /// base64, so only the same Windows account can recover them. Null or empty input passes
        /// through unchanged.
        /// </summary>
        private static string ProtectPassword(string plain)
        {
            if (string.IsNullOrEmpty(plain)) return plain;
            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(plain), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Reverses ProtectPassword. Text that isn't base64, or can't be decrypted for this user,
        /// is returned exactly as read, which lets a plain-text value in the file load as the
        /// password.
        /// </summary>
        private static string UnprotectPassword(string stored)
        {
            if (string.IsNullOrEmpty(stored)) return stored;
            try
            {
                var bytes = ProtectedData.Unprotect(Convert.FromBase64String(stored), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (FormatException)
            {
                return stored;
            }
            catch (CryptographicException)
            {
                return stored;
            }
        }

        /// <summary>
        /// ServerTimeoutModified is published after the file attempt whether or not the write
        /// succeeded, and listeners can read the new in-memory value through GetServerTimeout.
        /// </summary>
        public void SetServerTimeout(int timeout)
        {
            _serverTimeout = timeout;
            try
            {
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["responseTimeout"] = _serverTimeout.ToString();
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            ServiceLocator.Current.TryResolve<IEventAggregator>().GetEvent<ServerTimeoutModified>().Publish();
        }

        public void SetConnectionType(int connectiontype)
        {
            _connectionType = connectiontype;
            try
            {
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["connectionType"] = _connectionType.ToString();
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public int GetConnectionType()
        {
            return _connectionType;
        }

        public int GetServerTimeout()
        {
            return _serverTimeout;
        }

        public byte[] GetEncryptionKey()
        {
            return _encryptionKey;
        }

        public string GetServerNonce()
        {
            return _serverNonce;
        }

        public string GetArchiverNonce()
        {
            return _archiverNonce;
        }

        public ulong GetEncryptionKeyEndTime()
        {
            return _encryptionKeyEnd;
        }

        public ulong GetEncryptionKeyStartTime()
        {
            return _encryptionKeyStart;
        }

        public string GetArchiverIp()
        {
            return _archiverIp;
        }

        public string GetSecondArchiverIp()
        {
            return _archiverSecondaryIp;
        }

        public int GetArchiverPort()
        {
            return _archiverPort;
        }

        public bool IsArchiveConnected()
        {
            return _archiverConnected;
        }

        public void ArchiverConnected(bool v)
        {
            _archiverConnected = v;
        }

        public string GetServerVersion()
        {
            return _serverVersion;
        }

        public string GetIprsVersion()
        {
            return _iprsVersion;
        }

        /// <summary>
        /// Never returns null, even when loading stopped before the IP was read.
        /// </summary>
        public string GetServerIp()
        {
            return _ip ?? string.Empty;
        }

        public int GetPort()
        {
            return _port;
        }

        public int GetTCPPort()
        {
            return _tcpport;
        }

        public int GetPlaybackVolume()
        {
            return _playbackVol;
        }

        /// <summary>
        /// Values outside 0–10, and a value equal to the current one, are ignored without touching
        /// the file. For example, 11 is dropped, and 7 when the volume is already 7 causes no
        /// write.
        /// </summary>
        public void SetPlaybackVolume(int playbackVol)
        {
            if (!(playbackVol >= 0 && playbackVol <= 10) || _playbackVol == playbackVol) return;
            _playbackVol = playbackVol;
            try
            {
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var data = _parser.ReadFile(product + ".ini");
                data["Settings"]["playbackVolume"] = _playbackVol.ToString();
                _parser.WriteFile(product + ".ini", data);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        public bool GetIsSaveSingleFile()
        {
            return _saveSingleFile;
        }

        public bool GetIsSaveMultifile()
        {
            return _saveMultifile;
        }

        public bool GetIsSaveRecordings()
        {
            return _saveRecordings;
        }

        /// <summary>
        /// Returns a name only for ids in the user set. Any other id comes back as its number in
        /// text, so an unknown 42 gives "42", and id 0 gives an empty string.
        /// </summary>
        public string GetUserNameFromId(ulong userId)
        {
            if (ContainsUser(userId))
            {
                return _userNames[userId];
            }
            return userId != 0 ? userId.ToString() : string.Empty;
        }

        /// <summary>
        /// Recreates the folder if it was removed after startup, and writes the path back to the
        /// file.
        /// </summary>
        public string GetAudioPath()
        {
            if (Directory.Exists(_audioPath)) 
                return _audioPath;

            Directory.CreateDirectory(_audioPath);
            SetAudioPath(_audioPath);
            return _audioPath;
        }

        public string GetPassword()
        {
            return _password;
        }

        public string GetUsername()
        {
            return _username;
        }

        public bool GetRememberPassword()
        {
            return _rememberPassword;
        }

        public List<Language> GetLanguages()
        {
            return _languages;
        }

        public string GetToken()
        {
            return _token;
        }

        /// <summary>
        /// Collapses users that share an id, keeping the first one met, and sorts by name; returns
        /// null before any SaveUsers. The list is new on each call but holds the cached User
        /// objects.
        /// </summary>
        public List<User> GetUsers()
        {
            return _users?.Distinct(new UserComparer()).OrderBy(x => x.user_name).ToList();
        }

        /// <summary>
        /// Returns the cached list itself, so changes a caller makes to it change the cache.
        /// </summary>
        public List<BasicSessionInfo> GetAllSessions()
        {
            return _basicSessions?.Sessions;
        }

        /// <summary>
        /// Reads the code under Language/Lang and writes en-US back when it is absent or empty. The
        /// returned Language carries only the code, with an empty display name. Any exception
        /// yields en-US.
        /// </summary>
        public Language GetCurrentLanguage()
        {
            try
            {
                var product = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyProductAttribute), false)).Product;

                var file = product + ".ini";
                if (!File.Exists(file))
                {
                    File.CreateText(file).Close();
                }

                var data = _parser.ReadFile(product + ".ini");                
                var lang = data["Language"]["Lang"];
                if (lang == null || lang.Length == 0)
                {
                    lang = "en-US";
                    data["Language"]["Lang"] = lang;
                    _parser.WriteFile(product + ".ini", data);
                }

                return new Language("", data["Language"]["Lang"]);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                return new Language("", "en-US");
            }
        }

        /// <summary>
        /// Builds audio\binary\ under the roaming application-data folder, with a trailing
        /// separator so callers can append file names directly, and creates the folder if it is
        /// missing.
        /// </summary>
        public string GetAudioBinaryPath()
        {
            var appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var binaryPath = appDataPath + "\\audio\\binary\\";

            if (Directory.Exists(binaryPath))
                return binaryPath;
            Logger.Info("Creating audio\\binary directory");
            Directory.CreateDirectory(binaryPath);
            return binaryPath;
        }

        /// <summary>
        /// Pairs a session list with an expiry time.
        /// </summary>
        private class UserSessionsWithExpiration
        {
            public List<BasicSessionInfo> Sessions { get; set; }
            public DateTime Expiration { get; set; }
        }

        /// <summary>
        /// Holds the cached session list and the moment after which SaveAllSessions stops
        /// appending; the expiry is set to one day after construction.
        /// </summary>
        private class BasicSessionsWithExpiration
        {
            public List<BasicSessionInfo> Sessions { get; set; }
            public DateTime Expiration { get; set; }

            public BasicSessionsWithExpiration(List<BasicSessionInfo> s)
            {

                Sessions = new List<BasicSessionInfo>();
                Expiration = DateTime.Now.AddDays(1);
            }
        }

        /// <summary>
        /// Treats users as equal when their user_id matches; GetUsers uses this to collapse
        /// duplicates.
        /// </summary>
        class UserComparer : IEqualityComparer<User>
        {
            public bool Equals(User x, User y)
            {
                return x.user_id == y.user_id;
            }

            public int GetHashCode(User obj)
            {
                return obj.user_id.GetHashCode();
            }
        }

        /// <summary>
        /// Treats sessions as equal when their session_id matches, whatever their type or name.
        /// </summary>
        class SessionComparer : IEqualityComparer<BasicSessionInfo>
        {
            public bool Equals(BasicSessionInfo x, BasicSessionInfo y)
            {
                return x.session_id == y.session_id;
            }

            public int GetHashCode(BasicSessionInfo obj)
            {
                return obj.session_id.GetHashCode();
            }
        }
    }
}
