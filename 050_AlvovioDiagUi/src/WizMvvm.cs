/*
 * Runs a wizard whose view model T is created by the wizard itself and linked back to it through
 * its Wiz property. Selecting a page records it as current, recomputes the three buttons from the
 * page's flags, then asks the view model to redraw its panel. ButtonClick routes Cancel to closing
 * the view model, and Next or Previous to guarded moves that first let the outgoing page update
 * its own flags.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Ui
{
    public class Wiz<T> : IWiz where T : IWizViewModel
    {
        public List<WizButton> ButtonList { get; private set; }
        public List<WizPageViewModel> PageList { get; private set; }

        private WizPageViewModel _CurrentPage;

        public WizPageViewModel CurrentPage 
        {
            get 
            {
                return _CurrentPage;
            }
            private set 
            {
                PreviousPage = _CurrentPage;

                _CurrentPage = value;
            } 
        }
        public WizPageViewModel PreviousPage { get; set; }

        public IWizViewModel UiViewModel { get; private set; }

        /// <summary>
        /// Position of CurrentPage in PageList, kept in step by SetCurrentPage.
        /// </summary>
        int _PageIndex;

        /// <summary>
        /// WIZARD MVVM CODE
        /// </summary>
        public Wiz()
        {
            // Activator.CreateInstance needs a public parameterless constructor on T and throws
            // otherwise.
            UiViewModel = (T)Activator.CreateInstance(typeof(T));
            UiViewModel.Wiz = this;

            // CreateList supplies every ButtonType, so Button finds a match in the list as built
            // here.
            ButtonList = WizButton.CreateList();
            PageList = new List<WizPageViewModel>();
        }

        public void DisplayFirstPage()
        {
            if (PageList.Count > 0)
            {
                SetCurrentPage(0);
            }
        }

        private WizPageViewModel SetCurrentPage(int pageIndex)
        {
            _PageIndex = pageIndex;

            CurrentPage = PageList[_PageIndex];
            CurrentPage.IsCurrentPage = true;

            SetButtons();

            UiViewModel.DisplayWizPanel();

            return CurrentPage;
        }


        public void DisableButtons()
        {
            Buttons(WizButton.Action.Disabled);
        }


        /// <summary>
        /// Recomputes the buttons from the current page, so DisplayFirstPage must have set one
        /// first.
        /// </summary>
        public void RenableButtons()
        {
            SetButtons();
        }

        private void SetButtons()
        {
            // Previous takes two actions because enabled state and visibility are separate; for
            // Next and Cancel this method sets only the enabled state and leaves visibility as it
            // is.
            WizButton.Action action = CurrentPage.IsBackEnabled ? WizButton.Action.Enabled : WizButton.Action.Disabled;
            Button(WizButton.ButtonType.Previous, action);

            action = CurrentPage.IsBackVisible ? WizButton.Action.Visible : WizButton.Action.NotVisible;
            Button(WizButton.ButtonType.Previous, action);

            action = CurrentPage.IsNextEnabled ? WizButton.Action.Enabled : WizButton.Action.Disabled;
            Button(WizButton.ButtonType.Next, action);

            action = CurrentPage.IsCancelEnabled ? WizButton.Action.Enabled : WizButton.Action.Disabled;
            Button(WizButton.ButtonType.Cancel, action);
        }

        private void Buttons(WizButton.Action action)
        {
            foreach (WizButton b in ButtonList)
            {
                b.DoAction(action);
            }
        }

        public void Button(WizButton.ButtonType type, WizButton.Action action)
        {
            ButtonList.Find(p => p.Type == type).DoAction(action);
        }
        public void ButtonClick(WizButton.ButtonType type)
        {
            switch (type)
            {
                case WizButton.ButtonType.Cancel:
                    // Cancel closes through the view model without consulting any page flag.
                    UiViewModel.Close();
                    break;
                case WizButton.ButtonType.Next:
                    ClickedNext();
                    break;
                case WizButton.ButtonType.Previous:
                    ClickedPrevious();
                    break;
            }
        }

        private void ClickedNext()
        {
            // Moves only when not on the last page and the page allows it. Example: with 4 pages
            // at index 2, an allowed Next marks page 2 done and shows index 3.
            if (_PageIndex < PageList.Count - 1 && CurrentPage.IsNextPageOk)
            {
                CurrentPage.MovingFromPage(WizPageViewModel.Moving.ToNextPage);

                SetCurrentPage(++_PageIndex);
            }
        }
        private void ClickedPrevious()
        {
            if (_PageIndex > 0)
            {
                CurrentPage.MovingFromPage(WizPageViewModel.Moving.ToPreviousPage);

                // The page returned to is shown and then marked not done, after MovingFromPage has
                // already marked the page being left not done.
                SetCurrentPage(--_PageIndex).IsPageDone = false;
            }
        }
    }
}
