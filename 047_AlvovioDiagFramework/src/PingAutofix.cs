/*
 * Builds an autofix report ping in its constructor and sends it at once, with the outcome or
 * exception, an optional message and the report identifier.
 */
using Alvovio.Help;
using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    public class PingAutofix : Ping
    {
        public PingAutofix(string rptGuid, AutofixResult result, string errormsg, Exception ex)
        {
            Module = "Autofix";
            // With an exception present, the error is the fixed text "Exception" and the result
            // value is ignored.
            Error = ex == null ? result.ToString() : "Exception";

            if (ex != null)
                ParameterList.Add(new Parameter("Exception", ex.ToString()));

            if (errormsg != null)
                ParameterList.Add(new Parameter("Message", errormsg));

            ParameterList.Add(new Parameter("Rpt_Guid", rptGuid));

            // Sending happens inside the constructor, so every parameter must be added before this
            // call.
            Send();
        }
    }
}
