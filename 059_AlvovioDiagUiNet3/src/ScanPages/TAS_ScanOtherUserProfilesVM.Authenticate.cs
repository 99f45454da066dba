using System;
using System.Security.Principal;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Smr;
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
            token = null;

            // Valid username checks 
            if (string.IsNullOrEmpty(username) || username.StartsWith("@") || username.StartsWith("\\") || username.EndsWith("@") || username.EndsWith("\\"))
            {
                LtMessageBox.Show(LtString.Format("InvalidUserNameFmt_LT", username ?? ""), (string)null, MessageBoxButtons.OK);
                return false;
            }

            IntPtr token_handle;
            try
            {
                token_handle = Permissions.LogonUser(username, password);

                string sid = "";
                using (WindowsIdentity winident = new WindowsIdentity(token_handle))
                {
                    sid = winident.User.Value;
                }
                
                if (string.IsNullOrEmpty(sid))
                {
                    Process.CloseHandle(token_handle);
                    LtMessageBox.Show(LtString.Format("UnableToAuthenticateUser_LT", "CannotGetUserSID_LT"), (string)null, MessageBoxButtons.OK);
                    return false;
                }

                // The logged-on user's own profile is refused here; only other users' profiles can
                // be added to the specific-profiles list.
                if (sid == _LoggedOnSid)
                {
                    Process.CloseHandle(token_handle);
                    LtMessageBox.Show("ScanUserProfiles_IsCurrentUser_LT", (string)null, MessageBoxButtons.OK);
                    return false;
                }

                // Duplicates are matched by SID rather than by username, so two spellings of the
                // same account (for example with and without a domain) are still caught.
                if (this.UsersList.Exists(t => sid == t.SID))
                {
                    Process.CloseHandle(token_handle);
                    LtMessageBox.Show("ScanUserProfiles_DuplicateUser_LT", (string)null, MessageBoxButtons.OK);
                    return false;
                }

                // On success the token handle is handed to the SmrUserToken and is not closed
                // here; every failure path above closes it before returning.
                token = new SmrUserToken(username, sid, token_handle);
                return true;
            }
            catch (System.Exception e)
            {
                // Error 1327 combined with an empty password gets its own message; any other logon
                // failure shows the exception text instead.
                if (e is System.ComponentModel.Win32Exception && (e as System.ComponentModel.Win32Exception).NativeErrorCode == 1327
                    && password.IsEmpty)
                {
                    var message = LtString.Format("ScanUserProfiles_EmptyPassword_LT", "Alvovio Help");
                    LtMessageBox.Show(message, (string)null, MessageBoxButtons.OK);
                    return false;
                }

                LtMessageBox.Show(LtString.Format("UnableToAuthenticateUser_LT", e.Message), (string)null, MessageBoxButtons.OK);
                return false;
            }
        }
    }
}
