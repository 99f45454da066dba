using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC.OS.Files.Win;

namespace Alvovio.Diag.Smr
{
    /// <summary>
    /// Spe SMR
    /// </summary>
    public class SmrScanSPE : SmrScan
    {
        /// <summary>
        /// Construction.
        /// </summary>
        public SmrScanSPE()
            : base(SmrType.Spe)
        {
        }

        /// <summary>
        /// Run the scan
        /// </summary>
        protected override void Scan()
        {
            // Starts the scan with a fresh scan id before the update check so the whole run is
            // tied to it.
            new PingStart(SmrType.Spe, NewScanGuid());

            // download latest CheckList.xml if able
            Smr.CheckForUpdates();
            // Cancel is checked after the update download so a cancel during it skips the program
            // search.
            CheckForCancel();

            // setup progress
            App.Current.ProgressSubItem.Reset(ProgressModeType.Percent, "ScanningYourComputerDots_LT", 100);

            // find LPs
            using (new ErrorSuppressor())
            {
                try
                {
                    // On failure SmrProgramList keeps its previous value and the error is reported
                    // rather than aborting the scan.
                    SmrProgramList = Smr.FindSuspiciousPrograms();
                }
                catch (Exception ex)
                {
                    ex.ReportToAlvovio();
                }
            }
            CheckForCancel();
        }



        /// <summary>
        /// After scan,send results
        /// </summary>
        /// <param name="canceled"></param>
        protected override void OnScanDone(bool canceled)
        {
            // Results are sent only for completed scans, so a cancelled scan sends nothing.
            if (!canceled)
            {
                SendSmrStatus();
            }
        }
    }
}
