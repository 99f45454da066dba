using Alvovio.Diag.Tables;

namespace Alvovio.Help
{
    public abstract partial class CmdLine
    {
        /// <summary>A status that every report takes; None leaves each report its own.</summary>
        public SdRptTbl.StatusType AllStatusType { get; set; } = SdRptTbl.StatusType.None;
    }
}
