/*
 * Declares a read-only contract through which an implementer exposes a short name, a source object
 * name, a reporting title and a category.
 */
using System.Windows.Forms;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Database;
using Alvovio.Help;

namespace Alvovio.Diag.Ui
{
    public interface IOpenProductReportPing
    {
        string        ShortName { get; }
        ObjectName    Source { get; }
        string        TitleForReporting { get; }
        CategoryType  Category { get; }
    }

}
