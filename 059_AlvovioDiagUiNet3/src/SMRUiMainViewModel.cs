/*
 * Abstract base for SMR home-screen view models: it holds the button list, titles and exit label,
 * always reports the Home page, and leaves Exit to subclasses.
 */
using System.Collections.ObjectModel;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Ui.Net3
{
    [Language.Localize]
    public abstract class SMRUiMainViewModel : UserControlViewModel<SMRUiMain>, ISMRUi
    {
        #region Property

        public SMRHomePageButton.Page Page { get { return SMRHomePageButton.Page.Home; } }

        public ObservableCollection<SMRHomePageButton> ButtonList { get; set; }

        public LtString Title { get; set; }
        public LtString Title1 { get; set; }
        public LtString ExitStr { get; set; }

        /// <summary>
        /// Title1 must be set; its text length is returned, or 0 when the text is null or empty.
        /// Example: LPAMainViewModel sets string.Empty, which gives 0.
        /// </summary>
        public int Title1Count
        {
            get
            {
                if (!string.IsNullOrEmpty(Title1.Text))
                {
                    return Title1.Text.Length;
                }
                return 0;
            }
        }

        #endregion

        public SMRUiMainViewModel()
        {
            ExitStr = "Exit_LT";
        }

        public abstract void Exit();
    }
}
