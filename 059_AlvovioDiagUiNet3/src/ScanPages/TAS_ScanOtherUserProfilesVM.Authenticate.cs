using Alvovio.Diag.Framework;
using Alvovio.Diag.Smr;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3.ScanPages
{
    /// <summary>
    /// The user check of the profile list (AddUser): the same check as the threat analysis scan
    /// options page makes for its user list.
    /// </summary>
    internal partial class TAS_ScanOtherUserProfilesVM
    {
        /// <summary>
        /// Validate the username / password and get the user sid 
        /// </summary>
        private bool AuthenticateUser(string username, SdSecureString password, out SmrUserToken token)
        {
            return ThreatAnalysisScanOptionsVM.AuthenticateUser(username, password, _LoggedOnSid, UsersList, out token);
        }
    }
}
