/*
 * Runs the init command with its progress printed to the console, then prints the file name
 * reported by a status command and waits for input. Each progress update is translated into the
 * current UI language.
 */
using System;
using Alvovio.Help.Cmds;
using Alvovio.Help.UI;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.UiConsole
{
    class ConsoleUi
    {
        internal ConsoleUi()
        {
            var initCmd = TypeLookupImpl<DcCmdTypeLookup, DcCommand>.Create<InitDc>(false);
            initCmd.Init(new Progress.ProgressUpdatedEventHandler(ProgressUpdated), false);

            var sdbStatus = TypeLookupImpl<DcCmdTypeLookup, DcCommand>.Create<SdbStatus>(false);

            System.Console.WriteLine("Sdb: " + sdbStatus.SdbFileName);
            System.Console.WriteLine("Press the ENTER key to continue");

            System.Console.Read();
        }

        private void ProgressUpdated(Progress sender, Progress.UpdateType type)
        {
            // The language database is opened and disposed on every update, so no handle outlives
            // the callback.
            using (var dbLang = UiProperties.Current.OpenDbLang())
            {
                System.Console.WriteLine(sender.Message.SetTranslation(UiProperties.Current.Iso, dbLang));
            }
        }
    }
}
