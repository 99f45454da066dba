namespace Alvovio.Help.Cmds {
	/// <summary>
	/// Carries only the file name of the diagnostics database.
	/// </summary>
	[DcCommand]
	public class SdbStatus {
		public string SdbFileName { get; set; }
	}
}
