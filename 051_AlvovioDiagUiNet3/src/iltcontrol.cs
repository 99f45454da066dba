/*
 * Control tracking its current Iso and LTID, notified through OnIsoChanged with local and sdb
 * DbLang values.
 */
using System.Windows.Controls;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    public interface ILtControl
    {
        string CurrentIso { get; set; }
        string LTID { get; set; }
        void OnIsoChanged(string iso, DbLang local, DbLang sdb);
    }
}
