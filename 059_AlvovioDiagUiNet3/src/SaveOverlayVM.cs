/*
 * Runs the save overlay, which shows a SaveVM page or, after ShowSfdcUpload, an AttachToCaseVM
 * page on top of it. CurrentVM picks the attach page when one is set and the save page otherwise,
 * and SaveControl and AddButtons follow that choice. Setting AttachVM raises the change that the
 * DependsOn attributes connect to those properties. Cancel asks the current page to confirm, then
 * sets WasCanceled and closes the overlay.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using System.Windows.Input;
using Alvovio.Diag.Ui.Net3.ScanPages;

namespace Alvovio.Diag.Ui.Net3
{
    public class SaveOverlayVM : OverlayViewModel<SaveOverlay>
    {
        public SaveOverlayVM()
        {
            // The save page gets a back-reference so it can close the overlay or open the upload
            // page.
            SaveVM = new SaveVM()
            {
                Overlay = this
            };
        }

        [DependsOn("AttachVM")]
        public System.Windows.Controls.Control SaveControl
        {
            get { return CurrentVM == null ? null : CurrentVM.Control as System.Windows.Controls.Control; }
        }

        private string _CancelButtonLabel = "Cancel_LT";
        public string CancelButtonLabel
        {
            get { return _CancelButtonLabel; }
            set
            {
                _CancelButtonLabel = value;
                OnPropertyChanged("CancelButtonLabel");
            }
        }

        public SaveVM SaveVM { get; private set; }

        ScanPages.AttachToCaseVM _AttachVM;
        public ScanPages.AttachToCaseVM AttachVM
        {
            get { return _AttachVM; }
            set
            {
                _AttachVM = value;
                OnPropertyChanged("AttachVM");
            }
        }

        public IWizardPage CurrentVM
        {
            // The attach page wins while it exists; clearing AttachVM falls back to the save page.
            get { return AttachVM as IWizardPage ?? (IWizardPage)SaveVM; }
        }

        [DependsOn("AttachVM")]
        public IEnumerable<ButtonItem> AddButtons
        {
            get
            {
                return (AttachVM != null) ? AttachVM.AddButtons : ((SaveVM != null) ? SaveVM.AddButtons : null);
            }
        } 

        public bool WasCanceled { get; set; }
        public ICommand CancelCmd
        {
            get
            {
                // A new command is built on every get; it closes only if the current page agrees
                // to cancel.
                return new RelayCommand(o =>
                {
                    if (CurrentVM == null || CurrentVM.ConfirmCancel())
                    {
                        WasCanceled = true;
                        Close(this);
                    }
                });
            }
        }

        public override bool ConfirmExit()
        {
            // Without a save page there is nothing to confirm, so exit is allowed.
            return (SaveVM == null) || SaveVM.ConfirmExit();
        }

        private bool _IsGrayed;
        public bool IsGrayed
        {
            get
            {
                return _IsGrayed;
            }
            set
            {
                _IsGrayed = value;
                OnPropertyChanged("IsGrayed");
            }
        }

        public void UpdateCase()
        {
            if (SaveVM != null)
                SaveVM.UpdateCase();
        }

        internal void ShowSfdcUpload()
        {
            AttachVM = new ScanPages.AttachToCaseVM()
            {
                Overlay = this,
            };
        }

        internal void CloseSfdcUpload()
        {
            // Clearing the attach page returns the overlay to the save page through CurrentVM's
            // fallback.
            AttachVM = null;
        }

        /// <summary>A page ends the save: the overlay closes.</summary>
        public void Close(ViewModel page)
        {
            // The page argument is ignored; the overlay always closes itself.
            base.Close(this);
        }

        internal void RefreshUi()
        {
            // Called by the attach page when its button set changes.
            OnPropertyChanged("AddButtons");
        }
    }
}
