using Alvovio.Diag;
using Alvovio.Diag.Tables;

namespace Alvovio.Help.DC
{
    //! Purpose: Store OS specific collector data in SD table
    public interface ISetFsDrive
    {
        /// <summary>
        /// Writes OS specific collector data into the given FsDrive row.
        /// </summary>
        void Set(FsDrive fsDrive);
    }
}
