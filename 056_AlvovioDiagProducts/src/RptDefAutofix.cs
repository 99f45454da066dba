using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Builds the cleanup actions that clear a definition's folder and registry key before a scan.
	/// </summary>
	class RptDefAutofix
	{
		#region Fields

		/// <summary>
		/// The parent Collector
		/// </summary>
		private readonly RptDefs _RptDefs;

		/// <summary>A collection of actions for the Autofix file.</summary>
		private ICollection<IDebugActionItem> _AutofixActions;

		#endregion

		#region Lifecycle

		internal RptDefAutofix(RptDefs rptDefs)
		{
			_RptDefs = rptDefs;
		}

		#endregion

		#region Functions

		/// <summary>
		/// Returns null only when CreateAutofixActions does; otherwise it returns the list with any
		/// cleanup actions appended.
		/// </summary>
		internal ICollection<IDebugActionItem> Create()
		{
			_AutofixActions = CreateAutofixActions();

			if (_AutofixActions == null)
				return null;

			SetActions();

			return _AutofixActions;

		}

		private ICollection<IDebugActionItem> CreateAutofixActions()
		{
			// Nothing to build here
			switch (_RptDefs.DefType)
			{
				default:
					break;
			}

			return new List<IDebugActionItem>();
		}

		private void SetActions()
		{
			
			var deleteFolderContents = DeleteFolderContents();
			if (deleteFolderContents != null)
				_AutofixActions.Add(deleteFolderContents);

			var deleteRegistryContents = DeleteRegisteryContents();
			// Null-checked like the folder action, so nothing is added when
			// RegistryPath is empty.
			if (deleteRegistryContents != null)
				_AutofixActions.Add(deleteRegistryContents);

		}

		/// <summary>
		/// If a Dir path was set, we need to clean it out before scanning to avoid a false
		/// positive caused by managed directory's not being cleaned up before the next scan occurs.
		/// </summary>
		/// <returns></returns>
		private DebugActionItem DeleteFolderContents()
		{
			// If no Dir, there is nothing to actually clean up.
			if (_RptDefs.Def == null || _RptDefs.Def.Dir == null || string.IsNullOrEmpty(_RptDefs.Def.Dir.NativePath))
				return null;

			var autofix = new DeleteFromFolder(DebugActionRebootType.None)
			{
				Path = _RptDefs.Def.Dir.NativePath,					// The path to the Directory.
				Type = DeleteFromFolder.DeleteType.Recursive,		// Delete the directory and all file/folders below it.
				StopOnFailure = false,
				IsFailureOk = true									// It is ok to know that the delete failed.
			};

			return autofix;
		}

		/// <summary>
		/// If a RegPath was set, we need to clean it out before scanning to avoid a false
		/// positive caused by registry entries not being cleaned up before the next scan occurs.
		/// </summary>
		/// <returns>Returns null if the path is empty</returns>
		private DebugActionItem DeleteRegisteryContents()
		{
			if (string.IsNullOrEmpty(_RptDefs.RegistryPath))
				return null;

			// A null value list is treated as empty, which selects a recursive delete of the whole
			// key.
			var values = _RptDefs.AutofixDeleteRegValues ?? new List<string>();

			var autofix = new DeleteFromKey(DebugActionRebootType.None)
			{
				Path = _RptDefs.RegistryPath,
				Type = values.Count == 0
					? DeleteFromFolder.DeleteType.Recursive			// Delete the key and all keys and values under that key
					: DeleteFromFolder.DeleteType.Values,			// Only delete specified values
				Values = values,										// Delete these values only
				StopOnFailure = false,
				IsFailureOk = true
			};

			return autofix;
		}

		#endregion

		#region Local Functions

		private string GetBashDriverName()
		{
			// Any architecture other than x86 gets the x64 driver name.
			return (Help.Globals.BrileRoProperties.Current.Architecture != SdOs.OsArchitecture.x86)
				? "BHDrvx64"
				: "BHDrvx86";
		}

		#endregion
	}
}
