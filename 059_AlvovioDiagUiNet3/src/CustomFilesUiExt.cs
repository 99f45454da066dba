using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// The custom-files panel as a scan options extension: it lists the files to collect and, when
    /// the settings are saved, stores the pending ones for the CustomFile scan.
    /// </summary>
    internal class CustomFilesUiExt : ScanUiExt
    {
        private bool _ShowCustomFileTagLine = true;

        /// <summary>Handed to the panel; off where the panel is shown alone.</summary>
        public bool ShowCustomFileTagLine
        {
            get { return _ShowCustomFileTagLine; }
            set
            {
                _ShowCustomFileTagLine = value;
                if (Panel != null)
                    Panel.ShowCustomFileTagLine = value;
            }
        }

        private CustomFilesPanelVM Panel
        {
            get { return UiViewModel as CustomFilesPanelVM; }
        }

        // no product of its own: the custom files are the "CustomFiles" group of the session
        public override string ShortName { get { return "CustomFiles"; } }
        public override string DisplayName { get { return ShortName; } }

        public override void CreateUi()
        {
            UiViewModel = new CustomFilesPanelVM(new CustomFilesPanel()) { ShowCustomFileTagLine = _ShowCustomFileTagLine };
            AppUi.Current.ScanUiExtList.Add(this);
        }

        public override void UiSettingsSave()
        {
            Panel.Save();
        }

        public override void UiSettingsRestore()
        {
        }

        public override void UiSettingsClear()
        {
        }

        public override void HostWindowResized(double new_width)
        {
            Panel.Resize(new_width);
        }

        // the panel's texts are translated when it is made
        public override void SetTranslation(string iso, DbLang dbLang)
        {
        }
    }
}
