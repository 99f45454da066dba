namespace Alvovio.Diag.Framework.Sfdc.Test
{
	/// <summary>
	/// Header of the support-case service that carries the session token.
	/// </summary>
	public class SessionHeader
	{
		public string sessionId;
	}
}
