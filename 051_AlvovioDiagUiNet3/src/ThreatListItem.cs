using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A row of the threat process list (ThreatProcessListView): what the list sorts on and
    /// copies.
    /// </summary>
    [Alvovio.Diag.Framework.Language.Localize]
    public class ThreatListItem
    {
        public int ProcessId { get; set; }
        public int Score { get; set; }
        public string Name { get; set; }
        [Alvovio.Diag.Framework.Language.Localize]
        public LtString Reputation { get; set; }
        public string ProductName { get; set; }
        public string CompanyName { get; set; }
        public string NativePath { get; set; }
    }

    /// <summary>A process in the threat process list: its row of the process table, its
    /// bitness, the status of its file and its modules.</summary>
    public class ThreatProcessItem : ThreatListItem
    {
        public Alvovio.Diag.Tables.Process Process { get; set; }
        public int ProcessBit { get; set; }
        public Alvovio.Diag.Tables.SmrLpFileTbl.StatusType Status { get; set; }
        [Alvovio.Diag.Framework.Language.Localize]
        public System.Collections.ObjectModel.ObservableCollection<ThreatProcessModule> Modules { get; set; }
    }

    /// <summary>A module (loaded file) of a process in the threat process list, with the threat
    /// list's item for its file (null when the file was not scanned).</summary>
    public class ThreatProcessModule : ThreatListItem
    {
        public Alvovio.Diag.Ui.CombinedSmrItem File { get; set; }
    }
}
