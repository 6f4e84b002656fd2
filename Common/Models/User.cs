/*
 * Pairs a user id with a user name.
 */
namespace Common.Models
{
    public class User
    {
        public ulong user_id { get; set; }
        public string user_name { get; set; }
    }
}
