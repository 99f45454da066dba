/*
 * Checks a definitions folder against catalog sections and stores the result. CatalogSection maps
 * a directory type to the section names for an OS architecture. SyvenorDefDirStatus takes those
 * names, and CheckRequiredFiles runs over a dictionary of SyvenorDefFile entries to fill the
 * missing and corrupted lists. Write stores one row per status under a folder guid, and Read
 * rebuilds status objects from those rows by splitting the delimited lists back out.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Os
{
	internal class CatalogSection
	{
		private List<string> DefSections = new List<string>();
		private List<string> BinHubSections = new List<string>();
		private List<string> TextHubSections = new List<string>();

		internal CatalogSection(SdOs.OsArchitecture osArch)
		{
			DefSections.Add("[Files]");
			BinHubSections.Add("[Binary Hub Files - Common]");
			TextHubSections.Add("[Text Hub Files]");
			SetCatalogSections(osArch);
		}

		/// <summary>
		/// Bits64 gives Def [Files] and [Binary Hub Files - Win EMT64AP], and gives BinHub Common
		/// plus that section. Any other architecture gives Def [Files], [Binary Hub Files - Intel]
		/// and [W32], and gives BinHub Common plus Intel. TextHub is the same for both.
		/// </summary>
		private void SetCatalogSections(SdOs.OsArchitecture osArch)
		{
			if (osArch == SdOs.OsArchitecture.Bits64)
			{
				string section = "[Binary Hub Files - Win EMT64AP]";
				DefSections.Add(section);
				BinHubSections.Add(section);
			}
			else
			{
				string section = "[Binary Hub Files - Intel]";
				BinHubSections.Add(section);
				DefSections.Add(section);
				DefSections.Add("[W32]");
			}
		}

		/// <summary>
		/// Returns the stored list itself, not a copy; types other than BinHub and TextHub fall
		/// back to the definition sections.
		/// </summary>
		internal List<string> GetDefSection(SyvenorDefDirTbl.Type type)
		{
			switch (type)
			{
				case SyvenorDefDirTbl.Type.BinHub:
					return BinHubSections;
				case SyvenorDefDirTbl.Type.TextHub:
					return TextHubSections;
				default:
					return DefSections;
			}
		}
	}

	public class SyvenorDefDirStatus
	{
		/// <summary>
		/// These entries are compared against lowercased file names, so they must stay lowercase.
		/// </summary>
		private List<string> _Exclude16BitFiles = new List<string>()
		{
			"ecbootil.vxd",
			"naveng.vxd",
			"naveng.exp",
			"naveng16.dll",
			"navex15.vxd",
			"navex15.exp",
			"navex16a.dll"
		};

		public SdOs.OsArchitecture OsArch { get; private set; }
		public List<string> MissingFiles { get; private set; }
		public List<string> CorruptedFiles { get; private set; }
		public List<string> Sections { get; set; }

		#region Initialize methods
		public SyvenorDefDirStatus(SdOs.OsArchitecture osArch)
		{
			OsArch = osArch;
			MissingFiles = new List<string>();
			CorruptedFiles = new List<string>();
			Sections = new List<string>();

		}

		/// <summary>
		/// With the one-argument constructor Sections stays empty, so CheckRequiredFiles checks
		/// nothing unless Sections is set.
		/// </summary>
		public SyvenorDefDirStatus(SdOs.OsArchitecture osArch, SyvenorDefDirTbl.Type type) : this (osArch)
		{
			Sections = new CatalogSection(osArch).GetDefSection(type);
		}


		#endregion

		/// <summary>
		/// Checks the files of each catalog section for missing and corrupted files.
		/// </summary>
		[TESTED]
		public void CheckRequiredFiles(Dictionary<string, SyvenorDefFile> defFileList)
		{
			// A file listed under two of the chosen sections is checked once per section and so
			// can be recorded twice.
			foreach (var section in Sections)
			{
				foreach (var file in GetFilesInSection(section, defFileList))
				{
					if (_Exclude16BitFiles.Contains(file.File.Name.ToLower()))
						continue;

					CheckIfMissing(file);
					CheckIfCorrupted(file);
				}
			}
		}

		private List<SyvenorDefFile> GetFilesInSection(string section, Dictionary<string, SyvenorDefFile> defFileList)
		{
			var filesInSection = new List<SyvenorDefFile>();
			foreach (var defFile in defFileList)
			{
				var defSections = defFile.Value.Section;
				if (defSections.FindIndex(p => p == section) != -1)
					filesInSection.Add(defFile.Value);
			}
			return filesInSection;
		}

		private void CheckIfMissing(SyvenorDefFile defFile)
		{
			if (defFile.File.Name.Equals("iron.sig", StringComparison.OrdinalIgnoreCase) ||
				defFile.File.Name.Equals("iron.grd", StringComparison.OrdinalIgnoreCase))
				return;  // These 2 files do not exist
			if (!defFile.InDir)
				MissingFiles.Add(defFile.File.Name); 
		}

		private void CheckIfCorrupted(SyvenorDefFile defFile)
		{
			// A file counts as corrupted only when it exists and is listed in the guard file.
			// Because Sha1Status starts as CatFileMissing, such a file that was never given a
			// status also lands here.
			if (defFile.InDir &&
				defFile.InVGrd &&
				defFile.Sha1Status != SyvenorDefFileTbl.Sha1Status.Matched)
				CorruptedFiles.Add(defFile.File.Name);
		}

		internal void Write(Db db, string syvenorDefDirGuid)
		{
			var sql = new Sql<SyvenorDefDirStatusTbl>(db);
		
			sql
				.AddField(SyvenorDefDirStatusTbl.GuidFK, syvenorDefDirGuid)
				.AddField(SyvenorDefDirStatusTbl.OsArch, OsArch.ToString())
				.AddField(SyvenorDefDirStatusTbl.MissingFiles, SqlInst.Delimit(MissingFiles))
				.AddField(SyvenorDefDirStatusTbl.MissingCnt, MissingFiles.Count)
				.AddField(SyvenorDefDirStatusTbl.CorruptedFiles, SqlInst.Delimit(CorruptedFiles))
				.AddField(SyvenorDefDirStatusTbl.CorruptedCnt, CorruptedFiles.Count)
				.AddField(SyvenorDefDirStatusTbl.Sections, SqlInst.Delimit(Sections))
				.Insert();
		}

		internal static void Read(Db db, string guid, List<SyvenorDefDirStatus> statusList)
		{
			var sql = new Sql<SyvenorDefDirStatusTbl>(db);
			
			// The order of these fields fixes the ItemArray indexes 0 to 3 that AddDefStatus
			// reads.
			sql
				.AddFields(
					SyvenorDefDirStatusTbl.OsArch,
					SyvenorDefDirStatusTbl.MissingFiles,
					SyvenorDefDirStatusTbl.CorruptedFiles,
					SyvenorDefDirStatusTbl.Sections)
				 .Where.And(
					SyvenorDefDirStatusTbl.GuidFK, SqlWhere.Operator.EQ, guid);
			// Rows are appended to statusList, and a swallowed DbException leaves whatever had
			// already been added.
			try
			{
				var table = sql.ExecuteRows();
				foreach (DataRow row in table.Rows)
					statusList.Add(AddDefStatus(db, row));
			}
			catch (DbException )
			{
			}
		}

		private static SyvenorDefDirStatus AddDefStatus(Db db, DataRow defStatusRow)
		{
			// The object initializer replaces the empty lists the constructor created with the
			// stored delimited strings split back into lists.
			var status = new SyvenorDefDirStatus(SdConvert.ChangeType<SdOs.OsArchitecture>(defStatusRow.ItemArray[0].ToString()))
			{
				MissingFiles = SdString.ToList(defStatusRow.ItemArray[1].ToString()),
				CorruptedFiles = SdString.ToList(defStatusRow.ItemArray[2].ToString()),
				Sections = SdString.ToList(defStatusRow.ItemArray[3].ToString())
			};
			return status;
		}
	}
}
