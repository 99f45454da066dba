namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// A product named in a ping by its short name, with the session it was scanned in.
    /// </summary>
    public class ProductShortName : JsonPingVersion, IProductShortName
    {
        public ProductShortName()
        {
        }

        public ProductShortName(string shortName, string sessionId)
        {
            ShortName = shortName;
            SessionId = sessionId;
        }

        public override int CurrentJsonVersion { get { return 0; } }

        public string ShortName { get; set; }
        public string SessionId { get; set; }
    }

    /// <summary>
    /// A product of a timed UI activity, with the whole seconds its scan took.
    /// </summary>
    public class ProductShortNameTimed : ProductShortName
    {
        public ProductShortNameTimed(string shortName, string sessionId)
            : base(shortName, sessionId)
        {
        }

        public int Seconds { get; set; }
    }
}
