using System.Windows.Ink;
using System.Windows;
using System.Windows.Controls;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using Alvovio.Diag.Ui.Net3;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Ui;

namespace Alvovio.Diag.Products
{
    public class PELVEZODebugUI3 : ScanUiExt
    {
        #region Methods

        /// <summary>Creates the pages, dialogs and other UI components</summary>
        public override void CreateUi()
        {
            // Create debug UI
            DebugUiExt = new MSMSEDebugUiExt();
            // The host builds the dialog view model from this type, so the type needs a
            // constructor the host can call.
            DebugUiExt.UiViewModelType = typeof(PELVEZO_DebugViewModel);

            //register in the list of menu extensions
            AppUi.Current.ScanUiExtList.Add(this);
        }

        /// <summary>Indicates wether this scanner has to be used by the scan supervisor.</summary>
        /// <returns>True if scan is enabled</returns>
        public override bool EnableScans(Db db)
        {
            // Scanning stays as the base class decides; this product adds no condition of its own.
            return base.EnableScans(db);
        }

        /// <summary>Clear page and dialogs specific settings</summary>
        public override void UiSettingsClear()
        {

        }


        /// <summary>Save page and dialogs specific settings to registry</summary>
        public override void UiSettingsSave()
        {
        }

        /// <summary>Restore page and dialogs specific settings from registry</summary>
        public override void UiSettingsRestore()
        {
        }


        /// <summary>Sets this product's specific active UI translations to match the input language db</summary>
        /// <param name="iso">ISO langauge</param>
        /// <param name="dbLang">Language data</param>
        public override void SetTranslation(string iso, DbLang dbLang)
        {
        }
        #endregion
    }
}
