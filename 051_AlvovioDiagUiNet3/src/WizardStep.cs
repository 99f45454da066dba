using System.ComponentModel;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// One step of a wizard overlay (WizardOverlayVM.Steps): a title and its pages. The step is
    /// visible while it has a visible page; the Next/Previous/First/LastVisiblePage properties
    /// walk the visible pages around the selected one.
    /// </summary>
    public class WizardStep : SelectableItem
    {
        private readonly WizardPageCollection _Pages = new WizardPageCollection();
        private string _Title;
        private int _Ordinal;

        public WizardStep(WizardOverlayVM wizard)
        {
            Wizard = wizard;
            _Pages.PropertyChanged += Pages_PropertyChanged;
        }

        public WizardOverlayVM Wizard { get; private set; }

        public string Title
        {
            get { return _Title; }
            set { _Title = value; OnPropertyChanged("Title"); }
        }

        /// <summary>
        /// Number among the visible steps, counted from 1 by WizardStepCollection.
        /// </summary>
        public int Ordinal
        {
            get { return _Ordinal; }
            set { _Ordinal = value; OnPropertyChanged("Ordinal"); }
        }

        public WizardPageCollection Pages { get { return _Pages; } }

        public IWizardPage SelectedPage
        {
            get { return _Pages.SelectedItem; }
            set { _Pages.SelectedItem = value; }
        }

        /// <summary>
        /// Adds the page to this step; the step becomes the page's Step.
        /// </summary>
        public void AddPage(IWizardPage page)
        {
            page.Step = this;
            page.PropertyChanged += Page_PropertyChanged;
            _Pages.Add(page);
            OnVisibilityChanged();
        }

        public int CountVisiblePages
        {
            get
            {
                int count = 0;
                foreach (var page in _Pages)
                {
                    if (page.IsVisible) ++count;
                }
                return count;
            }
        }

        public bool IsVisible { get { return CountVisiblePages > 0; } }

        public IWizardPage FirstVisiblePage
        {
            get
            {
                foreach (var page in _Pages)
                {
                    if (page.IsVisible) return page;
                }
                return null;
            }
        }

        public IWizardPage LastVisiblePage
        {
            get
            {
                IWizardPage last = null;
                foreach (var page in _Pages)
                {
                    if (page.IsVisible) last = page;
                }
                return last;
            }
        }

        /// <summary>
        /// The first visible page after the selected one; with no page selected, the first
        /// visible page.
        /// </summary>
        public IWizardPage NextVisiblePage
        {
            get
            {
                bool foundCurrent = SelectedPage == null;
                foreach (var page in _Pages)
                {
                    if (foundCurrent && page.IsVisible) return page;
                    if (ReferenceEquals(page, SelectedPage)) foundCurrent = true;
                }
                return null;
            }
        }

        /// <summary>
        /// The last visible page before the selected one.
        /// </summary>
        public IWizardPage PreviousVisiblePage
        {
            get
            {
                IWizardPage prev = null;
                foreach (var page in _Pages)
                {
                    if (ReferenceEquals(page, SelectedPage)) return prev;
                    if (page.IsVisible) prev = page;
                }
                return null;
            }
        }

        /// <summary>
        /// Runs the default action of each visible page.
        /// </summary>
        public void RunSilent()
        {
            foreach (var page in _Pages)
            {
                if (page.IsVisible) page.RunSilent();
            }
        }

        void Pages_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedItem") OnPropertyChanged("SelectedPage");
        }

        void Page_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsVisible") OnVisibilityChanged();
        }

        void OnVisibilityChanged()
        {
            OnPropertyChanged("CountVisiblePages");
            OnPropertyChanged("IsVisible");
        }
    }
}
