/*
 * Exposes a single read-only status typed by the report table's status enumeration.
 */
using Alvovio.Diag.Tables;

namespace Alvovio.Help.AutoFix
{
    public interface IReporter
    {
        SdRptTbl.StatusType Status { get; }
    }
}
