/*
 * Load point analysis shell. When the base raises Created, it registers an LPAMainViewModel as the
 * first view, takes the panel from the SMRUi window and shows home. In silent mode it hands off to
 * that first view's Silent and then closes.
 */
using System;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    public class LPAUiViewModel : SMRUiViewModel
    {
        public const string LpaTitle = "Alvovio Load Point Analysis";

        public LPAUiViewModel()
            : base()
        {
            Created += new ViewModelEventHandler(LPAUiViewModel_Created);
        }

        void LPAUiViewModel_Created(object sender, object eventArgs)
        {
            // This must come before DisplayHome, which shows SMRUiList[0] on Panel; both would
            // fail if the list were empty or Panel unset.
            SMRUiList.Add(new LPAMainViewModel(this));

            Panel = (Control as SMRUi).Panel;
            DisplayHome();
        }

        public override void RunningSilent(Object sender, object eventArgs)
        {
            (SMRUiList[0] as LPAMainViewModel).Silent(sender, eventArgs);
            Close(this);
        }
    }
}
