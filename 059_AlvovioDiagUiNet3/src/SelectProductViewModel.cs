/*
 * Runs the wizard page where the user picks which installed products to scan and sets a debug
 * level for each, shown as a grid. When the page loads, FillGrid wraps each installed product as a
 * WizProduct in a binding list and records each plugin's current debug settings. Edits in the grid
 * then change the wizard's working debug settings through the combo-box handlers. When Next is
 * pressed, IsNextPageOk runs the debug actions and adds or removes a Debug page after this one.
 * EnableScans reads the same product list, so it needs FillGrid to have run first.
 */
using System;
using System.Windows.Forms;
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Help.Database;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Ui.Net3
{
    [Localize]
    class SelectProductViewModel : WizPageViewModel <SelectProduct>
    {
        /// <summary>
        /// Records whether this page has inserted a Debug page right after itself, so the page is
        /// added only once and can be removed later.
        /// </summary>
        bool _HaveAddedDebug = false;
        DataGridView _DataGridView;
        /// <summary>
        /// Rows of the grid. DropDownClosed and EditingControlShowing index this list by the grid's
        /// row index.
        /// </summary>
        SortableBindingList <WizProduct> _InstalledProduct;

        public override string DisplayName
        {
            get
            {
                return LtStringEx.Translate
                (
                    "SelectProductViewModel_DisplayName_LT"
                );
            }
        }

        public override bool IsBackEnabled
        {
            get
            {
                return false;
            }
        }

        public override string Title
        {
            get
            {
                return LtStringEx.Translate
                (
                    "SelectProductViewModel_Title_LT"
                );
            }
        }
      
        public override SdScrollBarVisibility HorizontalScrollBar
        {
            get
            {
                return SdScrollBarVisibility.Auto;
            }
        }

        /// <summary>
        /// Starts true. ScanRowChanged clears it when no product is checked.
        /// </summary>
        private bool _IsNextEnabled = true;
        public override bool IsNextEnabled
        {
            get
            {
                return _IsNextEnabled;
            }
        }

        /// <summary>
        /// This getter has side effects: the wizard's page list can change each time it is read,
        /// and it always returns true.
        /// </summary>
        public override bool IsNextPageOk
        {
            get
            {
                // On the pass after a reboot a Debug page is inserted after the current page
                // without checking _HaveAddedDebug, so each read adds one more.
                if ( AppUi.Current.RebootState == AppUi.RebootType.DiagAfter )
                {
                    Wiz.AddPage ( new DebugViewModel(),  Wiz.CurrentIndex + 1 );
                    WizUi.DisplayWizPages ();
                }
                else if ( IsAnyDebug () )
                {
                    Wiz.EnableDebug ();
                    // A result of NotRun disables debug and exits the wizard. Failed or Cancelled
                    // disable debug, show the action wizard again with false, then exit. Completed
                    // lets the page continue.
                    if ( Wiz.DebugActionsToExecute() )
                    {
                        var debugActionWiz = new DebugActionsWizViewModel
                        (
                            Wiz.WorkingDebugSettings, true
                        );
                        debugActionWiz.ShowDialog ();
                        switch( debugActionWiz.State )
                        {
                            case DebugActionsWizViewModel.DebugActionState.NotRun:
                                Wiz.DisableDebug();
                                Wiz.Exit ();
                                break;

                            case DebugActionsWizViewModel.DebugActionState.Failed:
                            case DebugActionsWizViewModel.DebugActionState.Cancelled:
                                // The debug arrangement failed either at the wiz or second pass level
                                // so we disable debug.
                                Wiz.DisableDebug();
                                var cancelWiz = new DebugActionsWizViewModel
                                (
                                    Wiz.WorkingDebugSettings, false
                                );
                                cancelWiz.ShowDialog ();
                                Wiz.Exit( );
                                break;

                            case DebugActionsWizViewModel.DebugActionState.Completed:
                                // Nothing to do.
                                break;
                        }
                    }
                    // The Debug page is inserted only once while debug stays on, even if the user
                    // comes back and presses Next again.
                    if ( !_HaveAddedDebug )
                    {
                        _HaveAddedDebug = true;
                        Wiz.AddPage ( new DebugViewModel(),  Wiz.CurrentIndex + 1 );
                        WizUi.DisplayWizPages ();
                    }
                }
                else if ( _HaveAddedDebug )
                {
                    _HaveAddedDebug = false;
                    Wiz.RemovePage ( Wiz.CurrentIndex + 1 );
                    WizUi.DisplayWizPages ();
                }

                return true;
            }
        }

        internal SelectProductViewModel ()
        {
            this.Loaded += SelectProductViewModel_Loaded;
        }

        /// <summary>
        /// For each checked product, the product's scan extension decides whether its standard
        /// scans are turned on; with no extension they are always turned on. For example, an
        /// extension whose EnableScans returns false leaves that product's scans off even though
        /// its box is checked. The custom file collector is turned on only when its script loads.
        /// </summary>
        public void EnableScans ()
        {
            using ( Db db = App.Current.Sdb.OpenDb() )
            {
                foreach ( WizProduct product in _InstalledProduct )
                {
                    if ( product.IsChecked )
                    {
                        bool enable = true;
                        var scanUiExt = FindScanUiExt ( product.ShortName );
                        if ( scanUiExt != null )
                        {
                            enable = scanUiExt.EnableScans ( db );
                        }

                        if ( enable )
                        {
                            SdProdScan.EnableProductScans
                            ( 
                                db, 
                                ProdScan.CategoryType.Standard, 
                                product.ShortName 
                            );
                        }
                    }
                }
            }
            if ( CustomFileItem.LoadCustomFileScript() )
            {
                CustomFileItem.EnableCollector();
            }
        }

        private void SelectProductViewModel_Loaded 
        (
            object sender, 
            object eventArgs
        )
        {   
            // On the pass after a reboot the list is refilled but never bound to the grid, because
            // the page is skipped straight away.
            if ( AppUi.Current.RebootState == AppUi.RebootType.DiagAfter )
            {
                FillGrid ();
                // If we are in second pass, next button is the
                // only valid option so click it for the user.
                Wiz.NextButton ();
            }
            else 
            {
                if ( _DataGridView == null )
                {
                    _DataGridView = ( Control as SelectProduct ).DgvDisplay;
                }

                // Columns are built and bound only the first time, so showing the page again does
                // not add duplicate columns or reset the user's choices.
                if ( _DataGridView.DataSource == null )
                {
                    CreateGridColumns ();
                    FillGrid ();
                    _DataGridView.DataSource = _InstalledProduct;
                }
            }
        }

        private void CreateGridColumns ()
        {
            // With auto-generation off, only these three columns show. The check box must be added
            // first because CellContentClick and the row code read it as column 0.
            _DataGridView.AutoGenerateColumns = false;
            // Scan
            DataGridViewCheckBoxColumn checkBoxColumn = new DataGridViewCheckBoxColumn ();
            checkBoxColumn.DataPropertyName = "IsChecked";
            checkBoxColumn.HeaderText = LtStringEx.Translate ( "Scan_LT" );
            checkBoxColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            checkBoxColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.ColumnHeader;
            _DataGridView.Columns.Add ( checkBoxColumn );
            // Debug
            DataGridViewComboBoxColumn debugColumn = new DataGridViewComboBoxColumn ();
            // The combo column writes the chosen item's Name into WizProduct.DebugStr, because
            // Name is both its display and its value member.
            debugColumn.DataPropertyName = "DebugStr";
            debugColumn.HeaderText = LtStringEx.Translate ( "Debug_Col_LT" );
            debugColumn.DataSource = ProdDebug.Create();
            debugColumn.DisplayMember = "Name";
            debugColumn.ValueMember = "Name";
            debugColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            debugColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.DisplayedCells;
            _DataGridView.Columns.Add ( debugColumn );
            // Product
            DataGridViewTextBoxColumn productColumn = new DataGridViewTextBoxColumn ();
            productColumn.DataPropertyName = "DisplayName";
            productColumn.HeaderText = LtStringEx.Translate ( "Product_Col_LT" );
            productColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            productColumn.ReadOnly = true;
            productColumn.SortMode = DataGridViewColumnSortMode.Automatic;
            _DataGridView.Columns.Add ( productColumn );
        }

        /// <summary>
        /// Each call builds a new list, and every installed product starts checked, whatever its
        /// own IsChecked value is.
        /// </summary>
        private void FillGrid ()
        {   
            _InstalledProduct = new SortableBindingList <WizProduct> ();
            WizProduct wizProduct;
            using ( DbLang dbLang = App.Current.Sdb.OpenDbLang () )
            {
                foreach ( Product product in AppUi.Current.InstalledProductList )
                {
                    wizProduct = new WizProduct ( product );
                    wizProduct.IsChecked = true;
                    wizProduct.SetTranslation ( dbLang, App.Current.Iso );
                    _InstalledProduct.Add ( wizProduct ); 
                }
            }

            // The current debug settings of each product that has a plugin are saved as the
            // previous settings, keyed by short name. DropDownClosed clones these when a product
            // first gets working settings. Null settings are skipped.
            IProductPlugin scanProduct;
            DebugModel debugSettings;
            foreach ( WizProduct product in _InstalledProduct )
            {   if ( App.Current.ProductPlugins.TryGetValue ( product.ShortName, out scanProduct ) )
                {
                    debugSettings = scanProduct.CurrentDebugSettings;
                    if ( debugSettings != null )
                    {
                        Wiz.PreviousDebugSettings [ product.ShortName ] = debugSettings;
                    }
                }
            }
        }

        internal void CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView dataGridView = sender as DataGridView;
            // SCAN COLUMN
            if (e.ColumnIndex == 0 )
            {
                // Mark the current scan as checked or unchecked according to the 
                // current value of the checkbox for this row.
                DataGridViewRow row = dataGridView.Rows[e.RowIndex];
                WizProduct wizProduct = row.DataBoundItem as WizProduct;
                // EditedFormattedValue is used because when the content is clicked, the check-box
                // value has not yet been committed to the cell or to the bound item.
                wizProduct.IsChecked = (bool) row.Cells[0].EditedFormattedValue;
                // Since only scan products are in the combo box, we only need to process
                // the one row event.
                ScanRowChanged ();
            }
        }

        // Mark the next button enabled/disabled if any of the check boxes are checked or unchecked.
        private void ScanRowChanged ()
        {
            // Next is enabled if at least one product is checked. With no products, or all of them
            // unchecked, it is disabled. Both the cached flag and the wizard button are updated.
            bool enableNext = false;
            foreach ( WizProduct product in _InstalledProduct )
            {
                if ( product.IsChecked )
                {
                    enableNext = true;
                }
            }

            _IsNextEnabled = enableNext;
            WizButton.Action state = enableNext ? WizButton.Action.Enabled : WizButton.Action.Disabled;
            Wiz.ButtonAction ( WizButton.ButtonType.Next, state );
        }

        internal void EditingControlShowing ( object sender, DataGridViewEditingControlShowingEventArgs e )
        {
            DataGridView dataGridView = sender as DataGridView;
            Type type = dataGridView.CurrentCell.GetType();
            // Only exact combo-box cells are handled here, that is, the debug column.
            if ( type.Equals ( typeof ( DataGridViewComboBoxCell ) ) )
            {
                var comboBox = e.Control as System.Windows.Forms.ComboBox;
                ScanUiExt scanUiExt = FindScanUiExt
                (
                    _InstalledProduct [ dataGridView.CurrentRow.Index ].ShortName
                );
                // A product with no scan extension, or with an extension but no debug extension,
                // gets a list with only the disabled choice.
                if ( scanUiExt == null || scanUiExt.DebugUiExt == null )
                {
                    comboBox.DataSource = SimpleDebug.CreateDisabledOnly ();
                }
                else if ( UiProperties.Current.InstanceCmdLine.IsCmdLineOption
                ( 
                    CmdLineOption.SafeModeAndQuick
                ) )
                {
                    // If safe mode and quick option then do nothing and
                    // ignore the request to edit the debug level.
                }
                else
                {
                    // The grid can reuse the same editing control for many cells, so the handler
                    // is removed before it is added. This keeps one subscription, and one dialog
                    // per close.
                    comboBox.DropDownClosed -= DropDownClosed;
                    comboBox.DropDownClosed += DropDownClosed;
                }
            }
        }

        private void DropDownClosed ( object sender, EventArgs e )
        {
            DataGridViewComboBoxEditingControl comboBox = sender as DataGridViewComboBoxEditingControl;
            ScanUiExt scanUiExt = FindScanUiExt 
            (
                _InstalledProduct [ comboBox.EditingControlRowIndex ].ShortName
            );

            if ( scanUiExt != null && scanUiExt.DebugUiExt != null )
            {
                // The combo's selected index is converted straight to a debug state, so the order
                // of items in the list must match the order of the state values.
                scanUiExt.DebugUiExt.DebugState = 
                (
                    SimpleDebug.StateType
                )
                (
                    SdConvert.ChangeType <SimpleDebug.StateType> 
                    ( 
                        comboBox.SelectedIndex 
                    )
                );

                bool initial;
                DebugModel debugModel;
                initial = false;
                Wiz.WorkingDebugSettings.TryGetValue ( scanUiExt.ShortName, out debugModel );
                // When the product has no working settings yet, they are made by cloning its
                // previous settings and refreshing them from the system. initial marks that this
                // edit made them. If no previous settings exist, debugModel stays null and the
                // Advanced and Default cases do nothing.
                if ( debugModel == null )
                {
                    DebugModel oldModel;
                    if
                    (
                        Wiz.PreviousDebugSettings.TryGetValue 
                        ( 
                            scanUiExt.ShortName, 
                            out oldModel 
                        ) 
                    )
                    {
                        debugModel = oldModel.Clone ();
                        debugModel.ReadFromSystem ();
                        Wiz.WorkingDebugSettings [ scanUiExt.ShortName ] = debugModel;
                        initial = true;
                    }
                }

                switch( scanUiExt.DebugUiExt.DebugState )
                {
                    // ADVANCED DEBUG
                    case SimpleDebug.StateType.Advanced:
                    {
                        if ( debugModel != null )
                        {
                            var uiViewModel = scanUiExt.CreateUiViewModel 
                            ( 
                                debugModel 
                            );
                            var dialog = new AdvDebugViewModel 
                            ( 
                                ( ViewModel ) scanUiExt.UiViewModel
                            );
                            // If the user selects ok keep the current selection so we
                            // can come back and edit it again if we need to.
                            bool? result = dialog.ShowDialog();
                            if 
                            ( 
                                ( result.HasValue && result.Value )
                            )
                            { 
                                // The edited configuration replaces the working settings only when
                                // the dialog returns true. A null or false result counts as
                                // cancel.
                                Wiz.WorkingDebugSettings [ scanUiExt.ShortName ] = uiViewModel.DebugConfig;
                            }
                            else
                            {
                                // If the user clicked cancel we remove the debug settings
                                // that were created for this edit.
                                if ( initial )
                                {
                                    Wiz.WorkingDebugSettings.Remove ( scanUiExt.ShortName );
                                }
                            }
                        }
                        break;
                    }

                    // SIMPLE DEBUG
                    case SimpleDebug.StateType.Default:
                    {
                        if ( debugModel != null )
                        {
                            // Need to check this set to state setting because if it is done
                            // for advanced with a simple it messes the advanced up and overrides
                            // the advanced with defaults.
                            debugModel.DisableDebug ();
                            debugModel.EnableDefaultDebug ();
                        }
                        break;
                    }

                    // DISABLED DEBUG
                    default:
                    {
                        // Any other state, such as Disabled, removes the product's working debug
                        // settings. Removing a key that is not there is not an error.
                        Wiz.WorkingDebugSettings.Remove ( scanUiExt.ShortName );
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Short names are compared without regard to case. Callers treat a null result as meaning
        /// the product has no scan extension.
        /// </summary>
        private ScanUiExt FindScanUiExt ( string shortName )
        {
            return AppUi.Current.ScanUiExtList.Find
            (
                p => p.ShortName.Equals 
                     ( 
                         shortName, 
                         StringComparison.OrdinalIgnoreCase 
                     ) 
            );
        }

        internal void CellToolTipTextNeeded ( DataGridViewCellToolTipTextNeededEventArgs e )
        {
        }

        /// <summary>
        /// Looks at every product in the grid, checked or not, and stops at the first whose debug
        /// extension is set to anything but Disabled. An empty list gives false.
        /// </summary>
        private bool IsAnyDebug ()
        {
            bool foundDebug = false;
            foreach ( WizProduct product in _InstalledProduct  )
            {
                ScanUiExt scanUiExt = FindScanUiExt ( product.ShortName );
                if
                (
                    scanUiExt != null 
                    && scanUiExt.DebugUiExt != null
                    && !scanUiExt.DebugUiExt.DebugState.Equals 
                        ( SimpleDebug.StateType.Disabled )
                )
                {
                    foundDebug = true;
                    break;
                }
            }
            return foundDebug;
        }

        // Show the debug action dialog.
        private bool ShowDebugActionDialog ()
        {
            // Logging start.
            DebugLog.Current.WriteAlways 
            ( 
                DebugLog.EntryType.Error, 
                "Debug Actions to be executed" 
            );

            // Display the debug actions field wiz and get the response.
            var actionResponse = new DebugActionsWizViewModel 
                                ( 
                                    Wiz.WorkingDebugSettings, 
                                    true 
                                );
            // Returns true only when the dialog returns true and every action completed. If the
            // dialog returns true but the actions did not complete, the action wizard is shown
            // again with false, then the wizard is cancelled. Any other dialog result cancels
            // directly.
            if ( actionResponse.ShowDialog () == true )
            {
                // If all the actions completed successfully then
                // proceed to grab the logs.
                if ( actionResponse.State == 
                    DebugActionsWizViewModel.DebugActionState.Completed )
                {
                    return true;
                }
                // Otherwise nothing was done or errors occured so exit.
                var cancelResponse = new DebugActionsWizViewModel 
                                     ( 
                                           Wiz.WorkingDebugSettings,
                                           false
                                     );
                cancelResponse.ShowDialog ();
                Wiz.CancelButton ();
            }
            else
            {
                // If nothing was done or errors occured exit.
                Wiz.CancelButton ();
            }
            return false;
        }
    }
}
