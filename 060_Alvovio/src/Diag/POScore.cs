using Alvovio.Diag.Tables;

namespace Alvovio.Diag
{
    /// <summary>
    /// The latest proactive-service score of a product, kept in the session database for the home
    /// page.
    /// </summary>
    public class POScore : DbVarClass<POScore>
    {
        /// <summary>
        /// Valid (also Normal, Ok, Good, Available): the score stands. The others say why there is
        /// none; NoPing also sends no ping.
        /// </summary>
        public enum StatusType
        {
            Valid,
            NoScore,
            NotScanned,
            NoPing,
            Bad,
            Normal = Valid,
            Ok = Valid,
            OK = Valid,
            Good = Valid,
            Available = Valid,
            NoData = NoScore,
            NotAvailable = NotScanned
        }

        public string ProductShortName { get; set; }
        public double Score { get; set; }
        public StatusType Status { get; set; }
    }
}
