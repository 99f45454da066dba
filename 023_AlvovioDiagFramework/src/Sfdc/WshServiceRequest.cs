/*
 * Wraps an SFDC session token that must be non-empty when constructed, and builds a new
 * SessionHeader from the token's plain-text value on every read, next to a constant business unit
 * name.
 */
namespace Alvovio.Diag.Framework.Sfdc
{
	using Alvovio.Diag.Framework.WinApi;
	using Alvovio.Diag.Framework.Sfdc.Test;

	public class WshServiceRequest
	{

		/// <summary> Token used as the SFDC authentication session id </summary>
		private readonly SdSecureString _Token;
		public string BusinessUnit { get { return "BRILERO"; } }

		public SessionHeader SessionHeader { get { return new SessionHeader { sessionId = _Token.GetStringInsecure() }; } }

		public WshServiceRequest(SdSecureString token)
		{
			if (SdSecureString.IsNullOrEmpty(token))
			{
				// Rejecting the token here means no instance can exist with a null or empty token.
				throw new System.FormatException("Token can not be null or empty");
			}
			else
			{
				_Token = token;
			}
		}
	}
}
