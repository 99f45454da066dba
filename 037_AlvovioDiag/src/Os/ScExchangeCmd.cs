namespace Alvovio.Diag.Os
{
	using System;
	using System.IO;
	using System.Xml;


	using Alvovio.Diag.Framework;
	using Alvovio.Diag.Tables;
	using Alvovio.Diag.Framework.NativeApi.Cmd;
	using Alvovio.Diag.Framework.NativeApi;
	using Alvovio.Diag.Products;

	using Alvovio.Help;
	using Alvovio.Help.DC;

	#region Script Command

	/// <summary>
	/// Runs one Exchange cmdlet through the native API server, writes its output to a temp file in
	/// the chosen format, and collects that file.
	/// </summary>
	public class ScExchangeCmd : ScriptItem
	{
		public enum CollectionDestType
		{
			// COLLECT INTO THE SYSTEM DIAGNOSTICS DATABASE
			SDB = 0,

			// COLLECT INTO THE SDBZ FILE
			SDBZ = 1
		}

		public enum ExportFormat
		{
			// OUTPUT IS MOSTLY -- TEST -- READABLE
			Text,

			// OUTPUT TO CSV FORMAT -- NOT FULLY READABLE
			CSV,

			// OUTPUT TO XML FORMAT -- USEFUL FOR PARSING INTO THE DATABASE
			XML
		}

		public string Command { get; set; }
		public string Arguments { get; set; }

		// PATH THAT THE SDV VIEWER SHOULD ACCESS, TO OPEN THE REPORT FROM
		public string ViewPath { get; set; }

		// DETERMINES WHICH LOCATION THAT THE FILE SHOULD GO INTO
		public CollectionDestType Destination { get; set; }

		// DETERMINES THE FORMATTING OF THE REPORT -- THE EXCHANGE PW IS MORE VERSATILE
		// THEN THOSE ABOVE
		public ExportFormat Format { get; set; }

		public bool ParseXMLIntoDatabase { get; set; }
		// INTERNAL VARIABLES -- USED FOR PARSING XML
		internal string pShortName;
		internal string cName;
		#region Overrides

		/// <summary> 
		/// Runs the Exchange cmdlet through the native API server and collects its
		/// output into the database or the SDBZ file.
		/// </summary>
		public Tables.SdCmdTbl.Status Collect(ScriptCmd scriptCmd)
		{
			// Both PowerShell and Exchange must be installed, or the command returns NotFound
			// without running.
			if (!SdProd.IsInstalled(scriptCmd.Db, "MsftPowerShell") || !SdProd.IsInstalled(scriptCmd.Db, "MsftExchange"))
				return Tables.SdCmdTbl.Status.NotFound;

			try
			{
				// NATIVE API CODE
				// *********************************
				// SETS UP TO USE POWERSHELL SERVER INSTEAD
				// OF COLLECT
				cName = Name;
				NativeApiServer api = NativeApiServer.Current;
				String Output = String.Empty;
				// **********************
				// CREATE THE PARAMETERS FOR THE COMMAND USING Out-File TO PUT TO TEXT FILE
				// -----------------------------
				// Get-Cmdlet Arguments | Out-File 
				var exchangeParams = new ExchangeShellCmd.ExchangeShellCmdInfo
				{
					CmdType = "ExchangeCmd"
				};
				// CSV
				if (Format == ExportFormat.CSV)
				{
					Output = Path.Combine(App.Current.PrivateTempDir, Name + ".csv");
					// Single quotes in the path are doubled so the path stays a valid
					// single-quoted PowerShell literal.
					exchangeParams.Parameters = string.Format("{0} {1}|Export-csv '{2}'", Command, Arguments, Output.Replace("'", "''"));
				}

				// TEXT
				if (Format == ExportFormat.Text)
				{
					Output = Path.Combine(App.Current.PrivateTempDir, Name + ".txt");
					exchangeParams.Parameters = string.Format("{0} {1}|Out-File '{2}'", Command, Arguments, Output.Replace("'", "''"));
				}

				// XML
				if (Format == ExportFormat.XML)
				{
					// Only the XML format can be parsed into the MSExchange table by
					// ParseToDatabase.
					Output = Path.Combine(App.Current.PrivateTempDir, Name + ".xml");
					exchangeParams.Parameters = string.Format("({0} {1}|ConvertTo-XML -NoTypeInformation).save('{2}')", Command, Arguments, Output.Replace("'", "''"));
				}
				// EXECUTE THE SCRIPT
				// SECONDARY SCRIPTING ENGINE -- simply process the first command, and allow ScriptEngine's
				// error handling to take rule. 
				ExchangeShellCmd.CmdData cmdData;
				// The timeout argument is 180000, which is three minutes if the unit is
				// milliseconds.
				new ExchangeShellCmd().Run<ExchangeShellCmd.CmdData>(api, exchangeParams, out cmdData, 180000);

				// APPLY CLEANLINESS -- since we're not using ScriptEngine, all we need is the CmdData
				// for proper ExceptionHandling, and so we can skip other steps
				if (cmdData.Status == ExchangeShellCmd.CmdStatus.Exceptions)
				{
					scriptCmd.Log(new CmdLogEntry(new ObjectName(this),
									 SdCmdLogTbl.EntryType.Warning,
									 "Exception=" + cmdData.Filename));
					return Tables.SdCmdTbl.Status.Error;
				}

				// SET THE REPORT STATUS
				if (cmdData.Status == ExchangeShellCmd.CmdStatus.Failure
				    || !File.Exists(Output)) // THIS SHOULD NEVER HAPPEN, BUT JUST IN CASE
				{
					scriptCmd.Log(new CmdLogEntry(new ObjectName(this),
					                            SdCmdLogTbl.EntryType.Warning,
					                            "Error=" + cmdData.Filename));
					return SdCmdTbl.Status.NotFound;
				}

				if (ParseXMLIntoDatabase && Format == ExportFormat.XML)
				{
					// The status returned by the parse is ignored, so parse errors do not change
					// the Collect result.
					ParseToDatabase(Output, scriptCmd);
				}

				if (Destination == CollectionDestType.SDB)
					return CollectFileToDB(scriptCmd.Db,Output);
				return CollectFileToSDBZ(Output);
			}
			catch (Exception e)
			{
				e.ReportToAlvovio();
				scriptCmd.Log(new CmdLogEntry(new ObjectName(this),
									 SdCmdLogTbl.EntryType.Exception,
									 "Exception Caught in Collect(): " + e.Message + " \n" + e.StackTrace));
				// Unexpected exceptions give Warning, not Error, so the loop in ScExchangeCmds
				// continues with the next command.
				return SdCmdTbl.Status.Warning;
			}
		}

		/// <summary>
		/// EASIEST METHOD OF DEPLOYING THE COLLECTED COLLECTION INTO SDBZ FILE
		/// </summary>
		private Tables.SdCmdTbl.Status CollectFileToSDBZ(string filename)
		{
			bool exists = File.Exists(filename);

			// INSTANTIATE THE NECESSARY CLASSES, AND DEPLOY OUT TO THE SDBZ
			if (exists)
			{
				ScBinaryFile scbinFile = new ScBinaryFile();
				scbinFile.Path = filename;
				scbinFile.ExpandBy = ExpandBy.Name;
				scbinFile.SystemView = SystemView.Content;
				var scbin = new ScBinaryFiles();
				scbin.Items.Add(scbinFile);
				scbin.Name = Name;
				scbin.DirectCmd(new ObjectName(this), this.Name, null);

				return Tables.SdCmdTbl.Status.Pass;
			}

			return Tables.SdCmdTbl.Status.NotFound;
		}

		/// <summary>
		/// COLLECTS THE COLLECTION INTO SYSTEM DIAGNOSTICS DATABASE -- LESS DESIRABLE
		/// </summary>
		private Tables.SdCmdTbl.Status CollectFileToDB(Db db, string filename)
		{

			// NOTE: THIS IS MAINLY SO THAT CURRENT -EPII ENGINE IS UNDISTURBED 
			// -- IT'S CLUNKY BUT IT WORKS.

			// COLLECT THE FILE INTO THE DATABASE, WITH THE CORRECT FORMAT
			FileInfoCollector finfo = new FileInfoCollector(db);
			TextFileCollector tfcollector = new TextFileCollector(filename, SystemView.Parameter, FormatType.Text);
			long fileId = tfcollector.Collect(db, finfo);

			//If the file can't be collected it returns a fileid of 0... we don't want to
			//have any values of 0 in the database
			if (fileId == 0) return Tables.SdCmdTbl.Status.Pass;

			//WRITE DEPLOY MERGE, also add to the viewlist expected by the SDVResults
			new SdProdVar(this.pShortName, Name, SdProdVarTbl.ValueType.BindData, fileId.ToString()).Write(db);

			// SET TO VIEW IF VIEWPATH WAS NOT NULL
			if (!string.IsNullOrEmpty(ViewPath))
			{
				ViewTextFile viewText = new ViewTextFile();
				viewText.FileId = fileId;
				viewText.Format = FormatType.Text;
				viewText.Path = ViewPath;
				viewText.Source = new ObjectName();
				viewText.Write(db);
			}
			return SdCmdTbl.Status.Pass;
		}


		/// <summary>
		/// Parses the cmdlet output into the MSEXCHANGE table, one node number per object
		/// </summary>
		/// <param name="xmlFile">exchange psget-cmdlt output in xml format file</param>
		/// <param name="scriptCmd">scriptCmd object to access DB</param>
		/// <returns>Status</returns>
		private Tables.SdCmdTbl.Status ParseToDatabase(string xmlFile, ScriptCmd scriptCmd)
		{
			Tables.SdCmdTbl.Status status = SdCmdTbl.Status.Pass;

			try
			{

				// PARSE THE XML FILE, BY PARSING AN ANALYSIS TO THE CORRECT HIERARCHY
				XmlDocument xDoc = new XmlDocument();
				// A null resolver stops external entities and DTDs from being fetched while
				// loading.
				xDoc.XmlResolver = null;

				// LOAD THE DOCUMENT
				xDoc.Load(xmlFile);

				// SETUP THE ROW NUMBER
				int iRowNumber = 1;
				// THE CHILD NODES ARE THE PARENT OF EACH ROW OF INFORMATION -- ONE OF THE CMDLETS IN QUESTION
				XmlNodeList childrenNodes = xDoc.SelectNodes("Objects/Object");

				// WALK THROUGH EACH CHILD OF THE HIERARCHY -- EACH OBJECT POINTS TO 
				// A SINGLE ROW
				foreach (XmlNode childNode in childrenNodes)
				{
					// GRAB THE PROPERTIES FOR THIS CHILD NODE ITEM (THIS REPRESENTS 
					// A SINGLE ROW/GROUP PROCESSED FROM THE CMDLET) FOR CREATION
					// OF FUTURE ROWS
					foreach (XmlNode objectProperty in childNode)
					{
						#region HACK: WORKAROUND FOR SCORX INFORMATION SPECIALIST -- PARLANCE
	// ****************************************************
	// GET THE ATTRIBUTE NAME, GIVEN AN XMLNODE AND THE ATTRIBUTE NAME
						string Key = objectProperty.GetAttributeValue("Name", string.Empty);
						// GET THE VALUE, GIVEN A PROPERTY -- THIS IS THE "INNNERTEXT" VALUE WHICH
						// EXIST UNDER THE TAG. DUE TO BY THE WAY THAT THE SOFTWARE LAYS OUT MULTI
						// VALUE STRINGS, THIS MUST BE WORKED AROUND FOR. IT STEPS INTO STRINGS AND
						// HANDLES THE DATA ACCORDINGLY.
						string sValue = string.Empty;
						// GRAB THE FIRST CHILD NODE -- OBJECTPROPERTY WILL REFER TO THE XMLNODE
						XmlNode objectPropertyFirstChild = objectProperty.FirstChild;

						// IF OBJECTPROPERTYFIRSTCHILD IS NOT NULL, THEN THAT MEANS THAT THIS 
						// IS A STRING AND INNERTEXT IS NOT AVAILABLE YET, SO IT MUST BE PARSED
						// IN STEPS
						if (objectPropertyFirstChild != null)
						{
							// SET THE DEFAULT VALUE TO THE FIRST CHILD -- WE'LL BUILD ON TOP OF THIS
							sValue = objectPropertyFirstChild.InnerText;
							// WRITE THIS RESULT TO THE DATABASE
							WriteToDb(Key, sValue, iRowNumber, scriptCmd);

							// WALK THROUGH EACH CHILD OF THIS CHILD NODE, AND THIS CHILD NODE IS THE GUY
							// THAT'S THE TOP OF THE STRING DATASET
							// TRAVERSE THROUGH EACH CHILD UNTIL ALL THE STRING TAGGING IS COMPLETE
							for (XmlNode child = objectPropertyFirstChild.NextSibling; child != null; child = child.NextSibling)
							{
								WriteToDb(Key, child.InnerText, iRowNumber, scriptCmd);
							}
						}
						// OTHERWISE, SIMPLY IMPORT THE DATA THAT 
						// IS PRESENT
						else
						{
							// IF OBJECTPROPERTYFIRSTCHILD, THEN THIS IS A SINGLE VALUE AND THE 
							// INNERTEXT TAG CAN BE SAFELY USED FOR EXTRACTION
							sValue = objectProperty.InnerText;
							WriteToDb(Key, sValue, iRowNumber, scriptCmd);
						}
						#endregion HACK: WORKAROUND FOR SCORX INFORMATION SPECIALIST -- PARLANCE
					}
					// The node number counts objects in document order starting at 1, which the
					// transport agent report reads as the priority.
					iRowNumber += 1;
				}
			}
			catch (Exception e)
			{
				e.ReportToAlvovio();
				scriptCmd.Log(new CmdLogEntry(new ObjectName(this),
									 SdCmdLogTbl.EntryType.Exception,
									 "Exception Caught in ParseToDatabase(): " + e.Message + " \n" + e.StackTrace));
				status = SdCmdTbl.Status.Warning;
			}

			// DONE
			return status;
		}

		/// <summary> Writes the results into the MSEXCHANGE_TGT table (SDB) for usage later on
		/// by the DAT packages </summary>
		internal void WriteToDb(string sKey, string sValue, int iRowNumber, ScriptCmd scriptCmd)
		{
			try
			{
				// -> MsftExchange_Powershell.tbl
				Sql<MSExchangeTbl> msExch = new Sql<MSExchangeTbl>(scriptCmd.Db);

				// ADD DATA
				msExch.AddField(MSExchangeTbl.sKey_LTH, sKey);
				msExch.AddField(MSExchangeTbl.sValue_LTH, sValue);
				msExch.AddField(MSExchangeTbl.iNodeNumber_LTH, iRowNumber);
				// cName is set in Collect; WriteToDb must not be called before Collect has set it.
				msExch.AddField(MSExchangeTbl.sCmdName_LTH, cName);

				// Insert throws on failure; the exception is logged here and parsing continues
				// with the next property.
				msExch.Insert(DbException.Throw.Yes); // insert values
			}
			catch (Exception e)
			{
				e.ReportToAlvovio();
				scriptCmd.Log(new CmdLogEntry(new ObjectName(this),
									 SdCmdLogTbl.EntryType.Exception,
									 "Exception Caught in ParseToDatabase(): " + e.Message + " \n" + e.StackTrace));
			}
		}
		#endregion Overrides
	}
	#endregion  Script Command
}
