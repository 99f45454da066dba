using Alvovio.Help;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Usage ping sent when a KB article is clicked, tagged with the module name "kbclick".
    /// </summary>
    class ClickKbSearch : Ping
    {
        internal ClickKbSearch() : base()
        {
            Module = "kbclick";
        }
        internal void SendPing(BrileRoLink link)
        {
            // The error field holds which link was used and the CedId, e.g. "brilero.Search.123".
            Error = string.Format("brilero.{0}.{1}", link.WhichLink.ToString(), link.CedId);
            ParameterList.Add(new Parameter("SearchLang", KbSearchVM.ConvertIso(App.Current.Iso)));
            Send();
        }
    }
}
