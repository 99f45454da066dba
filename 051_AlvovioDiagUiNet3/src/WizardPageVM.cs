using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Base for a single wizard page; the wizard reads the virtual flags below to decide which
    /// buttons show and whether navigation is allowed.
    /// </summary>
    public abstract class WizardPageVM<T> : UserControlViewModel<T>, IWizardPage where T : System.Windows.Controls.UserControl
    {
        public abstract bool IsVisible { get; }

        /// <summary>
        /// Show and Hide change whether the page is visible; a page whose IsVisible is fixed keeps it.
        /// </summary>
        public virtual void Show() { }
        public virtual void Hide() { }

        public WizardPageVM() { }
        public WizardPageVM(WizardStep step)
        {
            this.Step = step;
        }
        public WizardPageVM(T page): base(page) { }

        private bool _IsSelected;
        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                // Selection state and the Selected/Deselected events go through SelectableItem so
                // pages behave like any other selectable item.
                SelectableItem.SetSelected(this, value, ref _IsSelected, Selected, Deselected);
            }
        }

        public event EventHandler Selected;
        public event EventHandler Deselected;

        public virtual WizardStep Step { get; set; }

        /// <summary>
        /// Null until Step is set, so a page built with the parameterless or page-only constructor
        /// has no wizard to navigate.
        /// </summary>
        public WizardOverlayVM Wizard { get { return (Step == null) ? null : Step.Wizard; } }
        public int Ordinal { get; set; }
        public virtual bool IsBackAllowed { get { return true; } }

        public virtual bool IsNextAllowed { get { return true; } }
        public virtual bool IsNextEnabled { get { return true; } }
        public virtual bool IsCancelShown { get { return true; } }
        public virtual bool IsRebootShown { get { return false; } }

        /// <summary>
        /// Returning null here still shows the default Next label, because the wizard falls back to
        /// it.
        /// </summary>
        public virtual string NextButtonLabel { get { return "Next_LT"; } }
        /// <summary>
        /// Null means the page adds no extra buttons.
        /// </summary>
        public virtual IEnumerable<ButtonItem> AddButtons { get { return null; } }

        public virtual bool ConfirmNavigateTo() { return true; }
        public virtual bool ConfirmNavigateFrom() { return true; }

        /// <summary>
        /// Called if ConfirmNavigateTo or ConfirmNavigateFrom returns false, meaning that the current page was not
        /// left. If anything needs to be changed on the UI because of the rejected navigation, this is the place to
        /// do.
        /// </summary>
        public virtual void OnNavigationCanceled(){}

        /// <summary>
        /// Runs the page's default action with no user input; the wizard calls this only for
        /// visible steps.
        /// </summary>
        public virtual void RunSilent() { }

        public virtual bool ConfirmCancel() { return true; }
        public virtual bool ConfirmExit() { return true; }

        /// <summary>
        /// Uses the Application.Current.MainWindow to close the window. This way we can share the wizard class between the
        /// stand-alone tool and the main app.
        /// </summary>
        protected void ExitApp()
        {
            // MainWindow can be null; shutting down the application is then the only way out.
            var mw = Application.Current.MainWindow;
            if (mw != null)
                mw.Close();
            else
                AppUi.Current.Shutdown();
        }
    }
}
