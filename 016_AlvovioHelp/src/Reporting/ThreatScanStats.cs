/*
 * Plain implementation of IThreatScanStats; counters start at zero and RepOnlineStatus at Online.
 */
namespace Alvovio.Help.Reporting
{
    public class ThreatScanStats : IThreatScanStats
    {
        public RepOnlineStatus RepOnlineStatus { get; set; }
        public int Files { get; set; }
        public int LpaTests { get; set; }
        public int None { get; set; }
        public int Reputations { get; set; }
        public int Signatures { get; set; }
    }
}
