/*
 * Copy operation configured through the Source and Destination strings and then run by Copy.
 */
using System.Windows.Forms;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;

namespace Alvovio.Help
{
    public interface ICopyDatabase
    {
        string Source { get; set; }
        string Destination { get; set; }
        void Copy();
    }
}
