namespace CacheServer
{
    using System;

    /// <summary>
    /// A client id is not a GUID.
    /// </summary>
    public class ClientIdParseException : CacheServerException
    {
        public ClientIdParseException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
