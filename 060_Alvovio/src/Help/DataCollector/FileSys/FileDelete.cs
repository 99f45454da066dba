using System;
using System.IO;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Help.DataCollector.FileSys
{
	/// <summary>
	/// Class will delete a single FileInfo record. It will delete the blob and the File
	/// The permissions will be deleted.
	/// </summary>
	public class FileDelete : FsObjectDelete<IFileInfo>
	{
		
		/// <summary>
		/// Create a deleter that works on the given database.
		/// </summary>
		/// <param name="db">The database to delete from.</param>
		public    FileDelete(Db db) : base(db)
		{
		}

		/// <summary>
		/// Delete a file object. It will try to delete the file AND its previos
		/// versions. Permissions will also be deleted.
		/// </summary>
		/// <param name="uid">The uid of the file that you want to delete.</param>
		/// <returns>True if no errors occurred.</returns>
		public bool Delete(long uid)
		{
			return Delete(FileUtils.Lookup(Db, uid));
		}

		/// <summary>
		/// Delete a FileInfo + blobs + FsFile table object. Will also delete previous versions.
		/// </summary>
		/// <param name="fileInfo">The FileInfo to delete.</param>
		/// <returns>True if no errors occurred.</returns>
		public bool Delete(IFileInfo fileInfo)
		{
			IFsObject = fileInfo;

			try
			{
				if (IFsObject == null)
				{
					return true; //file not found, nothing to delete.
				}
				// The UID is read from IFsObject in every step, so it must be set before Contents,
				// Permissions and File run.
				Contents(); //delete a file's blob
				Permissions(); //delete permissions.
				File();
				
				// Each step folds its result into NoErrors, so one failed delete makes the whole
				// call return false even though later steps still run.
				return NoErrors;
			}
			catch (Exception ex)
			{
				ex.ReportToAlvovio();
				return false;
			}
		}

		/// <summary>
		/// Delete any blobs associated with the FileInfo. Null values in row are ok. Will delete
		/// every blob associated with the file. NOT just the one you point to.
		/// </summary>
		void Contents()
		{
			// When contents were not collected into the database there are no blob rows to remove,
			// so only permissions and file rows are deleted.
			if (!IFsObject.AreContentsCollectedInDatabase)
			{
				return;
			}
			FromBlobs(IFsObject.ContentsHtmlID);
			FromBlobs(IFsObject.ContentsID);
		}
		/// <summary>
		/// Delete the file and all of its previous versions from the database.
		/// </summary>
		void File()
		{
			//Get rid of the basic file info.
			SetNoErrors(new Sql<FsFiles>(Db).TryDelete(new SqlWhere().And(FsFiles.UID, SqlWhere.Operator.Eq, IFsObject.UID)));
			// Version rows are keyed by the file's UID, so every previous version goes regardless
			// of which version the caller passed in.
			SetNoErrors(new Sql<FsFileVersion>(Db).TryDelete(new SqlWhere().And(FsFileVersion.FileUIDFK, SqlWhere.Operator.Eq, IFsObject.UID)));
		}

		/// <summary>
		/// Delete a blob and its related TextFiles Record. Safe to call multiple times. If
		/// row id is 0, nothing happens. If a file page record is not found no action
		/// is taken.
		/// </summary>
		/// <param name="rowId">The row id of the blob to delete.</param>
		void FromBlobs(long rowId)
		{
			// A zero id means the row holds no blob, so a file with only one of the two content
			// ids is handled.
			if (rowId == 0)
			{
				return;
			}
			SetNoErrors(new Sql<Blobs>(Db).TryDelete(rowId));
			// TextFiles rows are matched by the file UID, not by rowId, so the second call for the
			// same file finds nothing left and changes nothing.
			SetNoErrors(new Sql<TextFiles>(Db).TryDelete(new SqlWhere().And(TextFiles.FileUID_LTH, SqlWhere.Operator.Eq, IFsObject.UID)));
		}
		
	}
}
