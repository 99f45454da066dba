/*
 * Pairs a user name with an SdSecureString password for proxy credentials.
 */
using Alvovio.Diag.Framework.WinApi;

namespace Alvovio.Diag.Ui.Net3
{
	public class SecureCredentials
	{
		public string Username { get; set; }
		public SdSecureString Password { get; set; }
	}
}
