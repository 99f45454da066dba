using System.Collections.Generic;
using Alvovio.Help;
using Alvovio.Help.AutoFix;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A fix in a class of its own, created by its full name from its assembly (see
    /// ReporterWithAutofix2). Fix shows the autofix dialog, which runs the actions and calls
    /// Completed once they have run.
    /// </summary>
    public abstract class Autofix2 : IAutofix2
    {
        public abstract string AcceptButton { get; }
        public abstract ICollection<IDebugActionItem> Actions { get; }
        public abstract List<string> Items { get; }
        public abstract string Title { get; }

        public virtual bool CanFixNow { get { return AutofixUtils.IsAutofixFeatureEnabled; } }
        public virtual bool IsDisplayStepsDisplayed { get { return true; } }
        public virtual string ItemsTitle { get { return null; } }

        public bool IsCompleted { get; private set; }

        public virtual void Completed(Db db)
        {
            IsCompleted = true;
        }

        public Alvovio.Diag.Reporting.AutofixResult Fix(out string errorMsg)
        {
            var dialog = SdFactory.Create<IAutofixDialog>();
            dialog.Autofix2 = this;
            dialog.ShowDialog();
            errorMsg = dialog.ErrorMessage;
            return dialog.Result;
        }
    }

    /// <summary>
    /// A fix for what reporter T found; T registers itself with SdFactory when it is done.
    /// </summary>
    public abstract class Autofix2<T> : Autofix2 where T : ReporterWithAutofix2
    {
        public T Reporter { get { return SdFactory.Return<T>(); } }
    }
}
