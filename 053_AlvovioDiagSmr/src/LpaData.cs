/*
 * Collects the results of one threat analysis pass (services, tests, programs without files,
 * registry value UIDs and files) and writes them to the database in one transaction through Save.
 * Save writes programs before services because WriteProgram fills the static ServiceMap from
 * service-key side effects, and the service loop then uses it to link each service to a file UID.
 * After the data rows, Save registers the grid, panel and list views that present them. Only after
 * the commit does it mark the scan completed, add the saved file UIDs to TestedFiles and mark
 * every registry value as saved.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Linq;
using Alvovio.Diag.Framework.Win.SMR;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Smr.ThreatScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Views;
using Sql = Alvovio.Diag.Framework.Sql;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Smr
{
	public class LpaData
	{
		// Constants
		private const string ServicesKey = @"hkey_local_machine\system\currentcontrolset\services\";

		/// <summary>
		/// Static, so it outlives each instance: maps lower-cased service key names to the UID of
		/// the file whose program touched that key. WriteProgram fills it and the service loop in
		/// Save reads it.
		/// </summary>
		static private Dictionary<string, long> ServiceMap = new Dictionary<string, long>();

		/// <summary>
		/// Service key name to image path; adding a key again overwrites the earlier path.
		/// </summary>
		private Dictionary<string, string> _Services = new Dictionary<string, string>();
		/// <summary>
		/// AddTests replaces this list rather than appending to it.
		/// </summary>
		internal List<Tables.SmrLpTest> _Tests = new List<Tables.SmrLpTest>();
		private List<SmrProgram> _NonfilePrograms = new List<SmrProgram>();
		/// <summary>
		/// Registry value UID to whether it has already been saved; false means pending, and Save
		/// sets every entry to true after a successful commit.
		/// </summary>
		private Dictionary<long, bool> _RegValues = new Dictionary<long, bool>();
		private List<Item> _Files = new List<Item>();

		/// <summary>
		/// Static set of file UIDs added after each successful Save, shared by all instances.
		/// </summary>
		internal static readonly Set<long> TestedFiles = new Set<long>();

		internal void AddService(string keyname, string file_path) {
			_Services[keyname] = file_path;
		}

		internal void AddTests(List<Tables.SmrLpTest> tests) {
			// A second call drops the tests passed by the first.
			_Tests = tests;
		}

		internal void AddPrograms(IEnumerable<SmrProgram> programs) {
			_NonfilePrograms.AddRange(programs);
		}

		internal void AddRegValues(IEnumerable<long> uids) {
			foreach (long uid in uids) {
				// Existing entries are left alone, so a UID that is already saved (true) is not
				// reset to pending by being added again.
				if (!_RegValues.ContainsKey(uid))
					_RegValues[uid] = false;
			}
		}

		internal void AddFile(Item file) {
			_Files.Add(file);
		}

		internal IList<Item> Files { get { return _Files; } }

		/// <summary>
		/// Any exception inside the try rolls the transaction back and is rethrown, so the settings
		/// update and cache merges after it run only on success.
		/// </summary>
		internal void Save(Framework.Db db, BackgroundWorker worker) {
			Sql.TransactionBegin(db);
			try {
				// Files
				foreach (SmrProgram program in _NonfilePrograms) {
					WriteProgram(db, program);
					worker.CheckForCancel();
				}
				foreach (Item file in _Files) {
					String filename = file.NativePath;
					try {
						// If GetFileName throws, filename keeps the full native path.
						filename = Path.GetFileName(filename);
					} catch {
					}

					SmrLpFile lpFile = new SmrLpFile(file.UID, filename, file.Type) { Score = file.LPScore, Status = file.LPStatus, StatusSource = file.LPStatusSource };
					// The reputation row is written first because the id its Write returns is
					// stored on the file row.
					if (file.ReputationResponse != null)
						lpFile.RepId = BuildSmrRep(file.UID, file.ReputationResponse).Write(db);
					lpFile.Write(db);

					if (file.Program != null)
						WriteProgram(db, file.Program, file);

					worker.CheckForCancel();
				}

				// Tests
				foreach (Tables.SmrLpTest test in _Tests)
					test.Write(db);

				// Registry values
				foreach (KeyValuePair<long, bool> pair in _RegValues) {
					// Only pending values are written, so a repeated Save on the same instance
					// does not write them twice.
					if (!pair.Value) {
						new SmrLpRegValue(pair.Key).Write(db);
						worker.CheckForCancel();
					}
				}
				// The registry view is saved whenever any UIDs were added, even if all of them
				// were already saved.
				if (_RegValues.Count > 0)
					LpaRegistry.SaveView(db);

				//We need to match up a file_uid to service.
				foreach (KeyValuePair<string, string> kvp in _Services) {
					long file_uid;
					// A service whose key no side effect mapped is written with file UID 0.
					if (ServiceMap.TryGetValue(kvp.Key, out file_uid)) {
						new SmrLpService(file_uid, kvp.Key, kvp.Value).Write(db);
					} else {
						new SmrLpService(0, kvp.Key, kvp.Value).Write(db);
					}
				}

				this.AddLpaViewerViews(db);
				Sql.TransactionEnd(db);
			} catch {
				Sql.TransactionRollBack(db);
				throw;
			}
			// Runs after the commit and outside the transaction, so a failure here does not undo
			// the saved rows.
			ThreatScanSettings.Current.OnScanCompleted();
			ThreatScanSettings.Write(db);

			// Merge local test cache
			foreach (Item file in Files)
				TestedFiles.Add(file.UID);
			// Enumerates a copy of the keys so the dictionary can be written during the loop.
			foreach (long uid in new List<long>(_RegValues.Keys))
				_RegValues[uid] = true;
		}

		/// <summary>
		/// A null response gives null; otherwise SmrFileRep classifies the reputation from its
		/// value and FirstSeen date and maps the prevalence band separately.
		/// </summary>
		public static SmrRep BuildSmrRep(long fileuid, SmrReputation rep) {
			if (rep == null)
				return null;

			SmrRepTbl.RepType repType = SmrFileRep.Reputation(rep.Reputation, rep.FirstSeen);
			SmrRepTbl.PrevalenceType preType = SmrFileRep.Prevelance(rep.PrevalenceBand);

			return new SmrRep(fileuid, repType, rep.FirstSeen, preType);
		}

		/// <summary>
		/// Registry-value programs skip the reputation lookup. For the others, a FirstSeen in year
		/// 1601 sends Good or Bad dispositions straight to Submit. Any exception from the lookup,
		/// including a null response read at rep.FirstSeen, is swallowed and leaves rep as it was
		/// before the failing step.
		/// </summary>
		public static SmrLpFileTbl.StatusType GetProgramStatus(SmrProgram program) {
			SmrReputation rep = null;
			if (program.Type != ProgramType.RegistryValue)
				try {
					rep = program.AsFileTarget().GetReputationInformation();
					if (rep.FirstSeen.Year == 1601)
						if (program.Disposition == ProgramDisposition.Good || program.Disposition == ProgramDisposition.Bad)
							return SmrLpFileTbl.StatusType.Submit;
				} catch (Exception) {
				}

			return GetStatusType(program, rep);
		}

		/// <summary>
		/// Example: Good with a reputation classed Suspicious or Bad gives Submit, and Good with no
		/// reputation gives Remove. Not_Known_Good and Not_Known_Bad give Investigate. Bad and any
		/// disposition not listed give Submit.
		/// </summary>
		private static SmrLpFileTbl.StatusType GetStatusType(SmrProgram program, SmrReputation rep) {
			switch (program.Disposition) {
				case ProgramDisposition.Good:
					if (rep != null) {
						SmrRepTbl.RepType type = SmrFileRep.Reputation(rep.Reputation, rep.FirstSeen);
						if (type == SmrRepTbl.RepType.Bad || type == SmrRepTbl.RepType.Suspicious)
							return SmrLpFileTbl.StatusType.Submit;
					}
					return SmrLpFileTbl.StatusType.Remove;
				case ProgramDisposition.Bad:
					return SmrLpFileTbl.StatusType.Submit;
				case ProgramDisposition.Not_Known_Good:
				case ProgramDisposition.Not_Known_Bad:
					return SmrLpFileTbl.StatusType.Investigate;
			}
			return SmrLpFileTbl.StatusType.Submit;
		}

		/// <summary>
		/// Writes the program row, then one side-effect row per side effect under the returned id.
		/// When file is null (non-file programs), no file id, hashes, version info or ServiceMap
		/// entries are recorded.
		/// </summary>
		private void WriteProgram(Framework.Db db, SmrProgram program, Item file = null) {
			SmrFile smrFile = new SmrFile(0, program.Type) {
				Name = Framework.Smr.GetFilenameOrRegistryName(program.Target, program.Type),
				Status = GetProgramStatus(program),
				SmrDisposition = program.Disposition.ToString(),
				SmrReason = program.Reason.ToString(),
				SmrRecommendedAction = program.RecommendedAction.ToString(),
				SmrTarget = program.Target,
				// SmrSHA256 will be set below.
				// SmrType is initialized through SmrFile constructor.
				VIDs = FormatVIDs(program.GetVIDs())
			};

			if (file != null) {
				smrFile.FileId = file.UID;
				smrFile.SmrMD5 = file.MD5;
				smrFile.SmrSHA256 = file.SHA256;
				try {
					// Version lookup failures are swallowed, and the row is then written without
					// company, product or version.
					FileVersion version = FileVersion.Lookup(db, file.UID);
					if (version != null) {
						smrFile.FileCompany = version.CompanyName;
						smrFile.FileProduct = version.ProductName;
						smrFile.FileVersion = version.Version;
					}
				} catch {
				}
			}

			long ProgramId = smrFile.Write(db);
			foreach (Framework.Win.SMR.SmrSideEffect side in program.GetSideEffects()) {
				new Tables.SmrSideEffect(ProgramId, side.Target, side.Type.ToString()).Write(db);
				// Example: target
				// hkey_local_machine\system\currentcontrolset\services\Foo\ImagePath loses the
				// prefix to give Foo\ImagePath, is cut at the backslash by TruncateAt, and maps
				// foo to file.UID. A later program touching the same key overwrites the mapping.
				if (side.Target.StartsWith(LpaData.ServicesKey, StringComparison.CurrentCultureIgnoreCase) && file != null) {
					string modifiedTarget = side.Target.Substring(LpaData.ServicesKey.Length);
					modifiedTarget = modifiedTarget.TruncateAt('\\');
					ServiceMap[modifiedTarget.ToLower()] = file.UID;
				}
			}
		}

		/// <summary>
		/// Each VID is written in uppercase hex, e.g. 10 and 255 become A and FF, and appended with
		/// a comma delimiter through AppendDelimited; a null list gives an empty string.
		/// </summary>
		private string FormatVIDs(List<uint> vids) {
			if (vids == null) return "";

			var formatted = new StringBuilder();
			foreach (uint vid in vids)
				formatted.AppendDelimited(vid.ToString("X"), ",");

			return formatted.ToString();
		}

		/// <summary>
		/// Selects which WHERE clause AddInsightGrid applies.
		/// </summary>
		private enum InsightFilterType {
			None,
			Reputation,
			Status,
			Missing,
			Unsigned,
		}

		private void AddLpaViewerViews(Framework.Db db) {
			// Writes the unfiltered file grid first, then five reputation grids with Rep 4 down to
			// 0, four status grids with 2, 3, 5 and 4, then the missing and unsigned grids.
			this.AddInsightGrid(db);
			this.AddInsightGrid(db, InsightFilterType.Reputation, "ThreatAnalysis_LT\\Files_LT\\ByReputation_LT\\" + @"\\\\Trusted_LT", 4);
			this.AddInsightGrid(db, InsightFilterType.Reputation, "ThreatAnalysis_LT\\Files_LT\\ByReputation_LT\\" + @"\\\Good_LT", 3);
			this.AddInsightGrid(db, InsightFilterType.Reputation, "ThreatAnalysis_LT\\Files_LT\\ByReputation_LT\\" + @"\\Unknown_LT", 2);
			this.AddInsightGrid(db, InsightFilterType.Reputation, "ThreatAnalysis_LT\\Files_LT\\ByReputation_LT\\" + @"\Suspicious_LT", 1);
			this.AddInsightGrid(db, InsightFilterType.Reputation, "ThreatAnalysis_LT\\Files_LT\\ByReputation_LT\\" + @"Bad_LT", 0);
			this.AddInsightGrid(db, InsightFilterType.Status, "ThreatAnalysis_LT\\Files_LT\\ByStatus_LT\\" + @"\\\Good_LT", 2);
			this.AddInsightGrid(db, InsightFilterType.Status, "ThreatAnalysis_LT\\Files_LT\\ByStatus_LT\\" + @"\\Investigate_LT", 3);
			this.AddInsightGrid(db, InsightFilterType.Status, "ThreatAnalysis_LT\\Files_LT\\ByStatus_LT\\" + @"\Submit_LT", 5);
			this.AddInsightGrid(db, InsightFilterType.Status, "ThreatAnalysis_LT\\Files_LT\\ByStatus_LT\\" + @"Remove_LT", 4);
			this.AddInsightGrid(db, InsightFilterType.Missing, "ThreatAnalysis_LT\\Files_LT\\MissingInaccessible_LT");
			this.AddInsightGrid(db, InsightFilterType.Unsigned, "ThreatAnalysis_LT\\Files_LT\\WithoutValidSignature_LT");

			// Processes panel hosted as a user control from the named assembly and type.
			new ScUserControlView(new ObjectName(), "ThreatAnalysis_LT\\Processes_LT", "SharedUi3.dll", "Alvovio.Diag.Ui.Net3.ThreatProcessesPanel").Write(db);

			// Compressed text list of the files in the LpaAutorun group.
			ViewFileList files = new ViewTextFileList() { Format = FormatType.CompressedText, Groups = new List<string> { "LpaAutorun" }, Path = "ThreatAnalysis_LT\\AutorunFiles_LT", Source = new ObjectName() };
			files.Write(db);

			this.AddServiceViews(db);
			this.AddAnalysisViews(db);
		}

		/// <summary>
		///  Function will provide a grid of the analyzed files
		/// </summary>
		/// <param name="db">database needed to query the files for analysis</param>
		/// <param name="filter">filters the results based on filter type that is in the InsightFilterType enum</param>
		/// <param name="Path">location within the GUI h3ierarchy that the report will be generated</param>
		/// <param name="Rep">Reputation filter: bad, susp, unknown, ...</param>
		private void AddInsightGrid(Framework.Db db, InsightFilterType filter = InsightFilterType.None, string Path = "ThreatAnalysis_LT\\Files_LT\\" + @"\All_LT", int Rep = -1) {
			//Start with a basic lists of all the columns were looking for
			Sql summary = new Sql(db, SmrLpFileTbl.ToString());
			// FileIdFK is selected so rows can be referenced, but it is hidden from display below.
			summary.AddFields(new Field[] { SmrLpFileTbl.FileIdFK, SmrLpFileTbl.Score_LTH, SmrLpFileTbl.Status_LTHD, SmrLpFileTbl.SourceStatus_LTHD, SmrLpFileTbl.Source_LTHD, SmrLpFileTbl.FileName_LTH, FsFiles.Extension_LTH, ProcessTbl.ProcessName_LTH, FsFiles.TimeModified_LTH, FsFiles.TimeCreated_LTH, FsFiles.Size_LTH, FsFiles.Attributes_LTH, FsFileVersion.FileVersion_LTH, FsFileVersion.CompanyName_LTH, FsFiles.IsProtected_LTH, FsDirectories.Path_LTH, FsFiles.MD5_LTH, FsFiles.SHA256_LTH });
			//Join Smr tables with FileId's that match up
			summary.Join(SqlInst.JoinType.JOIN, FsFiles.UID, SmrLpFileTbl.FileIdFK);
			summary.Join(SqlInst.JoinType.JOIN, FsFileVersion.FileUIDFK, SmrLpFileTbl.FileIdFK);
			summary.Join(SqlInst.JoinType.JOIN, FsDirectories.UID, FsFiles.ParentDirectory_LTH);
			summary.Join(SqlInst.JoinType.JOIN, ProcessModuleTbl.FileUidFK, SmrLpFileTbl.FileIdFK);
			summary.Join(SqlInst.JoinType.JOIN, ProcessTbl.ProcessID_LTH, ProcessModuleTbl.ProcessIDFK);

			//Define conditionals and filters
			switch (filter) {
				case InsightFilterType.Reputation:
					// Rep counts only from 0 to 4. Outside that range, including the default -1,
					// the grid stays unfiltered and SmrRepTbl is not joined.
					if (Rep > -1 && Rep < 5) {
						summary.Join(SqlInst.JoinType.JOIN, SmrRepTbl.FileIdFK, SmrLpFileTbl.FileIdFK);
						summary.Where = new SqlWhere("SmrRepTbl.RepI = " + Rep);
					}
					break;
				case InsightFilterType.Status:
					// The status filter accepts 0 to 5; other values leave the grid unfiltered.
					if (Rep > -1 && Rep < 6) {
						summary.Where = new SqlWhere("SmrLpFileTbl.StatusI = " + Rep);
					}
					break;
				case InsightFilterType.Missing:
					summary.Where = new SqlWhere("FsFiles.Exists_LTHD = 0");
					break;
				case InsightFilterType.Unsigned:
					summary.Where = new SqlWhere("FsFiles.SigStatusI != 4");
					break;
				// The All grid uses this case, so it shows every row the joins produce.
				case InsightFilterType.None:
					break;
			}

			//The purpose of this view is to filter and display data given to us by LpaViewer
			ScGridView view = new ScGridView(summary, new ObjectName(), Path, "SdvData.InsightGrid");
			//Remove numeric values that don't display information to the customer; we will use these for reference only
			view.Sql.FieldsNotDisplayed = new List<string> { SmrLpFileTbl.FileIdFK.ToString() };

			//Show file attributes as letters in the LPA grid
			view.Sql.FieldConverters = new List<string[]>();
			// Registers the converter that renders the attributes column as letters.
			view.Sql.FieldConverters.Add(Sql.DescribeConverter(FsFiles.Attributes_LTH, typeof(FileAttributesToLettersConverter)));
			view.Write(db);
		}

		/// <summary>
		/// Writes three service grids. The first shows all services with their file, reputation and
		/// hashes. The second shows services whose stored file id is empty. The third shows
		/// services with an empty display name, which the left join produces when no ServiceTbl row
		/// has the same key name, ignoring case.
		/// </summary>
		private void AddServiceViews(Framework.Db db) {
			Sql services = new Sql(db, SmrLpServiceTbl.ToString());
			//Show the union of all fields for now
			Field[] fields = new Field[] { SmrLpServiceTbl.KeyName_LTH, SmrLpServiceTbl.ImagePath_LTH, ServiceTbl.DisplayName_LTH, ServiceTbl.ServiceType_LTHD, ServiceTbl.Status_LTHD, SmrLpFileTbl.FileName_LTH, SmrRepTbl.Rep_LTHD, FsFiles.MD5_LTH, FsFiles.SHA256_LTH };
			services.AddFields(fields);
			//Use the FileIdFK to associate the rest of the fields to the .exe
			services.Join(SqlInst.JoinType.JOIN, SmrLpFileTbl.FileIdFK, SmrLpServiceTbl.LpFileIdFK);
			// lower() on both sides matches service names case-insensitively, and the left join
			// keeps services that have no ServiceTbl row.
			services.Join(@"left JOIN ServiceTbl ON lower(ServiceTbl.ServiceName_LTH) = lower(SmrLpServiceTbl.KeyName_LTH)");
			services.Join(SqlInst.JoinType.JOIN, SmrRepTbl.FileIdFK, SmrLpServiceTbl.LpFileIdFK);
			services.Join(SqlInst.JoinType.JOIN, FsFiles.UID, SmrLpFileTbl.FileIdFK);
			//Sort by services name
			services.AddOrderBy(SmrLpServiceTbl.KeyName_LTH);
			ScGridView grid = new ScGridView(services, new ObjectName(), "ThreatAnalysis_LT" + @"\ControlServices_LT" + @"\All_LT", "SdvData.Grid");
			grid.Write(db);

			//Report services that we weren't able to assoicate with a file
			Sql services2 = new Sql(db, SmrLpServiceTbl.ToString());
			//Show the union of all fields for now
			Field[] fields2 = new Field[] { SmrLpServiceTbl.KeyName_LTH, SmrLpServiceTbl.ImagePath_LTH };
			services2.AddFields(fields2);
			//If nothing is associated with the service it's a problem
			SqlWhere where = new SqlWhere();
			where.And(SmrLpServiceTbl.LpFileIdFK, SqlWhere.Operator.Is, string.Empty);
			// Only key name and image path are shown, with no joins, so services without a file
			// still appear.
			services2.Where = where;
			//Sort by services name
			services2.AddOrderBy(SmrLpServiceTbl.KeyName_LTH);
			ScGridView grid2 = new ScGridView(services2, new ObjectName(), "ThreatAnalysis_LT" + @"\ControlServices_LT" + @"\NotAssociatedFile_LT", "SdvData.Grid");
			grid2.Write(db);

			//Report services that are not in the DisplayName
			Sql services4 = new Sql(db, SmrLpServiceTbl.ToString());
			//Show the union of all fields for now
			Field[] fields4 = new Field[] { SmrLpServiceTbl.KeyName_LTH, SmrLpServiceTbl.ImagePath_LTH, SmrLpFileTbl.FileName_LTH, SmrRepTbl.Rep_LTHD, FsFiles.MD5_LTH, FsFiles.SHA256_LTH };
			services4.AddFields(fields4);
			//Use the FileIdFK to associate the rest of the fields to the .exe
			services4.Join(SqlInst.JoinType.JOIN, SmrLpFileTbl.FileIdFK, SmrLpServiceTbl.LpFileIdFK);
			services4.Join(@"left JOIN ServiceTbl ON lower(ServiceTbl.ServiceName_LTH) = lower(SmrLpServiceTbl.KeyName_LTH)");
			services4.Join(SqlInst.JoinType.JOIN, SmrRepTbl.FileIdFK, SmrLpServiceTbl.LpFileIdFK);
			services4.Join(SqlInst.JoinType.JOIN, FsFiles.UID, SmrLpFileTbl.FileIdFK);

			SqlWhere where1 = new SqlWhere();
			where1.And(ServiceTbl.DisplayName_LTH, SqlWhere.Operator.Is, string.Empty);
			//If the DisplayName is blank keep the user from seeing duplicate key names, this makes the grids name easier to read
			services4.AddFieldKeyword(SmrLpServiceTbl.KeyName_LTH, SqlInst.Keyword.DISTINCT);
			services4.Where = where1;
			//Sort by services name
			services4.AddOrderBy(SmrLpServiceTbl.KeyName_LTH);
			ScGridView grid4 = new ScGridView(services4, new ObjectName(), "ThreatAnalysis_LT" + @"\ControlServices_LT" + @"\NotInServices_LT", "SdvData.Grid");
			grid4.Write(db);
		}

		private void AddAnalysisViews(Framework.Db db) {
			// Builds one row per file that has a FileSigValidTest_LT row, since alias a is the
			// base test table. Each other test is left-joined under its own alias, so a missing
			// test yields an empty column. Each test column shows the value or result followed by
			// its score in brackets.
			Sql lp = new Sql(db, SmrLpTestTbl.ToString());
			// Full path made with || from the directory path, a backslash and the file name.
			lp.AddField(@"(dir.Path_LTH || '\' || file.FileName_LTH) AS FileName_LTH");
			lp.AddField(@"lp.Score_LTH AS TotalScore_LTH");
			lp.AddField(@"(a.Value_LTHD || ' (' || a.Score_LTH || ')') AS Signature_LTHD");
			lp.AddField(@"(b.Result_LTHD || ' (' || b.Score_LTH || ')') AS Reputation_LTHD");
			lp.AddField(@"(c.Value_LTHD || ' (' || c.Score_LTH || ')') AS FileSize_LTHD");
			lp.AddField(@"(d.Result_LTHD || ' (' || d.Score_LTH || ')') AS FileIsRecent_LTHD");
			lp.AddField(@"(e.Result_LTHD || ' (' || e.Score_LTH || ')') AS VersionInfo_LTHD");
			lp.AddField(@"(f.Result_LTHD || ' (' || f.Score_LTH || ')') AS MultExtensions_LTHD");
			lp.AddField(@"(g.Result_LTHD || ' (' || g.Score_LTH || ')') AS OsProtected_LTHD");
			lp.Join(@" a JOIN FSFiles file ON file.UID=a.FileIdFK AND a.Test_LTHD='FileSigValidTest_LT'");
			lp.Join(@" JOIN SmrLpFileTbl lp ON file.UID=lp.FileIdFK");
			lp.Join(@"LEFT JOIN SmrLpTestTbl b ON file.UID=b.FileIdFK AND b.Test_LTHD='FileRepTest_LT'");
			lp.Join(@"LEFT JOIN SmrLpTestTbl c ON file.UID=c.FileIdFK AND c.Test_LTHD='SmrTestFileSize_LT'");
			lp.Join(@"LEFT JOIN SmrLpTestTbl d ON file.UID=d.FileIdFK AND d.Test_LTHD='SmrTestRecentDate_LT'");
			lp.Join(@"LEFT JOIN SmrLpTestTbl e ON file.UID=e.FileIdFK AND e.Test_LTHD='SmrTestFileVersion_LT'");
			lp.Join(@"LEFT JOIN SmrLpTestTbl f ON file.UID=f.FileIdFK AND f.Test_LTHD='SmrTestMultipleExtensions_LT'");
			lp.Join(@"LEFT JOIN SmrLpTestTbl g ON file.UID=g.FileIdFK AND g.Test_LTHD='SmrTestOsProtected_LT'");
			// The directory join supplies the path used in the first column and in the sort order.
			lp.Join(@"JOIN FsDirectories dir ON file.ParentDirectory_LTH=dir.UID");
			lp.AddOrderBy("FileName_LTH");
			ScGridView grid = new ScGridView(lp, new ObjectName(), "ThreatAnalysis_LT" + @"\Analysis_LT\LPTests_LT");
			grid.Write(db);

			//Display SMR programs using to the LPA grid using the same mechinism.
			Sql pe = new Sql(db, SmrFileTbl.ToString());
			// The second grid lists the program rows written by WriteProgram, sorted by name.
			pe.AddFields(new Field[] { SmrFileTbl.Name, SmrFileTbl.Status_LTHD, SmrFileTbl.SmrTarget, SmrFileTbl.SmrType, SmrFileTbl.SmrReason, SmrFileTbl.SmrDisposition });
			pe.AddOrderBy("Name");
			ScGridView grid1 = new ScGridView(pe, new ObjectName(), "ThreatAnalysis_LT" + @"\Analysis_LT\PEResults_LT");
			grid1.Write(db);
		}
	}
}
