using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A row of the threat process list (ThreatProcessListView): what the list sorts on and
    /// copies.
    /// </summary>
    public class ThreatListItem
    {
        public int ProcessId { get; set; }
        public int Score { get; set; }
        public string Name { get; set; }
        public LtString Reputation { get; set; }
        public string ProductName { get; set; }
        public string CompanyName { get; set; }
        public string NativePath { get; set; }
    }

    /// <summary>A process in the threat process list.</summary>
    public class ThreatProcessItem : ThreatListItem
    {
    }

    /// <summary>A module (loaded file) of a process in the threat process list.</summary>
    public class ThreatProcessModule : ThreatListItem
    {
    }
}
