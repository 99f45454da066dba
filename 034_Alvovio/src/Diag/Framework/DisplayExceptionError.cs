/*
 * When isDisplayError is true, the constructor shows the exception's source, message and stack
 * trace through SdMessageBox.Show. The object keeps no state.
 */
using System;


namespace Alvovio.Diag.Framework
{
    public class DisplayExceptionError<T> where T : Exception
    {
        public DisplayExceptionError(T toDisplay, bool isDisplayError)
        {
            bool isdisplay = isDisplayError;
            if (isdisplay)
            {
                string message = string.Format("Error from: {0}.\nMessage: {1}\nStackTrace: {2}", toDisplay.Source, toDisplay.Message, toDisplay.StackTrace);

                SdMessageBox.Show(message);
            }
        }
    }
}
