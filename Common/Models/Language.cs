/*
 * Pairs a language name with its code; both are set by the constructor and remain publicly
 * settable.
 */
namespace Common.Models
{
    public class Language
    {
        public string Lang { get; set; }
        public string Code { get; set; }
        public Language(string lang, string code)
        {
            this.Lang = lang;
            this.Code = code;
        }
    }
}
