namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// Ping data that names the version of its JSON layout.
    /// </summary>
    public abstract class JsonPingVersion
    {
        public abstract int CurrentJsonVersion { get; }
    }
}
