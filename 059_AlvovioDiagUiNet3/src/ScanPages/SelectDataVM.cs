/*
 * Drives the page where the user picks which scanned products get debug logging, chooses
 * multi-instance or single-instance logging, and sets a debug timer. On load it makes sure a data
 * collection type is set, rebuilds ScanDialog.DebuggableProducts from the checked scan products,
 * subscribes to that collection's ItemChanged, and may skip ahead on its own. On unload it removes
 * the subscription. Every change to the debuggable list goes through UpdateDebugUi, which raises
 * change notifications for properties that are recomputed on each read. On navigating away, the
 * timer minutes (or 0) are written to the database.
 */
using Alvovio.Diag.Framework;
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Alvovio.Diag.Ui.Net3.ScanPages;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework.Language;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Alvovio.Help.UI;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    [Localize]
    public class SelectDataVM : ScanStepPageVM<SelectData>
    {
        const String DebugLoggingVarName = "DebugLoggingMode";
        /// <summary>
        /// Default timer length of 10 minutes; ConfirmNavigateFrom stores it only while
        /// IsTimerVisible is true.
        /// </summary>
        private uint _TimerMinutes = 10;
        /// <summary>
        /// Extra buttons for this page; AddButtons hands them out only when this is the step with
        /// ordinal 1.
        /// </summary>
        private ButtonItem[] _Buttons;
        /// <summary>
        /// Backing fields for the two logging-mode options; InitializeUi sets one of them from the
        /// stored mode.
        /// </summary>
        private bool _isDebugModeMulti;
        private bool _isDebugModeSingle;

        public override bool IsVisible { get { return true; } }

        public SelectDataVM()
            : base()
        {
            // The button reopens product selection and steps back one page, then re-raises
            // AddButtons so the host reads the button set again.
            _Buttons = new ButtonItem[] {
                    new SecondaryButtonItem()
                    {
                        Label = "OtherProductsButton_LT",
                        Command = new RelayCommand(o =>
                        {
                            ScanDialog.ShowSelectProducts();
                            ScanDialog.MovePrevious();
                            OnPropertyChanged("AddButtons");
                        })
                    }
                };

            InitializeUi();
        }

        public void InitializeUi()
        {
            // Any stored mode other than On selects the single-instance option, and that setter
            // then writes SingleInstance back to the settings.
            if (BrileRoProperties.Current.DebugLoggingMode == BrileRoProperties.WppLoggingMode.On)
            {
                IsDebugModeMulti = true;
            }
            else
            {
                IsDebugModeSingle = true;
            }

        }



        public bool IsDebugLoggingEnabled
        {
            get
            {
                // Only in this one display mode does the result depend on the list: true when any
                // debuggable product is checked. Reading IsChecked.Value needs every item's state
                // to be set, and FillDebugProductsList sets each one with a plain bool.
                if (UiProperties.Current.UiProductDisplayMode == ProductBrand.Selsarex)
                {
                    return ScanDialog.DebuggableProducts.TrueForAny(p => p.IsChecked.Value);
                }
                else
                {
                    return false;
                }
            }
        }

        public bool IsDebugModeMulti
        {
            get
            {
                return _isDebugModeMulti;
            }
            set
            {
                _isDebugModeMulti = value;
                OnPropertyChanged("IsDebugModeMulti");
                // Only a true value writes the setting; clearing this option leaves the stored
                // mode unchanged, so the paired option's setter is what records a switch.
                if (value)
                {
                    BrileRoProperties.Current.DebugLoggingMode = BrileRoProperties.WppLoggingMode.On;
                }
            }
        }

        public bool IsDebugModeSingle
        {
            get
            {
                return _isDebugModeSingle;
            }
            set
            {
                _isDebugModeSingle = value;
                OnPropertyChanged("IsDebugModeSingle");
                if (value)
                {
                    BrileRoProperties.Current.DebugLoggingMode = BrileRoProperties.WppLoggingMode.SingleInstance;
                }
            }
        }

        public override IEnumerable<ButtonItem> AddButtons
        {
            get
            {
                // Null on any other step means the page adds no buttons there.
                return Step.Ordinal == 1 ? _Buttons : null;
            }
        }

        public override void RunSilent()
        {
            // Silent runs apply the same default as OnLoaded: with no type chosen yet,
            // scan-and-diagnose is assumed, and an existing choice is kept.
            if (ScanDialog.DataCollectionType == ProductDataCollectionType.None)
            {
                ScanDialog.DataCollectionType = ProductDataCollectionType.ScanAndDiagnose;
            }
        }

        protected override void OnLoaded()
        {
            if (ScanDialog.DataCollectionType == ProductDataCollectionType.None)
            {
                ScanDialog.DataCollectionType = ProductDataCollectionType.ScanAndDiagnose;
            }

            // The list is rebuilt before the handler is attached and before the auto-advance
            // check, so both see the current products.
            FillDebugProductsList();
            ScanDialog.DebuggableProducts.ItemChanged += new EventHandler(DebuggableProducts_ItemChanged);
            OnPropertyChanged("AddButtons");

            // The page is skipped only when the mode was detected automatically, the quick-dialog
            // option is on the command line, and Next is both allowed and enabled.
            if (ScanDialog.IsModeAutoDetected && App.Current.CmdLine.IsCmdLineOption(CmdLineOption.QuickDialog) && IsNextAllowed && IsNextEnabled)
            {
                ScanDialog.MoveNext();
            }
        }

        public override bool ConfirmNavigateFrom()
        {
            using (Db db = App.Current.Sdb.OpenDb())
            {
                // The timer is stored under DEBUGTIMERVALUE for this object: the chosen minutes
                // while the timer is shown, otherwise 0, so a value entered earlier is not kept.
                if (IsTimerVisible)
                {
                    DbVar.Set(db, "DEBUGTIMERVALUE", this.TimerMinutes, new ObjectName(this));
                }
                else
                {
                    DbVar.Set(db, "DEBUGTIMERVALUE", 0u, new ObjectName(this));
                }
            }

            return base.ConfirmNavigateTo();
        }

        private void DebuggableProducts_ItemChanged(object sender, EventArgs e)
        {
            UpdateDebugUi();
        }

        protected override void OnUnloaded()
        {
            // A new delegate for the same method and instance compares equal, so this removes the
            // handler added in OnLoaded.
            ScanDialog.DebuggableProducts.ItemChanged -= new EventHandler(DebuggableProducts_ItemChanged);
        }

        public String DebugLoggingProductListDescription { get { return LtString.Format("DebugLoggingProductListDescription_LT", "Alvovio Diagnostic Tool"); } }

        public bool HasAdvancedDebug
        {
            get
            {
                return ScanDialog.DebuggableProducts.TrueForAny(product => product.Plugin.HasAdvancedDebugOptions);
            }
        }

        public ICollection<ProductItem> DebuggableProducts
        {
            get
            {
                // Each read returns a new list, but the ProductItem objects in it are the same
                // ones the dialog holds.
                return new List<ProductItem>(ScanDialog.DebuggableProducts);
            }
        }

        public bool HasDebuggableProducts
        {
            get { return (DebuggableProducts.Count > 0); }
        }

        public bool IsAdvancedDebugButtonEnabled
        {
            get
            {
                // A null check state counts as checked here, as it does in FillDebugProductsList.
                return ScanDialog.DebuggableProducts.TrueForAny(product => (product.IsChecked ?? true) && product.Plugin.HasAdvancedDebugOptions);
            }
        }

        public uint TimerMinutes
        {
            get
            {
                return _TimerMinutes;
            }
            set
            {
                _TimerMinutes = value;
                OnPropertyChanged("TimerMinutes");
            }
        }

        public bool IsTimerVisible
        {
            get
            {
                // The display-mode test is the same for every product, so in that mode the timer
                // is always hidden. Otherwise the timer is shown when any checked or indeterminate
                // product has advanced options and its enabled settings need no reboot.
                bool TimerVisible = ScanDialog.DebuggableProducts.TrueForAny(product =>
                   (product.IsChecked ?? true) &&
                    product.Plugin.HasAdvancedDebugOptions &&
                    !product.EnabledDebugSettings.RequiresReboot &&
                    UiProperties.Current.UiProductDisplayMode != ProductBrand.Selsarex);

                return TimerVisible;
            }
        }

        private void FillDebugProductsList()
        {
            // The list is rebuilt from scratch on each load, so earlier check states and settings
            // in it are lost.
            ScanDialog.DebuggableProducts.Clear();

            foreach (var product in ScanDialog.ScanProducts)
            {
                // Scan products that are checked or indeterminate and support debug logging are
                // taken. Each new item starts checked only for the brand tested above, so for
                // other brands the user must opt in.
                if ((product.IsChecked ?? true) && product.Plugin.HasDebugLogging)
                {
                    ScanDialog.DebuggableProducts.Add(new ProductItem(product.Plugin)
                    {
                        IsChecked = product.Plugin.Brand == ProductBrand.Selsarex
                    });
                }
            }

            UpdateDebugUi();
        }

        /// <summary>
        /// Raises every property derived from the debuggable list; none of them is cached, so
        /// bindings recompute them when they read again.
        /// </summary>
        private void UpdateDebugUi()
        {
            OnPropertyChanged("HasDebuggableProducts");
            OnPropertyChanged("HasAdvancedDebug");
            OnPropertyChanged("IsAdvancedDebugButtonEnabled");
            OnPropertyChanged("DebuggableProducts");
            OnPropertyChanged("IsTimerVisible");
            OnPropertyChanged("IsDebugLoggingEnabled");

        }

        public ICommand AdvDebugCmd
        {
            get
            {
                // Each read of the property builds a new command.
                return new RelayCommand(o =>
                {
                    try
                    {
                        // The dialog stays grayed while the modal options window is open, and the
                        // finally block clears it even if the window throws.
                        ScanDialog.IsGrayed = true;
                        // The options dialog and SaveTo each get a new list, but the items inside
                        // are shared, so changes SaveTo makes to the items themselves reach the
                        // dialog's collection.
                        var opts = new AdvDebugOptsVM(DebuggableProducts);
                        if (opts.ShowDialog() == true)
                        {
                            opts.SaveTo(DebuggableProducts);
                            UpdateDebugUi();
                        }
                    }
                    finally
                    {
                        ScanDialog.IsGrayed = false;
                    }
                });
            }
        }

    }
}
