namespace Common.Models
{
    /// <summary>
    /// One named field of a request.
    /// </summary>
    public class ValuePair<T>
    {
        public string Name { get; set; }
        public T Value { get; set; }
    }
}
