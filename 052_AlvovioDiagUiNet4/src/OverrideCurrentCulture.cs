/*
 * Temporarily switches the calling thread's culture to en-US: the constructor saves the current
 * culture and replaces it, and Dispose restores the saved culture and then clears the field, so
 * any later Dispose or finalizer call does nothing.
 */
using System;
using System.Globalization;
using System.Threading;

namespace Alvovio.Diag.Ui.Net4
{
    // Switches the current thread to the en-US culture until disposed
    internal class OverrideCurrentCulture : IDisposable
    {
        private CultureInfo previous_culture;

        public OverrideCurrentCulture()
        {
            previous_culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
        }

        ~OverrideCurrentCulture()
        {
            Dispose();
        }

        public void Dispose()
        {
            if (previous_culture != null)
            {
                Thread.CurrentThread.CurrentCulture = previous_culture;
            }
            previous_culture = null;
        }
    }
}
