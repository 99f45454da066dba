/*
 * Turns SMR status codes into text for reports and errors. Creating an UntranslatedSmrMessage
 * sends a Ping right away with the status code and its message. SmrScanException builds its
 * message from a localized template. For a Win32Exception it uses the error's SmrStatusCode name,
 * or hex when the code has no name. For other exceptions it uses the exception's type name.
 */
using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win.SMR;
using System.ComponentModel;
using Alvovio.Diag.Framework.WinApi;
using static Alvovio.Diag.Framework.WinApi.EventTracing;
using Alvovio.Help;

namespace Alvovio.Diag.Smr
{
    internal class UntranslatedSmrMessage : Ping
    {
         public UntranslatedSmrMessage(SmrStatusCode status, string msg)
        {
            this.Module = "UntranslatedSmrMessage";
            // The "d" format writes the enum's decimal value, so even codes with no name are
            // reported as numbers.
            this.ParameterList.Add(new Parameter("StatusCode", status.ToString("d")));
            this.ParameterList.Add(new Parameter("StatusMsg", msg));
            this.Send();
        }
    }

    public class SmrScanException : Exception
    {
        public SmrScanException(string message, Exception inner_ex) : base(Format(message, inner_ex), inner_ex) { }

        private static string Format(string ltid, Exception ex)
        {
            Win32Exception w32 = ex as Win32Exception;
            if (w32 != null)
                return LtString.Format("SmrException_LT", ltid, Translate(w32.NativeErrorCode), ex.Message);
            else
                return LtString.Format("SmrException_LT", ltid, ex.GetType().Name, ex.Message);
        }

        private static string Translate(int hresult)
        {
            SmrStatusCode e = (SmrStatusCode)hresult;
            // A code that is not a defined member, such as 255, is returned as hex "ff".
            if (Enum.IsDefined(typeof(SmrStatusCode), e))
                return e.ToString();
            else
                return hresult.ToString("x");
        }
    }
}
