namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// Base of a ping whose JSON layout carries a version; each ping class gives its own.
    /// </summary>
    public abstract class JsonPingVersion
    {
        public abstract int CurrentJsonVersion { get; }
    }
}
