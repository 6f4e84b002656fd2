using System.Text;
using Newtonsoft.Json;

namespace Common.Converters
{
    /// <summary>
    /// Reads a control reply, UTF-8 JSON, as a packet of type T.
    /// </summary>
    public class ResponseConverter<T>
    {
        public T Convert(byte[] bytes)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes));
        }
    }
}
