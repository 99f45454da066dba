using System.IO;
using Alvovio.Help.DC;
using Ionic.Zip;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Saves a session database as a report file (.sdbz): a zip holding the database at its root,
	/// the session's collected files as "Files.7z" where there are any, and a "Version" entry, the
	/// layout the report opener reads.
	/// </summary>
	public static class DbFileSave
	{
		public const string ReportVersion = "2.1";

		public static void Save(string dbFileName, string saveFileName)
		{
			Save(dbFileName, null, saveFileName, null);
		}

		/// <summary>
		/// fn gets the bytes written of each entry and their total; when it returns false the save
		/// stops.
		/// </summary>
		public static void Save(string dbFileName, string filesArchive, string saveFileName, ProgressCallbackFn fn)
		{
			using (var zip = new ZipFile())
			{
				zip.AddFile(dbFileName, string.Empty);
				if (filesArchive != null && File.Exists(filesArchive))
					zip.AddFile(filesArchive, string.Empty).FileName = "Files.7z";
				zip.AddEntry("Version", ReportVersion);
				if (fn != null)
					zip.SaveProgress += (sender, e) =>
					{
						if (e.EventType == ZipProgressEventType.Saving_EntryBytesRead && !fn((ulong)e.BytesTransferred, (ulong)e.TotalBytesToTransfer))
							e.Cancel = true;
					};
				zip.Save(saveFileName);
			}
		}
	}
}
