/*
 * Declares RepOnlineStatus and a set of integer counters for a threat scan.
 */
namespace Alvovio.Help.Reporting
{
    public enum RepOnlineStatus
    {
        /// <summary>
        /// Online is zero and the default.
        /// </summary>
        Online,
        Offline,
        OnlineUpdate
    }
    
    public interface IThreatScanStats
    {
        RepOnlineStatus RepOnlineStatus { get; set; }
        int Files { get; set; }
        int None { get; set; }
        int LpaTests { get; set; }
        int Reputations { get; set; }
        int Signatures { get; set; }
    }
}
