/*
 * Drives a multi-step wizard overlay: an ordered collection of steps, each holding pages, with one
 * selected page whose flags, buttons and labels the overlay exposes for binding. Navigation looks
 * for the next or previous visible page first inside the current step, then across steps, and
 * NavigateTo asks both the old and new pages to confirm before switching. Moving past the last
 * page closes the overlay and calls OnWizardComplete, and RefreshUi re-raises every page-derived
 * property after each navigation. Cancel sets WasCanceled before closing, so closing code can tell
 * a cancel from a finished run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    public class WizardOverlayVM : OverlayViewModel<WizardOverlay>
    {
        internal const string CancelButtonExitStr = "Exit_LT";
        internal const string CancelButtonCancelStr = "Cancel_LT";

        private WizardStepCollection _Steps = new WizardStepCollection();

        public WizardOverlayVM(bool isCancelExit = false)
        {
            this.IsCancelExit = isCancelExit;
            // isCancelExit only chooses the cancel label: Exit_LT when true, Cancel_LT otherwise.
            CancelButtonLabel = this.IsCancelExit ? CancelButtonExitStr : CancelButtonCancelStr;
            Steps.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Steps_PropertyChanged);
        }

        void Steps_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A change of selected step also changes the selected page, so bindings to
            // SelectedPage are notified here.
            if (e.PropertyName == "SelectedItem")
                OnPropertyChanged("SelectedPage");
        }

        void DebuggableProducts_ItemChanged(object sender, EventArgs e)
        {
            OnPropertyChanged("IsDebugConfigured");
        }

        public WizardStepCollection Steps { get { return _Steps; } }

        public IWizardPage SelectedPage
        {
            get
            {
                var selected_step = Steps.SelectedItem;
                return (selected_step == null) ? null : selected_step.SelectedPage;
            }
            set
            {
                // The page is made current in its own step before that step is selected, so the
                // step already points at this page when the change is announced.
                value.Step.SelectedPage = value;
                Steps.SelectedItem = value.Step;
                // a page of the same step raises no change of step
                OnPropertyChanged("SelectedPage");
            }
        }

        #region UI

        /// <summary>
        /// These properties are all read from the selected page, which raises no notice for them,
        /// so they are re-raised after each navigation.
        /// </summary>
        protected internal void RefreshUi()
        {
            OnPropertyChanged("CanNavigateBack");
            OnPropertyChanged("CanNavigateNext");
            OnPropertyChanged("IsCancelShown");
            OnPropertyChanged("AddButtons");
            OnPropertyChanged("NextButtonLabel");
            OnPropertyChanged("IsRebootShown");
        }

        public bool CanNavigateBack
        {
            // Back needs both the page's consent and an earlier visible page; a page returning
            // false from IsBackAllowed disables Back even when earlier pages exist.
            get { return (SelectedPage == null) ? false : SelectedPage.IsBackAllowed && (PreviousVisiblePage != null); }
        }

        public bool CanNavigateNext
        {
            get { return SelectedPage == null ? false : SelectedPage.IsNextAllowed && (NextVisiblePage != null); }
        }

        public bool IsCancelExit { get; set; }

        public bool IsCancelShown
        {
            get { return SelectedPage == null ? true : SelectedPage.IsCancelShown; }
        }

        public bool IsRebootShown
        {
            get { return SelectedPage == null ? false : SelectedPage.IsRebootShown; }
        }

        public ICommand RebootCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    SdRebooter.ExitWindows();
                });
            }
        }

        public ICommand NextCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    MoveNext();
                });
            }
        }

        public ICommand BackCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    MovePrevious();
                });
            }
        }

        public void MoveFirst()
        {
            NavigateTo(FirstVisiblePage);
        }

        public void MoveNext()
        {
            NavigateTo(NextVisiblePage);
        }

        public void MovePrevious()
        {
            NavigateTo(PreviousVisiblePage);
        }

        /// <summary>This method evaluates conditions specified in the wizard to call ConfirmNavigateFrom before we leave a page,
        /// and to call ConfirmNavigateTo,
        /// before the UI navigates to a new page.
        /// </summary>
        protected void NavigateTo(IWizardPage newpage)
        {
            var oldpage = SelectedPage;
            // Nothing is asked or changed when no page is selected or the target is already
            // current; RefreshUi still runs.
            if (oldpage != null && !ReferenceEquals(oldpage, newpage))
            {
                // If the old page refuses to be left or the new page refuses to be entered, the
                // old page stays selected and receives OnNavigationCanceled.
                if (oldpage.ConfirmNavigateFrom())
                {
                    // A null target means no visible page lies in that direction: from the last
                    // page MoveNext closes the overlay and then calls OnWizardComplete, and
                    // MovePrevious from the first page also closes it.
                    if (newpage == null)
                    {
                        Close(this);
                        OnWizardComplete();
                    }
                    else if (newpage.ConfirmNavigateTo())
                        SelectedPage = newpage;
                    else
                        oldpage.OnNavigationCanceled();
                }
                else
                    oldpage.OnNavigationCanceled();
            }
            RefreshUi();
        }

        public IWizardPage FirstVisiblePage
        {
            get
            {
                // Steps are searched in order, and the first step with a visible page wins; the
                // result is null when no step has one.
                foreach (WizardStep step in Steps)
                {
                    var page = step.FirstVisiblePage;
                    if (page != null)
                        return page;
                }
                return null;
            }
        }

        public IWizardPage NextVisiblePage
        {
            get
            {
                var step = Steps.SelectedItem;
                if (step == null) return null;
                // Example: on the last visible page of step 1, the step has no next page, so the
                // first visible page of the next visible step is returned, or null if there is no
                // such step.
                var pg = step.NextVisiblePage;
                if (pg != null) return pg;

                step = Steps.NextVisibleStep;
                if (step == null) return null;
                return step.FirstVisiblePage;
            }
        }

        public IWizardPage PreviousVisiblePage
        {
            get
            {
                var step = Steps.SelectedItem;
                if (step == null) return null;
                var pg = step.PreviousVisiblePage;
                if (pg != null) return pg;

                step = Steps.PreviousVisibleStep;
                if (step == null) return null;
                // Going back across a step boundary lands on the previous step's last visible
                // page, not its first.
                return step.LastVisiblePage;
            }
        }

        public IEnumerable<ButtonItem> AddButtons
        {
            get
            {
                var selectedPage = SelectedPage;
                return selectedPage == null ? null : selectedPage.AddButtons;
            }
        }

        public string NextButtonLabel
        {
            get
            {
                var page = SelectedPage;
                // Falls back to Next_LT when no page is selected or the page returns null.
                return (page == null ? null : page.NextButtonLabel) ?? "Next_LT";
            }
        }

        private string _CancelButtonLabel;
        public string CancelButtonLabel
        {
            get
            {
                return _CancelButtonLabel;
            }
            set
            {
                _CancelButtonLabel = value;
                OnPropertyChanged("CancelButtonLabel");
            }
        }

        public bool WasCanceled { get; set; }

        public ICommand CancelCmd
        {
            get
            {
                return new RelayCommand(o =>
                {
                    // A page can veto the cancel through ConfirmCancel; WasCanceled is set before
                    // Close, so it is already true when the overlay closes.
                    if (SelectedPage == null || SelectedPage.ConfirmCancel())
                    {
                        WasCanceled = true;
                        Close(this);
                    }
                });
            }
        }

        public override bool ConfirmExit()
        {
            var page = SelectedPage;
            // With no page selected, exit is allowed; otherwise the page decides.
            return (page == null) ? true : page.ConfirmExit();
        }

        private bool _IsGrayed;

        public bool IsGrayed
        {
            get { return _IsGrayed; }
            set
            {
                _IsGrayed = value;
                OnPropertyChanged("IsGrayed");
            }
        }

        /// <summary>
        /// After configuration has occurred, this runs the default action for each page.
        /// </summary>
        public void RunSilent()
        {
            foreach (WizardStep step in Steps)
            {
                // Hidden steps are skipped, and visible ones run in collection order.
                if (step.IsVisible)
                    step.RunSilent();
            }
        }

        protected virtual void OnWizardComplete() { }

        #endregion
    }
}
