namespace Alvovio.Help.Globals
{
	/// <summary>
	/// Which .NET Framework version the UI runs on.
	/// </summary>
	public enum UiDotNet
	{
		DotNet2,
		DotNet3,
		DotNet4,
		/// <summary>No user interface (console, service).</summary>
		None,
		LIT,
		// names callers use for the versions above
		Dotnet20 = DotNet2,
		v35 = DotNet3
	}
}
