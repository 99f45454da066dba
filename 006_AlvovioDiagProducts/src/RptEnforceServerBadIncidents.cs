/*
 * Checks the Enforce server's Protect\incidents folder for files with a .bad extension and reports
 * the outcome. Run sets the status, adds at most one test row and rewrites _Title, which the Title
 * property returns, so Title reflects the result only after Run. Any exception during the lookup
 * is logged and the status becomes ERROR.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;
using Alvovio.Help;
using Alvovio.Diag.Os;
using Alvovio.Help.DC;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag;

namespace Alvovio.Diag.Products
{
	public class RptEnforceServerBadIncidents : Reporter
	{
		/// <summary>
		/// Starts as the bad-incidents key. Run replaces it with the no-bad key on the empty and
		/// clean paths, and on ERROR it keeps whatever value it already held.
		/// </summary>
		private string _Title = "EnforceSvrBadIncidents_LT";

		public override string TitleForReporting
		{
			get { return "Did DLP Enforce server receive corrupted incidents?"; }
		}

		public override ProdScan.CategoryType Category
		{
			get { return ProdScan.CategoryType.Logs; }
		}

		public override string ShortName
		{
			get { return "Enforce"; }
		}

		public override string Overview
		{
			get { return String.Empty; }
		}

		public override string Problem
		{
			get { return String.Empty; }
		}

		public override string Title
		{
			get { return _Title; }
		}

		public override List<Framework.RptKb> RptKbList
		{
			get { return new List<Framework.RptKb>(); }
		}

		public override SdCmdTbl.Status Run()
		{
			SdCmdTbl.Status status = SdCmdTbl.Status.PASSED;
			try
			{
				string incidentsPath = SdPath.ConvertDirectorySeparatorChar(Path.Combine(FsRegMap.GetPath(Db, "Enforce.InstallPath"), "Protect\\incidents"));
				IDirectoryInfo incidentsFolder = Os.DirectoryInfo.LookupByPath(Db, incidentsPath, SystemView.Native);
				// A missing folder yields null here, so an absent folder and an empty one both
				// take the warning branch below.
				ICollection<IFileInfo> fileInfoCollection = incidentsFolder == null ? null : incidentsFolder.GetFiles(SystemView.Native);

				if ((fileInfoCollection == null) || (fileInfoCollection.Count <= 0))  // Then the incidents folder is empty/absent
				{
					status = SdCmdTbl.Status.WARNING;
					_Title = "EnforceSvrNoBadIncidents_LT";
					AddTest(new RptTestSingleCol("BadIncidents", SdRptTbl.StatusType.Warning, "EnforceNoIncidents_LT"));
					return status;
				}

				foreach (IFileInfo fileInfo in fileInfoCollection)
				{
					// Returns on the first match, so one Failed row is added however many .bad
					// files exist, while the command status is still WARNING.
					if (fileInfo.Extension.CompareTo(".bad") == 0) // This is a corrupt incident
					{
						status = SdCmdTbl.Status.WARNING;
						_Title = "EnforceSvrBadIncidents_LT";
						AddTest(new RptTestSingleCol("BadIncidents", SdRptTbl.StatusType.Failed, "EnforceCorruptIncidents_LT"));
						return status;
					}
				}

				// A folder with files but no ".bad" extension returns PASSED.
				status = SdCmdTbl.Status.PASSED;
				_Title = "EnforceSvrNoBadIncidents_LT";
			}
			catch (Exception e)
			{
				e.ReportTo(ReportException.To.Log, Db);
				status = SdCmdTbl.Status.ERROR;
			}
			return status;
		}
	}
}
