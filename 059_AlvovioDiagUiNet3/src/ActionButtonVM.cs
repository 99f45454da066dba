/*
 * Backs an action button with bindable state: a translated title and description, an optional
 * tutorial link, context menu items, and enabled and visible flags. IsVisible masks the shared
 * UiProperties display mode with the button's brand, and it is re-announced whenever any
 * UiProperties property changes. ContextMenuOpen starts a background worker that only waits, then
 * sets IsContextMenuVisible when the worker completes; ContextMenuClosed clears it. Subclasses
 * supply the click action, which WasClicked forwards to.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.UI;

namespace Alvovio.Diag.Ui.Net3
{
    [Alvovio.Diag.Framework.Language.Localize]
    public abstract class ActionButtonVM : NotifyPropertyChanged
    {
        /// <summary>
        /// Created on the first ContextMenuOpen and reused for later opens.
        /// </summary>
        BackgroundWorker BwOpenContextMenu;
        protected abstract bool IsReportDisplayed { get; }
        public abstract void Clicked(string arg = null);
        public LtString Title { get; protected set; }
        public LtString TutorialToolTip { get; set; }
        public string TutorialCEDID { get; set; }
        public Visibility ShowTutorialLink 
        {
            get
            {
                // The constructor starts TutorialCEDID as empty, so the link stays collapsed until
                // a non-empty id is assigned.
                return !TutorialCEDID.ToString().Equals(string.Empty) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }
        public LtString Description { get; protected set; }
        public List<ActionButtonMenuItem> ContextItems  { get; set; }

        public bool IsContextMenuVisible { get; set; }      

        bool _IsEnabled = true;
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                _IsEnabled = value; 
                OnPropertyChanged("IsEnabled");
                // ImageSource is announced here too, so bindings to it refresh whenever the
                // enabled state changes.
                OnPropertyChanged("ImageSource");
            }
        }

        ProductBrand _Brand = ProductBrand.All;
        public ProductBrand Brand
        {
            get { return _Brand; }
            set
            {
                _Brand = value;
                OnPropertyChanged("Brand");
            }
        }
        [DependsOn("Brand")]
        public bool IsVisible
        {
            // The button shows only when the display mode and Brand share at least one flag. For
            // example, with Brand Consumer it shows only if the mode includes the Consumer bit.
            get { return (UiProperties.Current.UiProductDisplayMode & Brand) != 0; }
        }

        public ActionButtonVM(string title, string description)
        {
            Title = title;
            Description = description;
            IsContextMenuVisible = false;
            ContextItems = new List<ActionButtonMenuItem>();
            // Any change on the shared UiProperties instance re-raises IsVisible through
            // Current_PropertyChanged.
            UiProperties.Current.PropertyChanged += Current_PropertyChanged;
            TutorialToolTip = string.Empty;
            TutorialCEDID = string.Empty;
        }

        void Current_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged("IsVisible");
        }

        internal void WasClicked(string arg = null)
        {
            Clicked(arg);
        }

        /// <summary>
        /// Opens the menu about 100 ms later on completion. Calling this again while the worker is
        /// busy does nothing, as the pending open still completes.
        /// </summary>
        protected void ContextMenuOpen()
        {
            if (BwOpenContextMenu == null)
            {
                BwOpenContextMenu = new BackgroundWorker();
                BwOpenContextMenu.DoWork += _Bw_DoWork;
                BwOpenContextMenu.RunWorkerCompleted += _Bw_RunWorkerCompleted;
            }
            if (!BwOpenContextMenu.IsBusy)
                BwOpenContextMenu.RunWorkerAsync();
        }

        /// <summary>
        /// BackgroundWorker raises completion on the thread that started it when that thread has a
        /// synchronization context, such as the WPF UI thread, so the property change is raised
        /// there.
        /// </summary>
        void _Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            SetContextMenu(true);
        }

        void _Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            Thread.Sleep(100);
        }

        internal void ContextMenuClosed()
        {
            SetContextMenu(false);
        }

        void SetContextMenu(bool isVisible)
        {
            IsContextMenuVisible = isVisible;
            // IsContextMenuVisible is an auto-property, so its change has to be announced by hand.
            OnPropertyChanged("IsContextMenuVisible");
        }
    }
}
