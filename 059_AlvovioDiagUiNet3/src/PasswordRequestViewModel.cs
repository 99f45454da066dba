using System.Windows.Controls;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// Asks for a user name and password (the ProxyPasswordRequest window) until the caller's
    /// validation turns them into a T; null when the user closes the window.
    /// </summary>
    public class PasswordRequestViewModel<T> : WindowViewModel<ProxyPasswordRequest>
        where T : class
    {
        public delegate bool ValidateFn<TPassword>(string username, TPassword password, out T result);

        private PasswordRequestViewModel(string message, string title, string username)
        {
            View.Title = LtStringEx.Translate(title);
            // the window's markup has no text of its own: the message goes above the boxes
            ((Panel)View.Content).Children.Insert(0, new TextBlock { Text = LtStringEx.Translate(message) });
            View.UserBox.Text = username;
        }

        public static T ShowDialog(string message, string title, ValidateFn<string> validate, string username)
        {
            return Ask(message, title, username, (view, user) => { T result; return validate(user, view.PassBox.Password, out result) ? result : null; });
        }

        public static T ShowDialog(string message, string title, ValidateFn<SdSecureString> validate, string username)
        {
            return Ask(message, title, username, (view, user) => { T result; return validate(user, new SdSecureString(view.PassBox.SecurePassword, false), out result) ? result : null; });
        }

        private static T Ask(string message, string title, string username, System.Func<ProxyPasswordRequest, string, T> validate)
        {
            while (true)
            {
                var vm = new PasswordRequestViewModel<T>(message, title, username);
                if (vm.ShowDialog() != true)
                    return null;
                username = vm.View.UserBox.Text;
                T result = validate(vm.View, username);
                if (result != null)
                    return result;
            }
        }
    }
}
