using System.Windows;
using System.Windows.Controls;

using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Smr;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Host window that swaps one panel at a time; SMRUiList[0] is always treated as the home
    /// panel.
    /// </summary>
    [Localize]
    public abstract class SMRUiViewModel : WindowViewModel<SMRUi>, IWindowViewModel, ISMRHomeViewModel, IWindowVMResult
    {
        public delegate void CloseView();
        internal CloseView CloseCurrentView { get; private set; }
        // If a window is closable, the X button is shown on the window instead of Exit on the bottom panel.
        // True - the window is closable (has X button shown), a UserControl to display may or may not support
        // displaying an Exit button, buttons like Continue or Next (moving on to other UserControls) sets this
        // flag to False
        internal bool IsWindowClosable { get; private set; }

        // The panel to place controls on
        [Localize]
        protected Panel Panel { get; set; }
        private UIElement _UserControl;

        internal System.Collections.Generic.List<ISMRUi> SMRUiList { get; set; }

        public FinalResultType FinalResult { get; set; }

        public SMRUiViewModel()
            : base()
        {
            SMRUiList = new System.Collections.Generic.List<ISMRUi>();

            FinalResult = FinalResultType.FR_None;
        }

        /// <summary>
        /// Displays the selected view using the panel created in the UI.
        /// </summary>
        /// <param name="uiElement">The GUI to display on the panel.</param>
        /// <param name="closeCurrentView">If the window is closed via the X button or by clickin another button on the title bar other than Minimize, this exit
        /// the current GUI and goes back to the previous GUI</param>
        public void DisplayPanel(UIElement uiElement, CloseView closeCurrentView)
        {
            DisplayPanel(uiElement, closeCurrentView, false);
        }

        /// <summary>
        /// Replacing the panel also replaces the close handler and the closable flag, so each panel
        /// decides what the title bar X does while it is shown.
        /// </summary>
        public void DisplayPanel(UIElement uiElement, CloseView closeCurrentView, bool isWindowClosable)
        {
            _UserControl = uiElement;
            CloseCurrentView = closeCurrentView;
            IsWindowClosable = isWindowClosable;
            Panel.Children.Clear();
            Panel.Children.Add(uiElement);
        }

        /// <summary>
        /// The home panel's close action is Exit, and it is marked closable so the X closes the
        /// whole window.
        /// </summary>
        public void DisplayHome()
        {
            DisplayPanel(SMRUiList[0].Control as UIElement, Exit);

            IsWindowClosable = true;
        }

        /// <summary>
        /// Reboot and Nothing results show the rebooting notice, which closes the window itself
        /// after a short delay; any other result returns home and closes at once.
        /// </summary>
        public void ExitHome(FinalResultType finalResult)
        {
            FinalResult = finalResult;
            // Display reboot panel first
            if (finalResult == Smr.FinalResultType.FR_Reboot || finalResult == Smr.FinalResultType.FR_Nothing)
            {
                Panel.Children.Clear();
                Panel.Children.Add(new SMRUiRebootingViewModel(this).Control as UIElement);
                // Closable is set so the notice's Exit is not cancelled by Window_Closing.
                IsWindowClosable = true;
            }
            else
            {
                // Going home first sets the closable flag, so the Exit call that follows is not
                // turned back into CloseCurrentView.
                DisplayHome();
                Exit();
            }
        }

        public void ClosePanel()
        {
        }

        public void Exit()
        {
            (Control as SMRUi).Close();
        }
    }
}
