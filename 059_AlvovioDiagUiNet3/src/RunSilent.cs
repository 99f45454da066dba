/*
 * Constructing this object runs the non-interactive path. It runs automated debug,
 * product-selection or scan steps when any of those command-line options is set. Then it always
 * collects data silently and saves.
 */
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    class RunSilent
    {
        internal RunSilent()
        {
            if (App.Current.CmdLine.IsAnyCmdLineOption(CmdLineOption.AutoDebug, CmdLineOption.AutoProductSelect, CmdLineOption.AutoScan))
            {
                new SilentModeVM().RunSilent();
            }
            BrileRo.Current.CollectDataSilent();
            App.Current.SilentSave();
        }
    }
}
