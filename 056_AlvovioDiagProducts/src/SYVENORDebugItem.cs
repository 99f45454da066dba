using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Database;
using Alvovio.Help;
using System.Diagnostics;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Parameter holder for a script item that reads a debug module's level from the registry and
	/// picks a status by comparing it with on, off and default values.
	/// </summary>
	public class SYVENORDebugItem : ScriptItem
	{
		/// <summary>Gets or sets the registry key to look in</summary>
		public string RegistryKey { get; set; }

		/// <summary>Gets or sets value to retrieve from the registry</summary>
		public string RegistryValue { get; set; }

		/// <summary>Gets or sets the SystemView to get the value from. Default value is Default.</summary>
		public SystemView RegistryView { get; set; }

		/// <summary>Gets or sets whether data that retrieved from the registry value is expanded before being used to find files. Default value is None.</summary>
		public ExpandBy ExpandRegKeyBy { get; set; }

		/// <summary>Gets or sets the type of data that is contained by registry value specified using RegistryValue. Default value is String.</summary>
		public RegValueKind RegValueType { get; set; }

		/// <summary>Gets or sets the name of the Debug Module to evaluate for its current debug level</summary>
		public string DebugModule { get; set; }

		/// <summary>Gets or sets the debug level to be compared to the DebugModule's current debug level when the DebugModule's debug level has been turned on</summary>
		public string DebugOnValue { get; set; }

		/// <summary>
		/// Turns on the comparison against DebugOnValue.
		/// </summary>
		public bool TestDebugOnValue { get; set; }

		/// <summary>Gets or sets the error status to be set when the DebugModule's debug level has been turned on and the parameter DebugOnValue does not match DebugModule's current value</summary>
		public SdRptTbl.StatusType OnErrorStatus { get; set; }

		/// <summary>Gets or sets the error status to be set when the DebugModule's debug level has been turned off and the parameter DebugOnValue does not match DebugModule's current value</summary>
		public SdRptTbl.StatusType OffErrorStatus { get; set; }

		/// <summary>
		/// The level expected when the module's debugging is off.
		/// </summary>
		public string DebugOffValue { get; set; }

		/// <summary>
		/// Turns on the comparison against DebugOffValue.
		/// </summary>
		public bool TestDebugOffValue { get; set; }

		/// <summary>
		/// Turns on the check of the current level against DefaultDebugLevelValue.
		/// </summary>
		public bool TestDebugLevelNotDefault { get; set; }

		/// <summary>Gets or sets the value to be compared to the DebugModule's current debug level to determine whether the DebugModule is currently on</summary>
		public string DefaultDebugLevelValue { get; set; }

		/// <summary>Gets or sets the error status to be set when the DebugModule's debug level is on and the parameter DebugOffValue matches DebugModule's current value</summary>
		public SdRptTbl.StatusType DefaultDebugLevelErrStatus { get; set; }
	}
}
