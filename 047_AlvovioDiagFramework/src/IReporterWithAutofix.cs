using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Interface for the data saved by the autofix (fix) attribute.
    /// </summary>
    /// 
    public interface IReporterWithAutofix
    {
        // Similar to "CanFix" in Autofix dll reports
        bool CanFix { get; }

        // the id used in the Autofix option. See
        //      Help/CommandLine/Autofix_Options_LT
        // Equivalent to the Autofix dll report Name option.
        string AutofixId { get; }

        // Only set for dll Autofix source type.
        // Equivalent to the Autofix dll report Dll option.
        string AutofixDll { get; }
		
        /// <summary>
        /// Report status, which can be set as well as read.
        /// </summary>
        SdRptTbl.StatusType Status { get; set; }
    }
}
