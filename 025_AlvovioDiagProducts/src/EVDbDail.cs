/*
 * Each collector here copies diagnostic data for one archiving feature into the local store Db.
 * Most collectors first read the archive-type bit flags stored as a product variable and return Ok
 * without doing anything when their feature's flag is absent. They then get the SQL database from
 * EVUtils.GetSqlDb, return DbNotFound when it is null, and copy a fixed list of tables through a
 * SqlTableCollector. The FSA collector also adds a grid view and a flow-document view, and the
 * indexing collector also queues text files, some at paths taken from an XML configuration file.
 * The message-queue collector skips the flag check, writes per-queue message counts to a temporary
 * text file and then collects that file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using DirectoryInfo = System.IO.DirectoryInfo;
using Alvovio.Diag.Framework.WinApi;
using System.Messaging;

namespace Alvovio.Diag.Products
{
		#region FSA
     ///<summary>
     ///Enterprise Vault Table collector for FSA
     ///</summary>
    public class ScFSAScan : Collector
    {
		public override String ProgressOperation
		{
			get
			{
				return SymRes.StAlvovioEVTasks.Get(SymRes.StAlvovioEVTasks.ScFSAScan);
			}
		}
        public override SdCmdTbl.Status Run()
		{
			// The archive type is a set of bit flags, so masking with FSAArch and comparing the
			// result to FSAArch requires every FSAArch bit to be present. Other installed archive
			// types have no effect on the test.
			EVArchiveType archType = (EVArchiveType)SdProdVar.Get<Int32>(Db, EVAgent.EVARCHIVETYPE);
            if ((archType & EVArchiveType.FSAArch) != EVArchiveType.FSAArch)
            {
                // The arch is not installed, so skip
                return SdCmdTbl.Status.Ok;
            }

            // A null database means no SQL connection could be found, so the run reports
            // DbNotFound instead of trying to copy tables.
            CommonDb sqlDb = EVUtils.GetSqlDb(Db);
            if (sqlDb == null)
            {
                return SdCmdTbl.Status.DbNotFound;
            }
            // Collect FSA EV 9 VAUlt DB Table Scan
            SqlTableCollector dsCmd = new SqlTableCollector(sqlDb, Db, ForProduct);

            // Each call copies one schema-qualified table from the SQL database through the
            // collector bound to sqlDb, Db and ForProduct.
            dsCmd.CollectTable("dbo.FileServerEntry");
            dsCmd.CollectTable("dbo.FileServerFolderEntry");
            dsCmd.CollectTable("dbo.FileServerVolumeEntry");
            dsCmd.CollectTable("dbo.VolumePolicyEntry");
            dsCmd.CollectTable("dbo.FolderPolicyEntry");

            // Add a formatted view for dbo.FileServerEntry
            AddServerEntryView();
			AddTargetsView();

            return SdCmdTbl.Status.Ok;
        }
				private void AddServerEntryView()
				{
								// This is dbo.FileServerEntry with the dot replaced by an
								// underscore, the name the grid view queries in the local store.
								string tableName = "dbo_FileServerEntry";
								string baseSql =
												"select * from " + tableName;
						Sql sql = new Sql()
								{
										SelectStr = baseSql
								};

						// The view is keyed to this collector through ObjectName and filed under a
						// localized category path ending in FSAArchiving and SvrEntry. Write
						// stores its definition in Db.
						ScGridView scGridView = new ScGridView(sql, new ObjectName(this),
								SymRes.DataByApplication.Get(SymRes.DataByApplication.Alvovio,
								SymRes.DataByApplication.EVAlvovio, "FSAArchiving", "SvrEntry"));
						scGridView.Write(Db);
				}

						private void AddTargetsView()
						{
								// Any failure to add the targets view is swallowed, so Run still
								// returns Ok once the tables have been copied.
								try
								{
										EVUtils.AddFlowDocCreateClassView(Db, "Alvovio.Diag.Framework.EVFSATargets", "Alvovio.Diag.Framework.EVFSATargets", SymRes.DbDailViews.Get(SymRes.DbDailViews.Docs.DominoMbxPolicy), SymRes.DataByApplication.Get(SymRes.DataByApplication.Alvovio, SymRes.DataByApplication.EVAlvovio, SymRes.DataByApplication.FSAArchiving, SymRes.DataByApplication.FSATargets));
								}
								catch (Exception)
								{
							// Just ignore this
								}
						}
			}
     ///<summary>
     ///Enterprise Vault Extended Table collector for FSA
     ///</summary>
    public class ScFSAExtendedScan : Collector
    {
		public override String ProgressOperation
		{
			get
			{
				return SymRes.StAlvovioEVTasks.Get(SymRes.StAlvovioEVTasks.ScFSAScan);
			}
		}
        public override SdCmdTbl.Status Run()
        {

			// Same all-bits test as the basic FSA scan, so both FSA collectors skip together when
			// the feature is absent.
			EVArchiveType archType = (EVArchiveType)SdProdVar.Get<Int32>(Db, EVAgent.EVARCHIVETYPE);
            if ((archType & EVArchiveType.FSAArch) != EVArchiveType.FSAArch)
            {
                // The arch is not installed, so skip
                return SdCmdTbl.Status.Ok;
            }

            CommonDb sqlDb = EVUtils.GetSqlDb(Db);
            if (sqlDb == null)
            {
                return SdCmdTbl.Status.DbNotFound;
            }

            SqlTableCollector dsCmd = new SqlTableCollector(sqlDb, Db, ForProduct);

            // These are task, reporting and proxy tables. They are copied with no formatted views.
            dsCmd.CollectTable("dbo.FileServerVolumeArchiveEntry");
            dsCmd.CollectTable("dbo.FileSystemArchivingTask");
            dsCmd.CollectTable("dbo.FileSystemPruningTask");
            dsCmd.CollectTable("dbo.FileSystemSynchronizationTask");
            dsCmd.CollectTable("dbo.NetAppPlaceholderComputerEntry");
            dsCmd.CollectTable("dbo.PhPolicySettingsEntry");
            dsCmd.CollectTable("dbo.FSAReportingConfiguration");
            dsCmd.CollectTable("dbo.FSAReportingDatabase");
            dsCmd.CollectTable("dbo.FSAReportingMappings");
            dsCmd.CollectTable("dbo.FSAReportingProxyServerMappings");
            dsCmd.CollectTable("dbo.FSAReportingProxyServers");
            dsCmd.CollectTable("dbo.FSAReportingSite");
            dsCmd.CollectTable("dbo.FSAReportingWSLocations");
            dsCmd.CollectTable("dbo.NetappFileServerProxy");

            return SdCmdTbl.Status.Ok;
        }
    }
		#endregion

		#region IMAP

    ///<summary>
    ///Enterprise Vault Extended Table collector for IMAP
    ///</summary>
    public class ScIMAPExtendedScan : Collector
    {
		public override String ProgressOperation
		{
			get
			{
				return SymRes.StAlvovioEVTasks.Get(SymRes.StAlvovioEVTasks.ScIMAPScan);
			}
		}
		public override SdCmdTbl.Status Run()
		{
            // Unlike the FSA collectors, this whole run is wrapped so that any exception is logged
            // to the command log and UnexpectedError is returned.
            try
            {
                EVArchiveType archType = (EVArchiveType)SdProdVar.Get<Int32>(Db, EVAgent.EVARCHIVETYPE);
                // The IMAP bits must all be set. Otherwise the run returns Ok with nothing
                // collected.
                if ((archType & EVArchiveType.IMAP) != EVArchiveType.IMAP)
                {
                    // The arch is not installed, so skip
                    return SdCmdTbl.Status.Ok;
                }

                CommonDb sqlDb = EVUtils.GetSqlDb(Db);
                if (sqlDb == null)
                {
                    return SdCmdTbl.Status.DbNotFound;
                }

				// Collect IMAP EV 9 VAUlt DB Table Scan
                SqlTableCollector dsCmd = new SqlTableCollector(sqlDb, Db, ForProduct);

                // An Ok result is returned only after all seven tables are copied, so an exception
                // partway through leaves the earlier tables copied and reports an error.
                dsCmd.CollectTable("dbo.ClientAccessADDomainEntry");
                dsCmd.CollectTable("dbo.MailConnectEndPoint");
                dsCmd.CollectTable("dbo.MailConnectPolicySettings");
                dsCmd.CollectTable("dbo.MailConnectPolicySyncTask");
                dsCmd.CollectTable("dbo.MailConnectPolicyTargetGroup");
                dsCmd.CollectTable("dbo.MailConnectSubscribedFolders");
                dsCmd.CollectTable("dbo.MailConnectUserEntry");
                return SdCmdTbl.Status.Ok;
            }
            catch (Exception e)
            {
                new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Exception, e.Message).Write(Db);
            }
            return SdCmdTbl.Status.UnexpectedError;
		}
    }
		#endregion

		#region Indexing

    /// <summary>
    /// Enterprise Vault Table collector for Indexing 
    /// </summary>
    public class ScIndexingScan : Collector
    {
        public override String ProgressOperation
        {
            get
            {
                return SymRes.StAlvovioEVTasks.Get(SymRes.StAlvovioEVTasks.ScIndexingScan);
            }
        }
        public override SdCmdTbl.Status Run()
        {
            EVArchiveType archType = (EVArchiveType)SdProdVar.Get<Int32>(Db, EVAgent.EVARCHIVETYPE);
            // Both indexing collectors use the same Indexing flag test, so they skip together.
            if ((archType & EVArchiveType.Indexing) != EVArchiveType.Indexing)
            {
                // The arch is not installed, so skip
                return SdCmdTbl.Status.Ok;
            }

            CommonDb sqlDb = EVUtils.GetSqlDb(Db);
            if (sqlDb == null)
            {
                return SdCmdTbl.Status.DbNotFound;
            }

            SqlTableCollector dsCmd = new SqlTableCollector(sqlDb, Db, ForProduct);

            dsCmd.CollectTable("dbo.IndexingSettings");
            dsCmd.CollectTable("dbo.IndexingServiceEntry");
            dsCmd.CollectTable("dbo.IndexRootPathEntry");

            return SdCmdTbl.Status.Ok;
        }
    }

    /// <summary>
    /// Enterprise Vault Extended Table collector for Indexing 
    /// </summary>
    public class ScIndexingExtendedScan : Collector
    {
        /// <summary>
        /// This is overwritten in Run from the EventLogDays product variable before any file item
        /// is created. CreateScTextFile copies it into every file as its day window.
        /// </summary>
        public int Logdays
        {
            get;
            set;
        }

        public override String ProgressOperation
        {
            get
            {
                return SymRes.StAlvovioEVTasks.Get(SymRes.StAlvovioEVTasks.ScIndexingScan);
            }
        }
        public override SdCmdTbl.Status Run()
        {
            EVArchiveType archType = (EVArchiveType)SdProdVar.Get<Int32>(Db, EVAgent.EVARCHIVETYPE);
            if ((archType & EVArchiveType.Indexing) != EVArchiveType.Indexing)
            {
                // The arch is not installed, so skip
                return SdCmdTbl.Status.Ok;
            }

            CommonDb sqlDb = EVUtils.GetSqlDb(Db);
            if (sqlDb == null)
            {
                return SdCmdTbl.Status.DbNotFound;
            }

            SqlTableCollector dsCmd = new SqlTableCollector(sqlDb, Db, ForProduct);
            // Twelve indexing tables are copied before the file set is assembled. An exception
            // here escapes Run because nothing catches it.
            dsCmd.CollectTable("dbo.IndexVolume");
            dsCmd.CollectTable("dbo.IndexGroup");
            dsCmd.CollectTable("dbo.IndexGroupResources");
            dsCmd.CollectTable("dbo.IndexGroupObjectTypes");
            dsCmd.CollectTable("dbo.IndexGroupObjects");
            dsCmd.CollectTable("dbo.IndexingSubTaskGroup");
            dsCmd.CollectTable("dbo.IndexingSubTaskView");
            dsCmd.CollectTable("dbo.IndexVolumeToDelete");
            dsCmd.CollectTable("dbo.IndexLocationAllocationHistory");
            dsCmd.CollectTable("dbo.IndexServerLoad");
            dsCmd.CollectTable("dbo.SubTaskReport");
            dsCmd.CollectTable("dbo.IndexingDisclaimerExclusions");

							// This must be set before the first CreateScTextFile call, because
							// each item takes the current value when it is created.
							Logdays = SdProdVar.Get<Int32>(Db, "EventLogDays");

							// Files 
							ScTextFiles indexFiles = new ScTextFiles();
							// The name and group label this file set. Every item added below
							// belongs to it.
							indexFiles.Name = "EVIndexingDataFiles";
							indexFiles.Groups.Add("EVIndexingFiles");
							// The %EV.InstallPath% token is left for the file collector to expand,
							// while the metadata paths below are already resolved and use
							// ExpandBy.None.
							indexFiles.Items.Add(CreateScTextFile(@"%EV.InstallPath%\EVIndexing\data\collection-broker.sqlt", 
								ExpandBy.FsRegMap));
							indexFiles.Items.Add(CreateScTextFile(@"%EV.InstallPath%\EVIndexing\data\query-service.xml", 
								ExpandBy.FsRegMap));
							// The result is null when the install path is unknown, the config file
							// cannot be read or parsed, or no usable repository option exists. In
							// that case only the two install-path files are collected.
							var describePath = GetIndexingMetadataPath();
							if (!string.IsNullOrEmpty(describePath))
							{
								// Three wildcard patterns are collected directly inside the
								// metadata folder.
								indexFiles.Items.Add(CreateScTextFile(Path.Combine(describePath, "*.xml"),
									ExpandBy.None));
								indexFiles.Items.Add(CreateScTextFile(Path.Combine(describePath,"*.index"),
									ExpandBy.None));
								indexFiles.Items.Add(CreateScTextFile(Path.Combine(describePath, "*.fatal_error"),
									ExpandBy.None));


								// Path.Combine does not resolve "..", so these patterns name the
								// parent of the metadata folder literally, and the file collector
								// resolves it. With a metadata folder of C:\X\data, the first
								// pattern becomes C:\X\data\..\*.xml.
								indexFiles.Items.Add(CreateScTextFile(Path.Combine(describePath, @"..\*.xml"),
									ExpandBy.None));
								indexFiles.Items.Add(CreateScTextFile(Path.Combine(describePath, @"..\*.index"),
									ExpandBy.None));
								indexFiles.Items.Add(CreateScTextFile(Path.Combine(describePath, @"..\*.fatal_error"),
									ExpandBy.None));
							}

            // The set is handed over only after every item has been added, under this collector's
            // ObjectName.
            indexFiles.DirectCmd(new ObjectName(this));

            return SdCmdTbl.Status.Ok;
        }

			/// <summary>
			/// Builds one file item with the given path and expansion mode, and the current Logdays
			/// as its day window.
			/// </summary>
			private ScTextFile CreateScTextFile(string Path, ExpandBy Expandby)
			{
								var file = new ScTextFile();
								file.Path = Path;
								file.ExpandBy = Expandby;
								file.LastDays = Logdays;

								return file;
			}

			/// <summary>
			/// Reads EVIndexing\vivisimo.conf under the install path and finds the first option
			/// element whose name is exactly "repository". It returns the parent directory of that
			/// option's value, for example C:\X\data for a value of C:\X\data\repo. A value with a
			/// trailing backslash, such as C:\X\data\repo\, yields C:\X\data\repo itself.
			/// </summary>
			private string GetIndexingMetadataPath()
			{
				try
				{
					// The install path is resolved through the file-system and registry map.
					// Without it, the config file location is unknown.
					var evInstallPath = FsRegMap.GetPath(Db, "EV.InstallPath");

					if (string.IsNullOrEmpty(evInstallPath))
						return null;
					
					var listenConfigPath = Path.Combine(evInstallPath, @"EVIndexing\vivisimo.conf");

					// The whole file is read as text and re-encoded to UTF-8 bytes so that
					// XmlDocument can load it from a stream.
					string XmlString = File.ReadAllText(listenConfigPath);

										// convert string to stream
					XmlDocument doc = new XmlDocument();
					byte[] byteArray = Encoding.UTF8.GetBytes(XmlString);
										using (var stream = new MemoryStream(byteArray))
										{
											stream.Flush();
											stream.Position = 0;

											doc.Load(stream);
										}

					// This finds option elements at any depth, in document order, so the first
					// matching one wins.
					XmlNodeList xnList = doc.GetElementsByTagName("option");
					foreach (XmlNode xn in xnList)
					{
						var attrValue = xn.GetAttributeValue(@"name", string.Empty);
						if (!string.IsNullOrEmpty(attrValue))
						{
							// CompareTo is case-sensitive, so an option named "Repository" does
							// not match.
							if (attrValue.CompareTo(@"repository") == 0)
							{
								var value = xn.GetAttributeValue(@"value", string.Empty);
								// An empty value ends the search entirely, without trying later
								// options, and the method returns null.
								if (string.IsNullOrEmpty(value))
									break;
								DirectoryInfo indexingMetadataPathInfo = Directory.GetParent(value);
								return indexingMetadataPathInfo.FullName;
							}
						}
					}
				}
				catch (Exception ex)
				{
					new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Exception, ex.Message).Write(Db);
				}
				return null;
			}
    }
		#endregion

		#region MSMQ

    /// <summary>
    /// Microsoft Message Q Statistics Collector 
    /// </summary>
    public class ScMSMQScan : Collector
    {
        private const string DEADXACT = @"DIRECT=os:.\\system$;deadxact";

        /// <summary>
        /// This is created in Run before the three queue helpers are called. All of them append to
        /// the file it has open.
        /// </summary>
        SqlScriptCollector scriptCollector;

        public override String ProgressOperation
        {
            get
            {
                return SymRes.Logs.Get(SymRes.Logs.ScMSMQScan);
            }
        }

        public override SdCmdTbl.Status Run()
        {
			try
			{
				CommonDb sqlDb = EVUtils.GetSqlDb(Db);
				if (sqlDb == null)
				{
					return SdCmdTbl.Status.DbNotFound;
				}

                // The statistics go to a text file in the application's private temp directory,
                // which is collected at the end of the run.
                string strOutputFilePath = Path.Combine(App.Current.PrivateTempDir, @"Message_Queue_Statistics.txt");

                scriptCollector = new SqlScriptCollector(null, Db);
                // OpenFile reports whether the file was created. The helpers append whether or not
                // it was.
                bool strFileCreateStatus = scriptCollector.OpenFile(strOutputFilePath);

                String sComputer = DbVar.Get<String>(Db, DbVar.DbVarKeys.ComputerName);
                // When the clustering key has a ClusterNetworkName value, that name replaces the
                // local computer name for the private-queue lookup.
                StRegKey localKey = StRegKey.LookupByPath(Db, new RegPath(@"HKEY_LOCAL_MACHINE\Software\ALRIDEX\Enterprise Vault\Clustering"));
               
                if (localKey != null && localKey.Exists) 
                {
                    StRegValue sClusterName = localKey.GetValue("ClusterNetworkName"); 
                    if (sClusterName.Exists)
                        sComputer = sClusterName.Value;
                }
                //Get private queues
                GetPrivateQstats(sComputer);

                //Get Outbound Queues
                GetOutboundQs();

                //Useless Stats DEADXACT QUEUE
                InterrogateDeadXACT();

                // The file is closed only if it was opened, but CollectFile is called either way.
                if (strFileCreateStatus)
                    scriptCollector.CloseFile();

                scriptCollector.CollectFile(strOutputFilePath, null, @"EVTextFiles");
            }
			catch (Exception e)
			{
				new CmdLogEntry(Source, SdCmdLogTbl.EntryType.Exception, e.Message).Write(Db);
				return SdCmdTbl.Status.UnexpectedError;
			}

            return SdCmdTbl.Status.Ok;
        }

        /// <summary>
        /// Lists the private queues on the named machine and writes "name    count" for each queue
        /// whose name contains "ENTERPRISE VAULT". Queues whose count cannot be read are left out.
        /// It returns false for an empty list or an exception, and true otherwise, including when
        /// the listing call itself fails.
        /// </summary>
        bool GetPrivateQstats(String Clustername)
        {
            try
            {
                List<String> qList = new List<String>();
                if (MQMgmt.GetPrivateQueues(Clustername, out qList))
                {
                    if (qList.Count <= 0) return false;

                    int messageCt = 0;

                    foreach (String qName in qList)
                    {
                        // Contains is ordinal and case-sensitive, so only upper-case "ENTERPRISE
                        // VAULT" names are reported.
                        if (qName.Contains("ENTERPRISE VAULT"))
                        {
                            // The counter is reset before each query so every call starts from
                            // zero.
                            messageCt = 0;
                            // Private queues pass true as the third argument, while outbound
                            // queues pass false.
                            if (MQMgmt.GetMessageCount(qName, ref messageCt, true))
                            {
                                // EX: <server>\PRIVATE$\EV:38%20Utility%20(104)%20A%20Message%20has%20been%20delivered%20but%20not%20archived
                                scriptCollector.AppendToFile(string.Format("{0}    {1}", qName, messageCt));
                            }

                        }


                    }
                }

                return true;
            }
            catch (Exception)
            {
            }

            return false;
        }

        //Transactional Dead letter queue statistics
        void InterrogateDeadXACT()
        {
            scriptCollector.AppendNewLine();
            scriptCollector.AppendToFile("Transactional dead letter Queue");

            int messageCt = 0x00;

            if (MQMgmt.InterrogateDeadXACT(out messageCt))
            {
                scriptCollector.AppendToFile(string.Concat("Count = ", messageCt));
            }
        }

        bool GetOutboundQs()
        {
            try
            {
                List<String> qList = new List<String>();
                // Outbound queues are listed with the current Windows identity name rather than
                // the computer or cluster name.
                if (MQMgmt.GetOutboundQueues(System.Security.Principal.WindowsIdentity.GetCurrent().Name, out qList))
                {
                    if (qList.Count <= 0) return false;

                    int messageCt = 0;
                    foreach (String qName in qList)
                    {
                        if (qName.Contains("ENTERPRISE VAULT"))
                        {
                            messageCt = 0;
                            if (MQMgmt.GetMessageCount(qName, ref messageCt, false))
                            {
                                scriptCollector.AppendToFile(string.Format("{0}    {1}", qName, messageCt));
                            }
                        }
                    }
                }

                return true;
            }
            catch (Exception e)
            {
                // Failures here go to standard error instead of the command log, and the method
                // returns false.
                Console.Error.WriteLine(e);
            }

            return false;
        }
    }
		#endregion

		#region PST

    ///<summary>
    ///Enterprise Vault Extended Table collector for PST
    ///</summary>
    public class ScPSTExtendedScan : Collector
    {
		public override String ProgressOperation
		{
			get
			{
				return SymRes.StAlvovioEVTasks.Get(SymRes.StAlvovioEVTasks.ScPSTScan);

			}
		}
        public override SdCmdTbl.Status Run()
        {
            EVArchiveType archType = (EVArchiveType)SdProdVar.Get<Int32>(Db, EVAgent.EVARCHIVETYPE);
            // The PST bits must all be set. Otherwise the run returns Ok without copying anything.
            if ((archType & EVArchiveType.PSTFileArch) != EVArchiveType.PSTFileArch)
            {
                // The arch is not installed, so skip
                return SdCmdTbl.Status.Ok;
            }

            CommonDb sqlDb = EVUtils.GetSqlDb(Db);
            if (sqlDb == null)
            {
                return SdCmdTbl.Status.DbNotFound;
            }

            SqlTableCollector dsCmd = new SqlTableCollector(sqlDb, Db, ForProduct);

            // Eight PST tables are copied. Nothing here adds views or files.
            dsCmd.CollectTable("dbo.PstFile");
            dsCmd.CollectTable("dbo.PstComputer");
            dsCmd.CollectTable("dbo.PstDomain");
            dsCmd.CollectTable("dbo.PstCollectorTask");
            dsCmd.CollectTable("dbo.PstLocatorTask");
            dsCmd.CollectTable("dbo.PstMigrationHistory");
			dsCmd.CollectTable("dbo.PSTMigratorTask");
            dsCmd.CollectTable("dbo.PSTPolicySettings");
            // PRIO Data is taken from the Fixed data task.
            // Opportunitites to do this are rare, so its not worth going direct to VaultStore DBs for them.

            return SdCmdTbl.Status.Ok;
        }
    }					
		#endregion
}
