/*
 * Authentication reply that adds the session token, version and upgrade details, the archiver
 * endpoint and account counters to the shared status and chunk fields.
 */
namespace Common.Models
{
    public class AuthenticationResponsePacket : ResponsePacket
    {
        public string token { get; set; }
        public string server_version { get; set; }
        public string iprs_version { get; set; }

        public bool should_upgrade { get; set; }
        public string download_url { get; set; }
        public string archiver_ip { get; set; }
        public int archiver_port { get; set; }
        public uint login_attempts_left { get; set; }
        public uint password_expiry_days_left { get; set; }

        /// <summary>
        /// Returns the token property as received, so it is null when the reply carried none.
        /// </summary>
        public string GetToken()
        {
            return token;
        }
    }
}
