namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// threat scan statistics; normally defined in order to get a selection from db, but
    /// when serializing, we can write the JSON out by hand, saving some bytes and adding control
    /// </summary>
    public interface IThreatScanStats
    {
        /// <summary>
        /// Written as "RepSts" plus the lowercased name, for example RepStsonlineupdate for
        /// OnlineUpdate.
        /// </summary>
        RepOnlineStatus RepOnlineStatus { get; set; }
        int Files { get; set; }
        int None { get; set; }
        int LpaTests { get; set; }
        int Reputations { get; set; }
        int Signatures { get; set; }
    }
}
