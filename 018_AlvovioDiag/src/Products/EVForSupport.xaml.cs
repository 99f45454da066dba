/*
 * The EVForSupport control restricts its event-days text box to digits. EVForSupportUiExt plugs
 * the EV support options into the scan UI. CreateUi sets the display name and checks the installed
 * EV version in the database to decide whether IMAP is offered. It then builds the view model and
 * registers the extension in ScanUiExtList. UiSettingsSave writes the chosen archive-type flags
 * and the event-days text as product variables. Exceptions in both methods are written to the
 * command log instead of being raised. SetTranslation relies on CreateUi having set _DisplayName
 * first.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Tables;
using System.Text.RegularExpressions;
using System.Windows.Input;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Interaction logic for EVForSupport.xaml
    /// </summary>
    public partial class EVForSupport : UserControl
    {
        #region Constructor
        public EVForSupport()
        {
            InitializeComponent();
        }
        #endregion

        #region Event Handlers
        /// <summary>
        /// Marking the event handled cancels the input, so typing "7" passes while "a" or "-" is
        /// blocked, because the pattern matches any non-digit run.
        /// </summary>
        private void txtEventDays_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            Regex r = new Regex("[^0-9]+");
            e.Handled = r.IsMatch(e.Text);
        }
        #endregion
    }

    public class EVForSupportUiExt : ScanUiExt
    {
        #region Local Declarations

        /// <summary>
        /// Stays null until CreateUi assigns it, and both DisplayName and SetTranslation
        /// dereference it.
        /// </summary>
        private LtString _DisplayName;

        public override string DisplayName
        {
            get { return _DisplayName.Text; }
        }

        public override string ShortName
        {
            get { return ProductWrite.ShortName; }
        }

        public override Alvovio.Diag.Database.ProductStatus Status
        {
            get { return ProductWrite.Status; }
        }
        #endregion

        #region CreateUI
        public override void CreateUi()
        {
            try
            {
                _DisplayName = new LtString(ProductWrite.Name);

                //***See if we are version 11.0 to decide to show IMAP config section
                bool showImap = false;
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    // IMAP is offered only when EV is installed and its global version compares
                    // greater than or equal to "11"; in every other case showImap stays false.
                    if (SdProd.IsInstalled(db, "EV"))
                    {
                        SdVersion prodVer = new SdVersion(SdVersion.Type.Global, SdProd.GetVersion(db, "EV"));
                        if (prodVer != null)
                        {
                            if (SdVersion.IsResultGreaterThanOrEqual(prodVer.CompareTo("11")))
                            {
                                showImap = true;
                            }
                        }
                    }
                }
                // The view model is created and the extension is registered only if nothing above
                // threw. On an exception the catch block logs it, and the extension never joins
                // ScanUiExtList.
                UiViewModel = new EVForSupportViewModel(showImap);
                AppUi.Current.ScanUiExtList.Add(this);
            }
            catch (System.Exception e)
            {
                // A fresh Db is opened here because the one from the try block was disposed by its
                // using statement.
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.ToString()).Write(db);
                }
            }
        }
        #endregion

        #region Set Translation
        public override void SetTranslation(string iso, DbLang dbLang)
        {
            _DisplayName.SetTranslation(iso, dbLang);
        }
        #endregion

        #region Save
        public override void UiSettingsClear()
        {
        }

        public override void UiSettingsRestore()
        {
        }

        public override void UiSettingsSave()
        {
            try
            {
                // The as-cast yields null if the view model is of another type, and then nothing
                // is saved.
                EVForSupportViewModel EvS = UiViewModel as EVForSupportViewModel;
                if (EvS != null)
                {
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        // The flags value is stored as the decimal text of its Int32 value, so it
                        // can hold several archive types at once.
                        new SdProdVar(ShortName, "EVArchiveType", SdProdVarTbl.ValueType.Tcl, ((Int32)EvS.ArchiveType).ToString()).Write(db);
                        // The raw text box content is stored through the view model's Control. The
                        // digit filter admits only digits, but the text can still be empty.
                        new SdProdVar(ShortName, "EventLogDays", SdProdVarTbl.ValueType.Tcl, (EvS.Control as EVForSupport).txtEventDays.Text).Write(db);
                    }
                }

            }
            catch (Exception e)
            {
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Exception, e.ToString()).Write(db);
                }
            }
        }
        #endregion
    }
}
