using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Asks for a user name and password in the password window, with the given notice and title,
    /// until the caller's check takes them (its result is returned) or the user cancels (null).
    /// </summary>
    class PasswordRequestViewModel<T> : ProxyPasswordRequestViewModel where T : class
    {
        internal delegate bool Check(string username, SdSecureString password, out T result);

        internal static T ShowDialog(string noticeLtid, string titleLtid, Check check, string username)
        {
            while (true)
            {
                var vm = new PasswordRequestViewModel<T>();
                vm.NoticeStr = noticeLtid;
                vm.TitleStr = titleLtid;
                vm.UserName = username ?? string.Empty;
                vm.UpdateIsoText();
                if (vm.ShowDialog() != true)
                    return null;

                T result;
                username = vm.View.UserBox.Text;
                if (check(username, new SdSecureString(vm.View.PassBox.SecurePassword, false), out result))
                    return result;
            }
        }
    }
}
