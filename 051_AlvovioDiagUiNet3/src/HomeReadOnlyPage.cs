/*
 * Home page that compares the running application's version with the database's version. It
 * exposes alert visibility, status and text for its read-only UI to bind to. The constructor reads
 * both versions before it builds the UI and sets itself as the UI's data context. If reading
 * fails, both versions are null and the alert stays collapsed.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Ui.Net3
{
    public class HomeReadOnlyPage : NavBarPage
    {
        public const string Name = "Home_LT";

        private HomeReadOnlyUi _Ui;
        private SdVersion AppVersion;
        private SdVersion DbVersion;

        public HomeReadOnlyPage()
        {
            base.Name = HomeReadOnlyPage.Name;

            // Has to run before the UI is built, because the UI's bindings read the alert
            // properties from this page.
            PopulateVersions();

            var ui = new HomeReadOnlyUi();
            ui.DataContext = this;
            PageContent = _Ui = ui;
        }

        private void PopulateVersions()
        {
            try
            {
                AppVersion = new SdVersion(SdVersion.Type.APPLICATION, BrileRoProperties.Current.Version);
                using (var db = App.Current.Sdb.OpenDb())
                {
                    DbVersion = db.DbVersion;
                }
            }
            catch
            {
                // Any failure clears both versions, even one already read, so IsValid is false and
                // no alert shows.
                AppVersion = null;
                DbVersion = null;
            }
        }

        public System.Windows.Visibility AlertVisibility
        {
            get
            {
                // Shown only when the versions differ; AlertStatus and AlertText then choose
                // between the older and newer cases.
                return (VersionIsDifferent) ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
            }
        }

        public SdRptTbl.StatusType AlertStatus
        {
            get 
            {
                return (VersionIsOlder) ? SdRptTbl.StatusType.WARNING : SdRptTbl.StatusType.NONE;
            }
        }

        public string AlertText
        {
            get
            {
                // Picks the older or newer message key and passes the tool name and the database
                // version as format arguments.
                return (VersionIsOlder) ? 
                    (LtString.Format("AlertVersionIsOlder_LT", new object[] { "Alvovio Diagnostic Tool", DbVersion.ToString() })) :
                    (LtString.Format("AlertVersionIsNewer_LT", new object[] { "Alvovio Diagnostic Tool", DbVersion.ToString() }));
            }
        }

        /// <summary>
        /// A GetMatchLength result below 3 counts as different, and only when both versions are
        /// valid.
        /// </summary>
        private bool VersionIsDifferent
        {
            get
            {
                // Can test for differing versions if both version numbers are valid 
                return (IsValid && DbVersion.GetMatchLength(AppVersion.ToString()) < 3);
            }
        }

        /// <summary>
        /// Uses SdVersion's &lt; operator; "older" here means the database version is below the
        /// application version.
        /// </summary>
        private bool VersionIsOlder
        {
            get
            {
                // Can test for newer version if both version numbers are valid 
                return (IsValid && DbVersion < AppVersion);
            }
        }

        /// <summary>
        /// Guards both comparisons, so neither runs on a null or empty version.
        /// </summary>
        private bool IsValid
        {
            get { return (!SdVersion.IsNullOrEmpty(AppVersion) && !SdVersion.IsNullOrEmpty(DbVersion)); }
        }
    }
}
