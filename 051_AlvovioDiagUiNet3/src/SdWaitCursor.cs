using System;
using System.Windows.Input;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Implementation of a cursor wrapper. Use in using () {}  syntax to get a
    /// busy mouse cursor.
    /// </summary>
    public class SdWaitCursor : IDisposable
    {
        private Cursor _previous;
        private bool disposed = false;

        /// <summary>
        /// Create new wait cursor
        /// </summary>
        public SdWaitCursor()
        {
            // The previous override, possibly null, is restored on dispose, so nested wait cursors
            // must be disposed in reverse order.
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        /// <summary>
        /// Dispose and set original cursor
        /// </summary>
        public void Dispose()
        {
            // Dispose only once.
            if (!disposed)
            {
                // Restoring a second time could undo a wait cursor created later.
                disposed = true;
                Mouse.OverrideCursor = _previous;
            }
        }

        /// <summary>
        /// Finalizer for cleanup if user does not use using () {} syntax.
        /// </summary>
        ~SdWaitCursor()
        {
            Dispose();
        }
    }
}
