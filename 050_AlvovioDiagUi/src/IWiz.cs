/*
 * Defines the wizard contract a view model drives: page and button lists, current and previous
 * page, first-page display, button state and click dispatch by button type.
 */
using System.Collections.Generic;

namespace Alvovio.Diag.Ui
{
    public interface IWiz
    {
        List<WizButton> ButtonList { get; }
        List<WizPageViewModel> PageList { get; }

        WizPageViewModel CurrentPage { get; }
        WizPageViewModel PreviousPage { get; }
        void DisplayFirstPage();
        void DisableButtons();
        void RenableButtons();
        void ButtonClick(WizButton.ButtonType type);
    }
}
