namespace CacheServer
{
    using System;

    /// <summary>
    /// Carries a message and, optionally, the exception that caused it.
    /// </summary>
    public class CacheServerException : Exception
    {
        public CacheServerException(string message) : base(message)
        {
        }

        public CacheServerException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
