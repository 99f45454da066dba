/*
 * Autofix outcome record: result, exception text, message and Rpt_Guid, plus a short name and a
 * session id.
 */
using System;

namespace Alvovio.Diag.Reporting
{
    public interface IAutofix2 : IProductShortName
    {
        AutofixResult Result { get; set; }
        string Exception { get; set; }
        string Message { get; set; }
        string Rpt_Guid {  get; set; }
    }
}
