/*
 * Adds a password prompt for a DLP product to the scan UI. CreateUi builds the
 * DLPPasswordViewModel3, prefills its user name from the stored product variable Enforce.DBUser
 * when one exists, and registers the extension in the UI list. UiSettingsSave puts the entered
 * password into the application variable list. It writes the user name back to the database only
 * when none was stored beforehand, and bCopyUserName carries that decision from CreateUi to
 * UiSettingsSave.
 */
using System;
using System.Security;
using System.Windows.Controls;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Language;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Ui.Net3;

namespace Alvovio.Diag.Products
{
    public class DLPPasswordUi3Ext : ScanUiExt
    {
        private LtString _DisplayName;
        /// <summary>
        /// Starts true so the typed user name is saved; CreateUi sets it false when a stored user
        /// name exists, so that value is not overwritten on save.
        /// </summary>
        private bool bCopyUserName = true;
        
        public override string DisplayName => _DisplayName.Text;
        public override string ShortName => ProductWrite.ShortName;
        public override Alvovio.Diag.Database.ProductStatus Status => ProductWrite.Status;

        public override void CreateUi()
        {
            DebugLog.Current.WriteAlways(DebugLog.EntryType.SevereError, "Creating DLP UI Ext");
            _DisplayName = new LtString(ProductWrite.Name);
            // The using block disposes the database even when the try block catches an exception.
            using (var sdb = App.Current.Sdb.OpenDb())
            {
                try
                {
                    UiViewModel = new DLPPasswordViewModel3();
                    var userName = SdProdVar.Get<string>(sdb, "Enforce.DBUser");
                    if (!string.IsNullOrEmpty(userName))
                    {
                        bCopyUserName = false;
                        ((DLPPasswordViewModel3)UiViewModel).UserName = userName;
                    }
                    // Registration comes last, so if creating the view model or reading the
                    // variable throws, the extension is not added and the error is only logged.
                    AppUi.Current.ScanUiExtList.Add(this);
                }
                catch (Exception ex)
                {
                    DebugLog.Current.WriteAlways(DebugLog.EntryType.SevereError, ex.Message);
                }
            }
        }

        public override void UiSettingsClear()
        {
        }

        public override void UiSettingsRestore()
        {
        }

        public override void UiSettingsSave()
        {
            SdSecureString secureStr = (UiViewModel as DLPPasswordViewModel3).Password;
            // The password goes only into the in-memory variable list, never into the database.
            App.Current.VarList.Add("Enforce.Password", secureStr);

            if (bCopyUserName)
            {
                string userName = (UiViewModel as DLPPasswordViewModel3).UserName;
                using (var sdb = App.Current.Sdb.OpenDb())
                {
                    var row = new SdProdVar(ShortName, "Enforce.DBUser",
                        SdProdVarTbl.ValueType.String, userName);
                    row.Write(sdb);
                }
            }
        }

        public override void SetTranslation(string iso, DbLang dbLang)
        {
            _DisplayName.SetTranslation(iso, dbLang);
        }
    }
    
    [Localize()]
    public class DLPPasswordViewModel3 : UserControlViewModel<DLPPasswordUi3>
    {
        public string UserName { get; set; }
        public SdSecureString Password
        {
            get
            {
                // The password box is read on each access; no copy is kept in the view model.
                return new SdSecureString(View.txtPassword.SecurePassword, false);
            }
            set
            {
                // PasswordBox.Password takes a plain string, so the secure value is converted with
                // GetStringInsecure first.
                View.txtPassword.Password = value.GetStringInsecure();
            }
        }
        
        // Properties for localized Text controls
        public LtString PromptStr { get; set; }
        public LtString DBUserStr { get; set; }
        public LtString PasswordStr { get; set; }
        
        public DLPPasswordViewModel3()
        {
            if (!string.IsNullOrEmpty(UserName))
            {
                View.txtUser.IsEnabled = false;
            }
            // Initialize localized strings
            PromptStr = "DLPDbUserPrompt_LT";
            DBUserStr = "DLPDbUserLabel_LT";
            PasswordStr = "Password_LT";
            
            // Runs after the three keys are assigned so the update sees all of them.
            UpdateIsoText();
        }
    }
}
