/*============================================================================
ScParseBinaryFilesForWPPLogs
--------------------

Handling WPP files in TSS : Setting viewBinary file for WppLogs location
=============================================================================*/
namespace Alvovio.Diag.Os
{
	using System;
	using Alvovio.Diag.Framework;

	/// <summary>
	/// Adds a binary-file view for the WppLogs location to the results of the ScBinaryFiles
	/// collection.
	/// </summary>
	public class ScParseBinaryFilesForWPPLogs : ScBinaryFiles
	{
		protected override void PostCollect(Alvovio.Help.DC.IFileInfoCollector collector)
		{
			// The base post-collection runs first, and the view is added only after it.
			base.PostCollect(collector);

			// Both conditions must hold: "EPClient.WppLogs" must be among the groups, and a null
			// or empty ItemUIDs adds no view.
			if (Groups.Contains("EPClient.WppLogs") && (ItemUIDs != null && ItemUIDs.Count > 0))
			{
				ViewBinaryFileList viewBinary = new ViewBinaryFileList();
				// In this verbatim string all three leading backslashes are kept as written.
				viewBinary.Path = @"\\\CollectedFiles_LT\WppLogs_LT";
				viewBinary.Groups.Add("EPClient.WppLogs");

				Views.Add(viewBinary);
			}
		}
	}
}
