/*
 * Stores a scan's online reputation status and five integer counters as plain read-write
 * properties, each backed by its own field, with no validation or link between values.
 */
namespace Alvovio.Diag.Reporting
{
    public class ThreatScanStats : IThreatScanStats
    {
        private RepOnlineStatus repOnlineStatus;
        /// <summary>
        /// Counters start at zero and take any int, negatives included; nothing keeps them
        /// consistent with one another.
        /// </summary>
        private int files, lpaTests, none, reputations, signatures;

        public RepOnlineStatus RepOnlineStatus
        {
            get { return repOnlineStatus; }
            set { repOnlineStatus = value; }
        }
        public int Files
        {
            get { return files; }
            set { files = value; }
        }
        public int LpaTests
        {
            get { return lpaTests; }
            set { lpaTests = value; }
        }
        public int None
        {
            get { return none; }
            set { none = value; }
        }
        public int Reputations
        {
            get { return reputations; }
            set { reputations = value; }
        }
        public int Signatures
        {
            get { return signatures; }
            set { signatures = value; }
        }
    }
}
