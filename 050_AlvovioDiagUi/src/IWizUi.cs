/*
 * Declares the display callbacks a wizard calls to render its pages and buttons, and a view model
 * contract that holds its wizard.
 */
namespace Alvovio.Diag.Ui
{
    public interface IWizUi
    {
        void DisplayWizButtons();
        void DisplayWizPages();
        void DisplayWizPage(WizPageViewModel page);
    }

    public interface IWizViewModel
    {
        IWiz Wiz { get; set; }
        void DisplayWizPanel();
        void Close();
    }
}
