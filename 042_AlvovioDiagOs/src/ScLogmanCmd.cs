/*
 * Runs LogMan.exe for an import, start, stop or delete of a collector, or cmd.exe running logman
 * query with append redirection. ScLogmanCmds.Run passes itself to each item's Collect, which
 * resolves the output file name and, for IMPORT, the quoted XML path. Collect then builds the
 * options with GetExeOptions, copies its settings into an ScExternalCmd and runs it through
 * StartCommand. GetExeOptions must come after the import path is quoted, because it writes the
 * embedded XML to that path and also places the path on the command line. Each item's CmdStatus is
 * merged into the collector's worst status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Windows.Markup;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Os
{
	/// <summary>
	/// One logman action; sCmd holds the collector passed to Collect, and StartCommand and
	/// CollectPerfMonFiles both rely on Collect having set it.
	/// </summary>
	public class ScLogmanCmdItem : ScriptItem
	{
		public string ViewPath { get; set; }
		public string OutputFilename { get; set; }
		public string XMLImportFileName { get; set; }
		public string EmbeddedXMLFile { get; set; }
		public ExpandBy ImportFileExpandBy { get; set; }
		public ScExternalCmd.CollectionDestType FileDestination { get; set; }
		public string DirInArchive { get; set; }
		public string CollectorName { get; set; }
		public LogManCommands LogManCommand { get; set; }
		public bool SendToETS { get; set; }

		internal string ExeOptions;
		public SdCmdTbl.Status CmdStatus = SdCmdTbl.Status.ERR_UNKNOWN;
		internal Collector sCmd;
		internal string ExePath = @"%windir%\System32\";
		internal string ExeName = "LogMan.exe";
		internal bool RunUnrestricted = true;
		internal ExpandBy ExpandBy = ExpandBy.UseNotDefined;

		public enum LogManCommands
		{
			IMPORT,
			START,
			STOP,
			DELETE,
			QUERY
		}
		/// <summary>
		/// Starts with /C so cmd.exe runs logman, and ends with the append-redirection operator;
		/// SendToETS inserts -ets just before it.
		/// </summary>
		internal string sQuery = " /C logman query >> ";
		/// <summary>
		/// Each format wraps the collector name in quotes; import adds the already-quoted XML path
		/// as its second argument.
		/// </summary>
		internal string sImportFmt = " import \"{0}\" -xml {1} ";
		internal string sStartFmt = " start \"{0}\" ";
		internal string sStopFmt = " stop \"{0}\" ";
		internal string sDeleteFmt = " delete \"{0}\" ";

		public ScLogmanCmdItem()
		{
			FileDestination = ScExternalCmd.CollectionDestType.TempDir;
		}

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.LinkDemand, UnmanagedCode = true)]
		public void Collect(Collector scriptCmd)
		{
			sCmd = scriptCmd;
			ScExternalCmd sCmdLogman = new ScExternalCmd();

			//Get the outputfile name
			if (LogManCommand == LogManCommands.QUERY)
			{
				// The name takes a number from the shared serial, e.g. Logman_Query_1.txt on the
				// first call in the process, and StartCommand then takes the next number.
				if (string.IsNullOrEmpty(OutputFilename))
					OutputFilename = "Logman_Query_" + NextSerial() + ".txt";

				// These overwrite the item's own fields, so the cmd.exe settings stay on this item
				// for any later Collect.
				ExeName = "cmd.exe";
				ExePath = @"%windir%\system32";
				ExpandBy = ExpandBy.UseNotDefined;
			}

			else
			{
				// Every non-query action sets the output name to a single space, replacing any
				// configured value.
				OutputFilename = " ";
			}

			//Need to get the xml path if IMPORT
			if (LogManCommand == LogManCommands.IMPORT)
			{
				//if expand from registry lookup base on lookup table
				if ((ImportFileExpandBy == ExpandBy.Registry) || (ImportFileExpandBy == ExpandBy.Guid_Registry))
					XMLImportFileName = ExpandFromReg.Value(scriptCmd.Db,
						ImportFileExpandBy, XMLImportFileName, scriptCmd.RowId, new ObjectName(this));

					//otherwise lookup base on languagedata table
				else
					XMLImportFileName = Expand.Value(scriptCmd.Db,
						ImportFileExpandBy, XMLImportFileName, scriptCmd.RowId, new ObjectName(this));

				//Add double quote to handle filenames that have spaces in them
				XMLImportFileName = XMLImportFileName.Insert(0, "\"");
				// With the quote inserted just above, C:\t\a b.xml becomes "C:\t\a b.xml"; if the
				// lookup returns null, Insert throws and ScLogmanCmds.Run logs the exception.
				XMLImportFileName += "\"";
			}

			//get the options for logman
			ExeOptions = GetExeOptions();

			sCmdLogman.ExeName = ExeName;
			sCmdLogman.ExePath = ExePath;
			sCmdLogman.ExpandBy = ExpandBy;
			sCmdLogman.FileDestination = FileDestination;
			sCmdLogman.ExeOptions = ExeOptions;
			sCmdLogman.OutputFilename = OutputFilename;
			sCmdLogman.RunUnrestricted = RunUnrestricted;
			sCmdLogman.DirInArchive = DirInArchive;

			StartCommand(sCmdLogman);
		}

		/// <summary>
		/// Shared by every item in the process; the pre-increment makes the first value 1.
		/// </summary>
		private static int serial;
		private static int NextSerial()
		{
			return ++serial;
		}
		/// <summary>
		/// Wraps the single command in an ScExternalCmds batch that runs under a name such as
		/// Name.STOP.2, then copies the batch status into CmdStatus for the collector to merge.
		/// </summary>
		internal void StartCommand(ScExternalCmd Command)
		{
			ScExternalCmds sCmds = new ScExternalCmds();
			sCmds.Commands.Add(Command);
			sCmds.DirectCmd(new ObjectName(this), Name + "." + LogManCommand.ToString() + "." + NextSerial(), sCmd);
			CmdStatus = sCmds.CmdStatus;
		}
		internal string GetExeOptions()
		{
			string sOptions = string.Empty;
			// Quotes are removed so the name cannot break the quoting added by the formats; a null
			// name becomes empty, so START gives start "".
			string sCollectorName = (CollectorName ?? string.Empty).Replace("\"", "");
			if (LogManCommand == LogManCommands.IMPORT)
			{
				// Writes the embedded XML to XMLImportFileName before the path goes into the
				// options; a failed write is only logged, and logman still runs.
				EmbeddedXmlToXMLImportFile();
				sOptions = string.Format(sImportFmt, sCollectorName, XMLImportFileName);
			}
			if (LogManCommand == LogManCommands.START)
			{
				sOptions = string.Format(sStartFmt, sCollectorName);
			}
			if (LogManCommand == LogManCommands.STOP)
			{
				sOptions = string.Format(sStopFmt, sCollectorName);
			}
			if (LogManCommand == LogManCommands.DELETE)
			{
				sOptions = string.Format(sDeleteFmt, sCollectorName);
			}

			if (LogManCommand == LogManCommands.QUERY)
			{
				// With ETS on, the flag goes before the redirection: " /C logman query -ets >> ".
				sOptions = SendToETS ? sQuery.Replace(" >> ", " -ets >> ") : sQuery;
			}

			// This is added for every other command type; QUERY places it before the redirection.
			if (SendToETS && LogManCommand != LogManCommands.QUERY)
				sOptions += " -ets";

			return sOptions;
		}
		internal void EmbeddedXmlToXMLImportFile()
		{
			//Extract file from resource
			Assembly asm = Assembly.GetExecutingAssembly();
			StreamReader SR = null;
			try
			{
				// A missing resource or a null EmbeddedXMLFile makes this throw; the error is
				// logged, SR stays null and no file is written.
				SR = new StreamReader(asm.GetManifestResourceStream(EmbeddedXMLFile), true);
			}
			catch (Exception ex)
			{
				using (Db db = App.Current.Sdb.OpenDb())
				{
					new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.ERROR, "Exception Caught during XmlIn.Read(): " + ex.ToString()).Write(db);
				}
			}

			string xml = null;
			if (SR != null)
			{
				xml = SR.ReadToEnd();
				xml = xml.Replace("%~%", App.Current.PrivateTempDir);
				SR.Close();
			}

			//Extract filename from handle
			if (xml != null)
			{
				try
				{
					// The quotes added in Collect are removed to get the file path; the file is
					// overwritten and written as UTF-16.
					StreamWriter SW = new StreamWriter(XMLImportFileName.Replace("\"", ""), false, Encoding.Unicode);
					SW.Write(xml);	//write the xml string
					SW.Close();
				}
				catch (Exception ex)
				{
					using (Db db = App.Current.Sdb.OpenDb())
					{
						new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.ERROR, "Exception Caught during XmlOut.Write(): " + ex.ToString()).Write(db);
					}
				}
			}
		}

		/// <summary>
		/// Collect the Performance monitors files
		/// </summary>
		internal void CollectPerfMonFiles()
		{
			// Gathers the files under the PELVEZO folder of the private temp directory through a
			// one-item ScBinaryFiles batch, using the collector saved by Collect.
			ScBinaryFile sFile = new ScBinaryFile();
			sFile.ExpandBy = ExpandBy.UseApp;
			string sSearchPath = App.Current.PrivateTempDir + @"\PELVEZO\**\*.*";
			sSearchPath = sSearchPath.Replace("\"", "");
			sFile.Path = sSearchPath;
			sFile.SystemView = SystemView.Current;


			if (!string.IsNullOrEmpty(DirInArchive))
			{
				sFile.DirInArchive = DirInArchive;
			}

			ScBinaryFiles files = new ScBinaryFiles();
			files.Items.Add(sFile);
			// Name and the DirectCmd name each take their own serial, so they differ by one, e.g.
			// .3 and .4.
			files.Name = Name + "." + LogManCommand.ToString() + "." + NextSerial();
			files.DirectCmd(new ObjectName(this), Name + "." + LogManCommand.ToString() + "." + NextSerial(), sCmd);

		}
	}


	/// <summary>
	/// Items written as child elements in XAML go into Commands, and Run processes them in list
	/// order.
	/// </summary>
	[ContentProperty("Commands")]
	public class ScLogmanCmds : Collector
	{
		public List<ScLogmanCmdItem> Commands { get; private set; }

		/// <summary>
		/// Constructor for the collector.
		/// </summary>
		public ScLogmanCmds()
		{
			Commands = new List<ScLogmanCmdItem>();
		}

		/// <summary>
		/// Run never resets this field, so a second Run starts from the worst status already seen.
		/// </summary>
		private Tables.SdCmdTbl.Status _CmdStatus = Tables.SdCmdTbl.Status.ERR_UNKNOWN;

		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
		public override Tables.SdCmdTbl.Status Run()
		{
			foreach (ScLogmanCmdItem command in Commands)
			{
				try
				{
					// An item that throws is logged and skipped: its CmdStatus is not merged, and
					// later items still run.
					command.Collect(this);

					//Keep track of worst status
					if (_CmdStatus < command.CmdStatus)
						_CmdStatus = command.CmdStatus;
				}
				catch (Exception ex)
				{
					Log(new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.ERROR, "Exception Caught: " + ex.ToString()));
				}
			}

			return _CmdStatus;
		}

		protected override bool AddNameToSource
		{
			get
			{
				return true;
			}
		}
	}

}
