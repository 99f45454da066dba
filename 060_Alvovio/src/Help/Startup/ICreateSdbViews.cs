using System.Diagnostics.CodeAnalysis;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using Alvovio.Help.DC;
using Alvovio.Diag;

namespace Alvovio.Help.Startup
{
    /// <summary>
    /// This interface is used to override the common NGS database views that are
    /// in help.sdb. This interface is implemented for the Unix and Mac OS's.
    /// </summary>
    public interface ICreateSdbViews
    {
        /// <summary>
        /// Called before setting up the scanning categories and views
        /// </summary>
        void Create();
    }
}
