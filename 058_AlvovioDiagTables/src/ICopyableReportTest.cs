/*
 * Declares GetTestText, which returns a string built from an indent and two DbLang values.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
    public interface ICopyableReportTest
    {
        string GetTestText(int indent, DbLang local, DbLang sdb);
    }
}
