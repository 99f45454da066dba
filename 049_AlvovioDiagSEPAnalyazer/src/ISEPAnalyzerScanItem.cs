using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.SEPAnalyazer
{
    /// <summary>
    /// Interface for ExtractSEPDataCommands. This allows us to define different ways to get data about the SEPM target. 
    /// </summary>
    internal interface ISEPAnalyzerScanItem

    {
        /// <summary>
        /// Every SEPAnalyzer scan item will execute when this is called. The implementation is specific to that version of
        /// the ScanItem.
        /// </summary>
        bool Execute(SEPAnalyzerConfig config, Db db);

        /// <summary>
        /// This method returns a string that is displayed while the scan item is running, so the
        /// user can see where we are in the progress bar.
        /// </summary>
        String GetProgressDescription();
    }
}
