namespace CacheServer
{
    /// <summary>
    /// A definition revision is not valid.
    /// </summary>
    public class DefinitionIdParseException : CacheServerException
    {
        public DefinitionIdParseException(string message) : base(message)
        {
        }
    }
}
