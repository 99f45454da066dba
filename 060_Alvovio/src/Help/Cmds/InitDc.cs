using System;
namespace Alvovio.Help.Cmds {
	[DcCommand]
	public abstract class InitDc {
		/// <summary>
		/// Implementations receive whether the current start follows a reboot, so they can resume
		/// instead of starting over.
		/// </summary>
		public abstract void Init(Progress.ProgressUpdatedEventHandler progressUpdated, bool isRebooting);
	}
}
