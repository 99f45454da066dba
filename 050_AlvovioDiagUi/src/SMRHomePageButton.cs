namespace Alvovio.Diag.Ui
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Security.Permissions;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Framework.Win.SMR;
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Smr;
    using Alvovio.Diag.Tables;
    using Alvovio.Diag.Framework.Language;

    /// <summary>
    /// Interface to access common SMR information
    /// </summary>
    [Localize]
    public abstract class SMRHomePageButton : NotifyPropertyChanged
    {
        /// <summary>
        /// Gets a value that defines whether
        /// this button has a check box
        /// </summary>
        public abstract bool HasCheckBox { get; }

        /// <summary>
        /// Gets a value that defines whether
        /// this button's check box is enabled.
        /// It is an optional method. The derived class
        /// could implement it to change the action 
        /// by the default
        /// </summary>
        public virtual bool IsCheckBoxEnabled
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Gets or sets a value that defines whether
        /// the checkbox is checked
        /// </summary>
         public abstract bool IsCheckBoxChecked { get; set; }

        /// <summary>
        /// Gets the tooltip text for the checkbox
        /// It is an optional method. The derived class
        /// could implement it to change the action 
        /// by the default
        /// </summary>
        public virtual string CheckBoxToolTip
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// OnCheckBoxUpdated event
        /// </summary>
        public event EventHandler CheckBoxUpdated;

        /// <summary>
        /// Gets or sets the ViewModel
        /// </summary>
        public ViewModel ViewModel { get; private set; }

        /// <summary>
        /// Gets or sets the checkbox text number 1, which is suffixed
        /// before checkbox's checked state.
        /// </summary>
        public LtString CheckBoxText1 { get; set; }

        /// <summary>
        /// Gets or sets the checkbox text number 2, which is appended
        /// after checkbox's checked state.
        /// </summary>
        public LtString CheckBoxText2 { get; set; }

        /// <summary>
        /// Gets or sets the information text
        /// </summary>
        public LtString Info { get; set; }

        /// <summary>
        /// Gets or sets the button title.
        /// SMR Home will display the image at the
        /// middle then text will be displayed at the bottom of it.
        /// </summary>
        public LtString Title { get; set; }

        /// <summary>
        /// Gets the Image source for the button. The source points
        /// to the SMR image to display. The source must exists in the
        /// :/Resources/Res/Image/ directory.
        /// For example "Smr_Files.png" will refer to
        /// :/Resources/Res/Image/Smr_Files.png
        /// </summary>
        public abstract string ImageSource { get; }

        /// <summary>
        /// Gets the List of SmrItems. This is necessary if the items 
        /// needs to be displayed with special control (such as in SMR Settings)
        /// </summary>
        public virtual List<SmrItem> DisplayList 
        { 
            get
            {
                // A new empty list on every read; overrides supply real items.
                return new List<SmrItem>();
            }
        }

        /// <summary>
        /// Gets or sets SmrItemFilters
        /// </summary>
        public SmrItemFilters SmrItemFilters { get; set; }

        /// <summary>
        /// Null when the single-argument constructor was used; SmrItemFilters is also left null in
        /// that case.
        /// </summary>
        public Alvovio.Diag.Smr.SmrScan SmrScan { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="viewModel">The pointer to the ViewModel</param>
        public SMRHomePageButton(ViewModel viewModel)
        {
            this.ViewModel = viewModel;
        }

        public SMRHomePageButton(ViewModel viewModel, Alvovio.Diag.Smr.SmrScan smrScan)
            : this (viewModel)
        {
            this.SmrScan = smrScan;
            // Only this constructor creates filters, and SetFilterCounts depends on them.
            this.SmrItemFilters = new SmrItemFilters();
        }

        /// <summary>
        /// Handles OnCheckBoxUpdated event
        /// </summary>
        public void OnCheckBoxUpdated()
        {
            if (this.CheckBoxUpdated != null)
            {
                this.CheckBoxUpdated(this, null);
            }
        }

        /// <summary>
        /// Invoked when data is available for displaying,
        /// translations are read from the database, and translations
        /// need to be displayed.
        /// </summary>
        public void SetInitialTranslation()
        {
            string iso = App.Current.Iso;
            using (DbLang dbLang = App.Current.OpenDbLang(TranslationContext.DiagEngine))
            {
                // All four texts must be non-null before this runs, or it throws.
                this.CheckBoxText1.SetTranslation(iso, dbLang);
                this.CheckBoxText2.SetTranslation(iso, dbLang);
                this.Info.SetTranslation(iso, dbLang);
                this.Title.SetTranslation(iso, dbLang);
            }
        }

        /// <summary>
        /// The action that take place image is clicked
        /// </summary>
        public abstract void Clicked();

        /// <summary>
        /// The action that take place when the close icon is clicked
        /// </summary>
        public abstract void CloseButton();

        public enum Page
        {
            Home = 0,
            ScanForRisk, 
            History,
            Settings
        }

        protected void CreateSmr()
        {
            // A missing scan is skipped silently.
            if (this.SmrScan == null)
            {
                return;
            }

            // A reboot is enabled only when CreateSmr reports success.
            if (this.SmrScan.CreateSmr(App.Current.MachineId))
            {
                AppUi.Current.EnableReboot(AppUi.RebootType.SpeRootKit, true);
            }
        }

        /// <summary>
        /// Requires SmrScan to be non-null. Returns false only when a rootkit scan is set and the
        /// user answers No.
        /// </summary>
        protected bool IsScanOk()
        {
            if (this.SmrScan.IsScanRootKit)
            {
                if (LtMessageBox.Show(LtString.Format("SMRPage_IsScanRootKit_LT", System.Environment.NewLine), "SMRPage_SYVENORPowerEraser_LT", MessageBoxButtons.YesNo) == DialogResult.No)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Requires SmrScan and SmrItemFilters to be non-null.
        /// </summary>
        public void SetFilterCounts()
        {
            if (SmrScan.SmrProgramList == null)
            {
                return;
            }

            this.SmrItemFilters.ResetFilterCounts();

            foreach (SmrProgram sp in SmrScan.SmrProgramList)
            {
                // The status comes from LpaData rather than from the raw SmrProgram fields.
                SmrItemFilters.AddFilterCounts(sp.Type, LpaData.GetProgramStatus(sp));
            }
        }
    }
}
