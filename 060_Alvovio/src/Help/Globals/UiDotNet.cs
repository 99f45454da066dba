namespace Alvovio.Help.Globals
{
	/// <summary>
	/// Which .NET Framework version the UI runs on.
	/// </summary>
	public enum UiDotNet
	{
		DotNet2,
		DotNet3,
		DotNet4
	}
}
