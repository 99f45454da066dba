/*
 * Describes an autofix that runs immediately through the inherited Fix(out string). It also
 * supplies the dialog's title, button text, item list and actions, and takes the database handle
 * through Completed.
 */
using System.Collections.Generic;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Reporting;

namespace Alvovio.Help.AutoFix
{
    public interface IAutofix2 : IAutofixHandlerImmediate
    {
        string AcceptButton { get; }
        ICollection<IDebugActionItem> Actions { get; }
        bool CanFixNow { get; }
        bool IsDisplayStepsDisplayed { get; }
        List<string> Items { get; }
        string ItemsTitle { get; }
        string Title { get; }

        void Completed(Db db);
    }
}
