namespace CacheServer
{
    /// <summary>
    /// A hash or its reported length is not valid.
    /// </summary>
    public class HashParseException : CacheServerException
    {
        public HashParseException(string message) : base(message)
        {
        }
    }
}
