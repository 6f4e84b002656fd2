/*
 * Pairs a session id with its session name.
 */
namespace Common.Models
{
    public class Group
    {
        public ulong session_id { get; set; }
        public string session_name { get; set; }
    }
}
