/*
 * Wraps WPF clipboard writes so that a busy clipboard does not crash the caller. When the first
 * SetData or SetDataObject call throws a COMException, Thread.Sleep(0) gives up the rest of the
 * time slice and the call is tried once more. If the second attempt also fails, the exception goes
 * to ReportToUser with the translated access-error text and is not rethrown. SetText is SetData
 * with the plain-text format.
 */
using System.Windows;
using System.Runtime.InteropServices;
using System.Threading;
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public class SdClipboard
    {
        public static void SetData(string format, object data)
        {
            try
            {
                Clipboard.SetData(format, data);
            }
            catch (COMException)
            {
                Thread.Sleep(0);
                try
                {
                    Clipboard.SetData(format, data);
                }
                catch (COMException ex)
                {
                    ex.ReportToUser("SdClipboardAccessError_LT".Translate());
                }
            }
        }

        public static void SetText(string text)
        {
            SetData(DataFormats.Text, text);
        }

        public static void SetDataObject(object data, bool copy)
        {
            try
            {
                Clipboard.SetDataObject(data, copy);
            }
            catch (COMException)
            {
                Thread.Sleep(0);
                try
                {
                    Clipboard.SetDataObject(data, copy);
                }
                catch (COMException ex)
                {
                    ex.ReportToUser("SdClipboardAccessError_LT".Translate());
                }
            }
        }
    }
}
