/*
 * Background autofix that also carries an autofix id and accepts untyped fix data.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Database;

namespace Alvovio.Help
{
    public interface IAutofixInSafemode : IAutofixHandlerBackground
    {
        string AutofixId { get; set; }
        void SetFixData(object fixData);
    }
}
