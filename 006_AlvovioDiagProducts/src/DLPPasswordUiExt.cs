/*
 * Binds a password and user name form to the Enforce product in the scan UI. CreateUi must run
 * first: it creates the view model and display name, opens the database handed to the product,
 * pre-fills the form from a stored user name and session password, and registers the extension.
 * UiSettingsSave then reads the form back. It stores the password on the product and in the app
 * variable list, and saves the user name only when none was stored before. Restore and clear do
 * nothing.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help.Database;
using ProductStatus = Alvovio.Diag.Database.ProductStatus;

namespace Alvovio.Diag.Products
{
    internal class DLPPasswordUiExt: ScanUiExt
    {
        /// <summary>
        /// Created in CreateUi, so DisplayName and SetTranslation need CreateUi to have run first.
        /// </summary>
        LtString _DisplayName;
        /// <summary>
        /// Cleared when a stored user name is found, so UiSettingsSave does not overwrite it.
        /// </summary>
        bool bCopyUserName = true;
        public override string DisplayName
        {
            get
            {
                return _DisplayName.Text;
            }
        }
        public override string ShortName
        {
            get
            {
                return ProductWrite.ShortName;
            }
        }
        public override ProductStatus Status
        {
            get
            {
                return ProductWrite.Status;
            }
        }

        public override void CreateUi()
        {
            UiViewModel = new DLPPasswordViewModel();
            _DisplayName = new LtString(ProductWrite.Name);
            App currentApp = App.Current;
            // UiSettingsSave later writes the user name to this same database through
            // ProductWrite.Db.
            Db db = currentApp.Sdb.OpenDb();
            ProductWrite.Db = db;
            try
            {
                string sDbUserName = SdProdVar.Get<string>(db, "Enforce.DBUser");
                if (!string.IsNullOrEmpty(sDbUserName))
                {
                    this.bCopyUserName = false;
                    ((DLPPasswordUi)((DLPPasswordViewModel)this.UiViewModel).Control).txtUsername.Text = sDbUserName;
                    // The password is pre-filled only when a stored user name also exists.
                    if (currentApp.VarList.IsPresent("Enforce.Password"))
                    {
                        SdSecureString oPassword = currentApp.VarList.Get<SdSecureString>("Enforce.Password", null, true);
                        ((DLPPasswordUi)((DLPPasswordViewModel)this.UiViewModel).Control).txtPassword.Text = oPassword.GetStringInsecure();
                    }
                }
                // An exception before this point leaves the extension out of the list.
                AppUi.Current.ScanUiExtList.Add(this);
            }
            catch (Exception)
            {
                
            }
        }
        public override void UiSettingsSave()
        {
            try
            {
                SdSecureString oPassword = new SdSecureString(((DLPPasswordUi)((DLPPasswordViewModel)this.UiViewModel).Control).txtPassword.Text);
                // With an empty password nothing is saved, not even the user name.
                if (!oPassword.IsEmpty)
                {
                    ((Enforce)this.ProductWrite).Password = oPassword;
                    App.Current.VarList.Add("Enforce.Password", oPassword);
                    if (this.bCopyUserName)
                    {
                        string sDbUserName = ((DLPPasswordUi)((DLPPasswordViewModel)this.UiViewModel).Control).txtUsername.Text;
                        new SdProdVar(this.ShortName, "Enforce.DBUser", SdProdVarTbl.ValueType.String, sDbUserName).Write(this.ProductWrite.Db);
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        public override void SetTranslation(string iso, DbLang dbLang)
        {
            _DisplayName.SetTranslation(iso, dbLang);
        }

        public override void UiSettingsRestore()
        {

        }

        public override void UiSettingsClear()
        {

        }
    }
}
