namespace Alvovio.Help {
	public enum AutofixResult {
		/// <summary>
		/// The explicit values suggest these results are stored or passed on as plain numbers, so
		/// existing values should stay as they are.
		/// </summary>
		Succeeded       = 0,
		SucceededReboot = 1,
		Error           = 2,
		Canceled        = 3,
		// the names the Selsarex autofixes return
		Success = Succeeded, SuccessRebootRequired = SucceededReboot, RebootRequired = SucceededReboot, Cancel = Canceled,
		AdminPrivRequired = Error,
	}
}
