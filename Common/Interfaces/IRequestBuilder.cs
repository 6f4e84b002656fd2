using Common.Models;

namespace Common.Interfaces
{
    /// <summary>
    /// This service creates the body of API Request appropriately formatted in XML. Also provides methods to aid in dealing with formatting.
    /// </summary>
    public interface IRequestBuilder
    {
        /// <summary>
        /// Adds fields to the body of the request
        /// </summary>
        /// <typeparam name="T">The type which must represent a valid iprs field</typeparam>
        /// <param name="pair">A valid ValuePair object</param>
        void AddField<T>(ValuePair<T> pair);

        /// <summary>
        /// Gets the serialized request body.
        /// </summary>
        /// <returns>The API request body in XML Format string</returns>
        string GetRequest();

        /// <summary>
        /// Clears the request body
        /// </summary>
        void ClearRequest();
        string GetFieldName(FIELDS field);
    }
}
