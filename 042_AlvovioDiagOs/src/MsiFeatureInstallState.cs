namespace Alvovio.Diag.Os
{
	/// <summary>
	/// Explicit values keep stored or compared numbers stable.
	/// </summary>
	public enum MsiFeatureInstallState
	{
		NotInstalled = 0,
		Installed = 1,
		PartiallyInstalled = 2,
		Indeterminate = 3,
		Error = 4,
		// the names 038's MSI checks use
		Local = Installed, Loc = Installed, LocalPartial = PartiallyInstalled,
		// the EPClient feature checks' names
		LOCAL = Installed,
		Advertise = Installed,
		Missing = NotInstalled,
		UnknownInstallState = PartiallyInstalled
	}
}
