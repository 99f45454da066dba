using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Ui.Net3.SfdcWidgets
{
   /// <summary>What a login widget hands the login page: the user name and the password typed.</summary>
   public interface ILoginCredentials
   {
      string Username { get; }
      SdSecureString Password { get; }
   }
}
