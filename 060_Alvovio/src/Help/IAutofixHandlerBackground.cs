/*
 * Autofix handler whose Fix returns nothing. It reports through the settable result and error text
 * and through the Completed event handler.
 */
using System;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Reporting;

namespace Alvovio.Help
{
    public interface IAutofixHandlerBackground : IAutofixHandler
    {
        Diag.Reporting.AutofixResult AutofixResult { get; set; }
        string ErrorMesg { get; set; }
        EventHandler Completed { get; set; }
        void Fix();
    }
}
