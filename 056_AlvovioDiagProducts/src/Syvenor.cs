using System.Collections.Generic;
using System.Reflection;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using System.IO;
using System;

namespace Alvovio.Diag.Products
{
	/// <summary>
	/// Collects files and registry for all Alvovio products. Not one single
	/// product.
	/// 
	/// This product creates a map file that looks a lot like:
	///   ProgramFiles.CommonFiles.Alvovio=D:\Program Files\Common Files\Alvovio Shared
	///   only directories are mapped.
	/// 
	/// </summary>
	public class Syvenor : ProductWrite
	{
		/// <summary>
		/// Also names the directory the product's xml file sits under.
		/// </summary>
		public const string ProductName = "SYVENOR_LT";		// name of the product and the directory the xml file is under
		public const string ProductShortName = "SYVENOR";

		public override string Name
		{
			get { return ProductName; }
			set { }
		}
		public override string ShortName
		{
			get { return ProductShortName; }
			set { }
		}

		public override ProductType Type
		{
			get { return ProductType.NonRtvscan; }
			set { }
		}

		/// <summary>
		/// Hidden from display; the class only collects directory maps for the vendor's shared
		/// folders.
		/// </summary>
		public override bool IsDisplayed
		{
			get { return false; }
			set { }
		}

		public override List<string> ProductFileXml
		{
			get { return new List<string> { "Syvenor.xml" }; }
		}

		public override Assembly Assembly
		{
			get { return Assembly.GetExecutingAssembly(); }
		}

		public override ObjectName Source
		{
			get { return new ObjectName(this); }
			set { }
		}

		public override void OnInit()
		{
			SetStatus();
		}

		public override void CollectProduct()
		{
			WriteDirs();
		}

		/// <summary>
		/// Hard-codes Installed and version "12.1" rather than detecting either.
		/// </summary>
		private ProductStatus SetStatus()
		{
			Status = ProductStatus.Installed;
			Version = "12.1";
			return Status;
		}

		/// <summary>
		/// Maps many standard Alvovio directories.
		/// </summary>
		private void WriteDirs()
		{
			/// <summary>
			/// Map Program Files Common Files Alvovio Shared.
			/// </summary>
			SystemView view = SdSystem.GetView(Db, SystemView.Default);

			string cfiles = GetWinFolder(view, "CommonProgramFiles");
			string sharedFiles;

			if (!string.IsNullOrEmpty(cfiles))
			{
				sharedFiles = Path.Combine(cfiles, "Alvovio Shared");
				if (!string.IsNullOrEmpty(sharedFiles))
				{
					MapDir(view, sharedFiles, "ProgramFiles.CommonFiles.AlvovioShared");
					MapDir(view, Path.Combine(sharedFiles, "Licenses"), "ProgramFiles.CommonFiles.AlvovioShared.Licenses");
					MapDir(view, Path.Combine(sharedFiles, "Definitions"), "ProgramFiles.CommonFiles.AlvovioShared.Definitions");
					MapDir(view, Path.Combine(sharedFiles, "SPManifests"), "ProgramFiles.CommonFiles.AlvovioShared.SPManifests");
				}
			}

			// Map Program Files Alvovio
			string pinfo = GetWinFolder(view, "ProgramFiles");
			if (!string.IsNullOrEmpty(pinfo))
			{
				MapDir(view, Path.Combine(pinfo, "Alvovio"), "ProgramFiles.Alvovio");
			}

			// Map ProgramFiles(x86)
			string x86info = string.Empty;
			try
			{
				// Read from the environment, not the Folders table; a missing variable, as on
				// 32-bit XP, throws DbException, which is swallowed so the x86 map is simply
				// skipped.
				x86info = OsVarTbl.Get<string>(Db, OsVarTbl.VarType.Env, "ProgramFiles(x86)", view);
			}
			catch (DbException) { }			// XP 32 bit machines don't have this set.

			if (!string.IsNullOrEmpty(x86info))
			{
				MapDir(view, Path.Combine(x86info, "Alvovio"), "ProgramFiles_x86.Alvovio");
			}

			// Map AppData\CommonAppData
			string winInfo = GetWinFolder(view, "CommonApplicationData");
			if (!string.IsNullOrEmpty(winInfo))
			{
				MapDir(view, Path.Combine(winInfo, "Alvovio"), "AppData.Alvovio");
				MapDir(view, Path.Combine(winInfo, "Alvovio Shared"), "AppData.AlvovioShared");
			}
		}

		// wrapper functions
		private string GetWinFolder(SystemView view, string folderName)
		{
			try
			{
				return OsVarTbl.Get<string>(Db, OsVarTbl.VarType.Folders, folderName, view);
			}
			catch (DbException) { }
			return string.Empty;
		}
	}
}
