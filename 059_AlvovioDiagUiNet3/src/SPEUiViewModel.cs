using System;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The PowerEraser window: its home panel is SPEMainViewModel (scan, history, settings).
    /// </summary>
    public class SPEUiViewModel : SMRUiViewModel
    {
        public SPEUiViewModel()
            : base()
        {
            // As LPAUiViewModel: Panel is the window's named element, so it is read on Created.
            Created += new ViewModelEventHandler(SPEUiViewModel_Created);
        }

        void SPEUiViewModel_Created(object sender, object eventArgs)
        {
            SMRUiList.Add(new SPEMainViewModel(this));

            Panel = (Control as SMRUi).Panel;
            DisplayHome();
        }

        public override void RunningSilent(Object sender, object eventArgs)
        {
            (SMRUiList[0] as SPEMainViewModel).Silent(sender, eventArgs);
            Close(this);
        }
    }
}
