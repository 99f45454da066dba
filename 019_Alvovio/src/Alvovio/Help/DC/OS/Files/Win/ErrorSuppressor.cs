/*
 * Switches the process-wide Windows error mode so critical errors fail instead of showing a
 * dialog, and puts back the earlier mode on Dispose or finalization.
 */
using System;
using System.Runtime.InteropServices;

namespace Alvovio.Help.DC.OS.Files.Win
{
    public class ErrorSuppressor : Alvovio.Help.DC.OS.Files.ErrorSuppressor
    {
        private ErrorModes? old_mode;

        public ErrorSuppressor()
            : base()
        {
            // SetErrorMode replaces the whole mode and returns the previous one, which is kept
            // here for restoring.
            old_mode = SetErrorMode(ErrorModes.SEM_FAILCRITICALERRORS);
        }

        ~ErrorSuppressor()
        {
            Dispose();
        }

        public override void Dispose()
        {
            if (old_mode.HasValue)
            {
                SetErrorMode(old_mode.Value);
            }

            // Clearing the saved mode makes later Dispose calls, including the finalizer's, do
            // nothing.
            old_mode = null;
        }

        [DllImport("kernel32.dll")]
        private static extern ErrorModes SetErrorMode(ErrorModes uMode);

        [Flags]
        private enum ErrorModes : uint
        {
            SYSTEM_DEFAULT = 0x0000,
            SEM_FAILCRITICALERRORS = 0x0001,
            SEM_NOALIGNMENTFAULTEXCEPT = 0x0004,
            SEM_NOGPFAULTERRORBOX = 0x0002,
            SEM_NOOPENFILEERRORBOX = 0x8000
        }
    }
}
