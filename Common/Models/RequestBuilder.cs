/*
 * Collects request fields in one JSON object and writes it out compact. Each RequestPacket owns
 * one builder and compares FieldsCount with the number of fields it expects.
 */
using Common.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Common.Models
{
    /// <summary>
    /// Builds a request as one JSON object, a property per field.
    /// </summary>
    public class RequestBuilder : IRequestBuilder
    {
        private JObject _request = new JObject();

        public void AddField<T>(ValuePair<T> pair)
        {
            // JObject.Add throws when the name already exists, so a field can be added only once.
            // UpdateField replaces the value instead.
            _request.Add(pair.Name, ToToken(pair.Value));
        }

        public void UpdateField<T>(ValuePair<T> pair)
        {
            _request[pair.Name] = ToToken(pair.Value);
        }

        public int FieldsCount()
        {
            return _request.Count;
        }

        public string GetRequest()
        {
            return _request.ToString(Formatting.None);
        }

        public string Print()
        {
            return GetRequest();
        }

        public void ClearRequest()
        {
            _request = new JObject();
        }

        private static JToken ToToken<T>(T value)
        {
            // A null value is written as an explicit JSON null. Enums are written as their numeric
            // value by Json.NET's default settings.
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        public string GetFieldName(FIELDS field)
        {
            return field == FIELDS.SEQUENCE ? "sequence_id" : field.ToString().ToLower();
        }
    }
}
