/*
 * Holds one definition file's catalog and guard-file facts and records them as a SyvenorDefFileTbl
 * row. Callers set the flags, section list, guard hash and file info, and may refresh the hash
 * status from the database. They then call Write, which works out directory presence and the hash
 * status at insert time.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
	public class SyvenorDefFile
	{
		private string _Sha1 = string.Empty;
		#region public properties
		public string Sha1
		{
			get
			{
				return _Sha1;
			}
			set
			{
				// Uppercased so the guard hash is held in one letter case for the CompareTo checks
				// below.
				_Sha1 = value.ToUpper();
			}
		}
		public List<string> Section { get; private set; }
		public string Source { get; private set; }
		public bool InCat { get; set; }
		public bool InVGrd { get; set; }
		public bool InDir { get; set; }
		public IFileInfo File { get; set; }
		public SyvenorDefFileTbl.Sha1Status Sha1Status { get; set; }
		#endregion
		#region constructor
		public SyvenorDefFile()
		{
			Section = new List<string>();
			InCat = false;
			InVGrd = false;
			InDir = false;
			Sha1Status = SyvenorDefFileTbl.Sha1Status.CatFileMissing;
		}
		#endregion
		#region public methods

		public void SetSource(string source)
		{
			// The first non-empty source wins and later calls are ignored, so SetSource("a") then
			// SetSource("b") keeps "a".
			if (string.IsNullOrEmpty(Source))
				Source = source;
		}
		public void SetSha1Status(Db db)
		{
			// Replaces File with the freshly read record before the hashes are compared.
			File = FileInfo.Lookup(db, File.UID);
			this.Sha1Status = (File.SHA1.CompareTo(this.Sha1) == 0) ? SyvenorDefFileTbl.Sha1Status.Matched : SyvenorDefFileTbl.Sha1Status.Mismatched;
		}

		public void Write(Db db)
		{
			var sql = new Sql<SyvenorDefFileTbl>(db);
			sql.AddField(SyvenorDefFileTbl.DirUidFK, File.ParentUID);
			sql.AddField(SyvenorDefFileTbl.FileUidFK, File.UID);
			// Status cases: no guard hash gives CatFileMissing, a present file with a hash gives
			// Matched or Mismatched, and an absent file with a hash gives DirFileMissing.
			if (string.IsNullOrEmpty(this.Sha1))
				WriteShaStatus(sql, SyvenorDefFileTbl.Sha1Status.CatFileMissing);
			else
				sql.AddField(SyvenorDefFileTbl.VGrdSha1, this.Sha1);

			if (FsObject.IsPresent(File))
			{
				sql.AddField(SyvenorDefFileTbl.InDir, true);
				if (!string.IsNullOrEmpty(File.SHA1))
				{
					IFileInfo serverFile = FileInfo.Lookup(db, File.UID);
					// Compares the stored record's hash with the guard-file hash.
					WriteShaStatus(sql, (serverFile.SHA1.CompareTo(this.Sha1) == 0) ? SyvenorDefFileTbl.Sha1Status.Matched : SyvenorDefFileTbl.Sha1Status.Mismatched);
				}
			}
			else
			{
				sql.AddField(SyvenorDefFileTbl.InDir, false);
				if (!string.IsNullOrEmpty(File.SHA1))
					WriteShaStatus(sql, SyvenorDefFileTbl.Sha1Status.DirFileMissing);
			}
			
			sql.AddField(SyvenorDefFileTbl.InCat, InCat);
			sql.AddField(SyvenorDefFileTbl.InVGrd, InVGrd);
			sql.AddField(SyvenorDefFileTbl.CatSections, SqlInst.Delimit(Section));
			sql.AddField(SyvenorDefFileTbl.Source, Source);
			sql.Insert();
		}

		private void WriteShaStatus(Sql<SyvenorDefFileTbl> sql, 
			SyvenorDefFileTbl.Sha1Status status)
		{
			// Writes both the numeric status and its enum name.
			sql.AddField(SyvenorDefFileTbl.Sha1StatusI, (int)status);
			sql.AddField(SyvenorDefFileTbl.Sha1Status_LTH, status.ToString());
		}
		#endregion
	}
}
