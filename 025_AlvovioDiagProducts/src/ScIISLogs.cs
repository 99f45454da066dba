/*
 * Collects web server log files and writes a text report of sites, virtual directories and two
 * named application pools into the diagnostics database. Run returns early when the server product
 * is not recorded as installed. Otherwise it loads the day window into Logdays and uses the
 * installed version to pick a configuration source: stored IISDir rows below 7.0, or the
 * application host configuration read through the WinApi.IIS7 admin manager from 7.0 on. Each
 * branch first resolves a log directory and passes it to CollectIISLogFiles. It then builds
 * IISLog.txt in the private temp directory, which SqlScriptCollector stores under the IISInfo_LT
 * view path. Helper failures are either written as command-log error entries or swallowed, so Run
 * still returns Completed once the chosen branch finishes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using IISDir = Alvovio.Diag.Tables.IISDir;
using WinApi = Alvovio.Diag.Framework.WinApi;



namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Collector subclass whose only public entry point is Run; every other instance method is a
    /// private step that Run drives in a fixed order, and GetIIS7Property is a public static
    /// helper.
    /// </summary>
    public class ScIISLogs : Collector
    {
        #region Public Properties

        /// <summary>
        /// Fixed key reported as this collector's progress operation.
        /// </summary>
        public override string ProgressOperation
        {
            get { return "ScIISLogs_LT"; }
        }

        /// <summary>
        /// Age window in days given to each ScTextFile as LastDays. Run overwrites it from the
        /// EventLogDays product variable, so any value a caller sets before Run is replaced.
        /// </summary>
        public int Logdays { get; set; }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns Completed when the product is absent or after either branch runs. Returns Failed
        /// only when an exception escapes the product lookups, the version parsing or a helper that
        /// does not catch its own errors.
        /// </summary>
        public override Tables.SdCmdTbl.Status Run()
        {
            try
            {
                // A missing product means there is nothing to collect, and that is reported as
                // success, not failure.
                if (!SdProd.IsInstalled(Db, "MsftIIS"))
                {
                    return Tables.SdCmdTbl.Status.Completed;
                }

                // The version string is parsed with the special-case rules so that it can be
                // compared against the 7.0 threshold below.
                SdVersion version = new SdVersion(SdVersion.Type.SpecialCases, SdProd.GetVersion( Db, "MsftIIS" ));
                // Read once here, so both file patterns built in CollectIISLogFiles share the same
                // day limit.
                Logdays = SdProdVar.Get<int>(Db, "EventLogDays");

                // Only a result of Smaller takes the older path: 6.0 goes to the IISDir branch,
                // while 7.0 and anything larger go to the admin manager branch.
                if (version.CompareTo("7.0") == SdVersion.Result.Smaller)
                {
                    // The directory comes back empty when the lookup finds nothing or fails, and
                    // CollectIISLogFiles then skips collection but the report is still written.
                    string logFileDirectory = GetIIS6LogFileDirectory();
                    CollectIISLogFiles(logFileDirectory);
                    CollectIIS6DirectoryInfo();
                }
                else
                {
                    // Same order as the other branch: log files first, then the configuration
                    // report.
                    string logFileDirectory = GetIIS7AboveLogFileDirectory();
                    CollectIISLogFiles(logFileDirectory);
                    CollectIIS7AboveDirectoryInfo();
                }
                // Errors that helpers caught and logged do not change this result.
                return Tables.SdCmdTbl.Status.Completed;

            }
            catch( Exception e )
            {
                //
                // Write out an error
                ( new Tables.CmdLogEntry( Source, Tables.SdCmdLogTbl.EntryType.Error, e.Message ) ).Write( Db );
                // Only the message goes into the log here, without the stack trace.
                return Tables.SdCmdTbl.Status.Failed;
            }
        }

        /// <summary>
        /// Builds a two-item text-file command and runs it. The first item matches .log files
        /// directly in the directory and the second uses ** for nested folders, and both are
        /// limited to the last Logdays days. An empty directory skips everything, and errors are
        /// logged rather than thrown.
        /// </summary>
        private void CollectIISLogFiles(String LogFileDirectory)
        {
            try
            {
                if (!string.IsNullOrEmpty(LogFileDirectory))
                {
                    //
                    // Create the script items for two sections of the directory structure
                    ScTextFile dirTop = new ScTextFile();
                    // Example: C:\logs gives C:\logs\*.log here and C:\logs\**\*.log for the
                    // second item.
                    dirTop.Path = Path.Combine(LogFileDirectory, "*.log");
                    dirTop.ExpandBy = ExpandBy.Files;
                    dirTop.SystemView = SystemView.Collected;
                    // LastDays filters collected files by age, using the value Run loaded from
                    // EventLogDays.
                    dirTop.LastDays = Logdays;
                    ScTextFile dirBot = new ScTextFile();
                    dirBot.Path = Path.Combine(LogFileDirectory, "**\\*.log");
                    dirBot.ExpandBy = ExpandBy.Files;
                    dirBot.SystemView = SystemView.Collected;
                    dirBot.LastDays = Logdays;

                    //
                    // Create the view
                    ViewTextFileList view = new ViewTextFileList();
                    // View path under which the collected log files are listed.
                    view.Path = @"DataByApplication_LT\Alvovio_LT\EV_LT\AllFiles_LT\IISLogFiles_LT";
                    // The same string is used as the view group, the command group and the command
                    // name.
                    view.Groups.Add("EVIISLogFiles");

                    //
                    // Create command for the script
                    ScTextFiles cmd = new ScTextFiles();
                    cmd.Items.Add(dirTop);
                    cmd.Items.Add(dirBot);
                    cmd.Name = "EVIISLogFiles";
                    cmd.Groups.Add("EVIISLogFiles");
                    cmd.Views.Add(view);

                    // Runs the assembled command immediately, passing this collector's ObjectName
                    // and the same group string.
                    cmd.DirectCmd(new ObjectName(this), "EVIISLogFiles");
                }
            }
            catch (Exception e)
            {
                (new Tables.CmdLogEntry(Source, Tables.SdCmdLogTbl.EntryType.Error,e.Message)).Write(Db);
            }
        }

        /// <summary>
        /// Gets the log file directory.
        /// </summary>
        private String GetIIS6LogFileDirectory()
        {
            // Finds the log directory from stored IISDir rows whose Path matches the LIKE pattern.
            // It takes the LogFileDirectory property of the first row that has a non-empty value,
            // cuts the value at the first semicolon and expands environment variables. Any
            // exception yields an empty string.
            SqlWhere where;
            ICollection<IISDir> iisDirs;
            String directory = String.Empty;
            try
            {
                where = new SqlWhere("Path Like '%EnterpriseVault%'");
                iisDirs = Tables.IISDir.LookupList(Db, where);
                // No matching rows means no directory, which the caller treats as nothing to
                // collect.
                if ((iisDirs == null) || (iisDirs.Count <= 0))
                {
                    return String.Empty;
                }
                directory = String.Empty;
                // Row order from LookupList decides which directory wins, because the loop stops
                // at the first non-empty value.
                foreach (IISDir iisDir in iisDirs)
                {
                    IISProperty prop = iisDir.LookupProperty(Db, "LogFileDirectory", true);
                    if ((prop != null) && (!String.IsNullOrEmpty(prop.Value)))
                    {
                        directory = prop.Value;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(directory))
                {
                    // Keeps only the text before the first semicolon. For %SystemRoot%\Logs;x the
                    // index is 17, and Remove(17) leaves %SystemRoot%\Logs. An index of 0 or -1
                    // leaves the value as it is.
                    int iindex = directory.IndexOf(';');
                    if (iindex > 0)
                    {
                        directory = directory.Remove(iindex);
                        
                    }
                    // Turns variables such as %SystemRoot% into real paths before they are
                    // combined into file patterns.
                    directory = Environment.ExpandEnvironmentVariables(directory);
                }
                return directory;
            }
            catch
            {
            }
            // Reached only after an exception, which is swallowed without logging.
            return String.Empty;
        }

        /// <summary>
        /// Gets the Working log file directory for IIS 7 and above.
        /// </summary>
        private String GetIIS7AboveLogFileDirectory()
        {
            String directory = String.Empty;
            try
            {
                WinApi.IIS7.AppHostAdminManager mgr = new WinApi.IIS7.AppHostAdminManager();
                // MACHINE/WEBROOT/APPHOST is the server-level configuration path, so all sites are
                // visible from here.
                WinApi.IIS7.IAppHostElement pSiteSection = mgr.GetAdminSection("system.applicationHost/sites", "MACHINE/WEBROOT/APPHOST");
               
                //
                // Collect sites
                WinApi.IIS7.IAppHostElementCollection pSitesCollection = pSiteSection.Collection;
                uint siteCount = pSitesCollection.Count;
                // The break inside the application loop ends only that inner loop, so the
                // directory check after it is what stops the site loop.
                for (uint siteIndex = 0; siteIndex < siteCount; siteIndex++)
                {
                    WinApi.IIS7.IAppHostElement pSiteElement = pSitesCollection[siteIndex];

                    //
                    // Collect Applications
                    WinApi.IIS7.IAppHostElementCollection pAppCollection = pSiteElement.Collection;
                    uint appCount = pAppCollection.Count;
                    for (uint appIndex = 0; appIndex < appCount; appIndex++)
                    {
                        WinApi.IIS7.IAppHostElement pAppElement = pAppCollection[appIndex];
                        // GetIIS7Property returns an empty string for a missing attribute, so
                        // applications without a path never match.
                        String pkey = GetIIS7Property(pAppElement,"path");
                        if (!String.IsNullOrEmpty(pkey) && (pkey.Contains("EnterpriseVault")))
                        {
                            // Logging is read from the parent site element, not from the
                            // application element that matched.
                            WinApi.IIS7.IAppHostElement logFile = pSiteElement.GetElementByName("logFile");
                            if (logFile != null)
                            {
                                // When logFile is null, the loop keeps scanning the remaining
                                // applications of the same site.
                                directory = GetIIS7Property(logFile,"directory"); 
                                break;
                            }
                        }
                    }

                    if (!string.IsNullOrEmpty(directory))
                    {
                        break;
                    }
                }

                // Fallback for when no matching application was found or its site had no usable
                // logFile directory.
                if (string.IsNullOrEmpty(directory))
                {
                    WinApi.IIS7.AppHostAdminManager mgr1 = new WinApi.IIS7.AppHostAdminManager();
                    // Reads the central W3C log file element of the server-level log section.
                    WinApi.IIS7.IAppHostElement pLogSection = mgr.GetAdminSection("system.applicationHost/log", "MACHINE/WEBROOT/APPHOST");
                    WinApi.IIS7.IAppHostElement elementCentralLogFile = pLogSection.GetElementByName("CentralW3CLogFile");
                    directory = GetIIS7Property(elementCentralLogFile, "Directory");
                }
                if (!string.IsNullOrEmpty(directory))
                {
                    // Expansion is applied to whichever of the two sources supplied the value.
                    directory = Environment.ExpandEnvironmentVariables(directory);
                }
                return directory;

            }
            catch (Exception)
            {
            }
            return String.Empty;
        }

        /// <summary>
        /// Writes a plain-text report from IISDir rows. For each web site it writes a banner block
        /// with ID, name and bindings, followed by that site's virtual directories. It then lists
        /// the two named application pools and stores the file under the IISInfo_LT view. If
        /// OpenFile fails, nothing is written or collected.
        /// </summary>
        private void CollectIIS6DirectoryInfo()
        {
            try
            {
                SqlScriptCollector filecollector = new SqlScriptCollector(null, Db);
                // The fixed name in the private temp directory is the same one the 7.0+ report
                // uses.
                String filepath = Path.Combine(App.Current.PrivateTempDir, "IISLog.txt");
                if (!filecollector.OpenFile(filepath))
                {
                    return;
                }

                ICollection<IISDir> websites = Tables.IISDir.LookupWebSites(Db);
                // With no web sites, a one-line report is still closed and collected so that the
                // view explains the absence.
                if ((websites == null) || (websites.Count <= 0))
                {
                    filecollector.AppendToFile("No web sites found");
                    filecollector.CloseFile();
                    filecollector.CollectFile(filepath, @"DataByApplication_LT\Alvovio_LT\EV_LT\EVConfig_LT\IISInfo_LT");
                    return;
                }

                foreach (IISDir iisDir in websites)
                {
                    filecollector.AppendToFile("*******************************************************************************************************");
                    filecollector.AppendNewLine();
                    // Every property here is read through GetIISProperty, so a missing value
                    // prints its label followed by an empty field.
                    string serverID = GetIISProperty(iisDir, "ServerCommand", false);
                    filecollector.AppendToFile(string.Format("Site ID:   {0}", serverID));
                    string serverName = GetIISProperty(iisDir, "ServerComment", false);
                    filecollector.AppendToFile(string.Format("Site Name:   {0}", serverName));
                    string secureBinding = GetIISProperty(iisDir, "SecureBindings", false);
                    string serverbinding = GetIISProperty(iisDir, "ServerBindings", false);
                    // Plain bindings come first and secure bindings second, separated by a single
                    // space.
                    filecollector.AppendToFile(string.Format("Server Bindings:   {0} {1}", serverbinding, secureBinding));
                    filecollector.AppendToFile("*******************************************************************************************************");
                    filecollector.AppendNewLine();
                    filecollector.AppendNewLine();

                    // The site's virtual directories; only those whose metabase path starts with
                    // the site's path are listed under it.
                    ICollection<IISDir> vDirs = iisDir.GetVirtualDirectories(Db);
                    if ((vDirs != null) && (vDirs.Count > 0))
                    {
                        foreach (IISDir iisVDir in vDirs)
                        {
                            if (iisVDir.Path.StartsWith(iisDir.Path))
                            {

                                filecollector.AppendToFile(string.Format("Virtual Directory:    {0}", iisVDir.Name));
                                filecollector.AppendToFile("===================================================");
                                filecollector.AppendNewLine();
                                string appPoolId = GetIISProperty(iisVDir, "AppPoolId", false);
                                filecollector.AppendToFile(string.Format("AppPoolId:   {0}", appPoolId));
                                string access = GetIISProperty(iisVDir, "AccessFlags", false);
                                // Enum.Parse accepts a numeric string or flag names, and
                                // ToString("G") prints a flags value as comma-separated names, or
                                // as the number when no defined combination matches. A value that
                                // does not parse throws, and that ends the whole report through
                                // the outer catch.
                                if (!string.IsNullOrEmpty(access))
                                {
                                    IISAccessFlags accessFlags = (IISAccessFlags)Enum.Parse(typeof(IISAccessFlags), access);
                                    filecollector.AppendToFile(string.Format("AccessFlags:   {0}", accessFlags.ToString("G")));
                                }
                                string defaultdoc = GetIISProperty(iisVDir, "DefaultDoc", false);
                                filecollector.AppendToFile(string.Format("DefaultDoc:   {0}", defaultdoc));
                                filecollector.AppendToFile(string.Format("Path:   {0}", iisVDir.Path));
                                filecollector.AppendNewLine();

                            }
                        }
                        // A closing separator is written after a site's directory list only when
                        // the site has at least one virtual directory.
                        filecollector.AppendToFile("*******************************************************************************************************");
                    }
                }

                ICollection<IISDir> appPools = Tables.IISDir.GetApplicationPools(Db);
                if ((appPools == null) || (appPools.Count <= 0))
                {
                    return;
                }

                foreach (IISDir iisAppPool in appPools)
                {
                    // Only pools whose name compares equal to one of these two strings are
                    // reported; every other pool is skipped.
                    if ((iisAppPool.Name.CompareTo("EnterpriseVaultAppPool") == 0)
                        || (iisAppPool.Name.CompareTo("EVIndexingPool") == 0))
                        {
                            filecollector.AppendToFile(string.Format("Application Pool:    {0}", iisAppPool.Name));
                            filecollector.AppendToFile("===================================================");
                            filecollector.AppendNewLine();
                            string appPoolIdentityType = GetIISProperty(iisAppPool, "AppPoolIdentityType", false);
                            if (!string.IsNullOrEmpty(appPoolIdentityType))
                            {
                                // The identity type is stored as a number. A non-numeric value
                                // makes int.Parse throw, and that exception is caught by the outer
                                // handler.
                                IISAppPoolIdentity appPoolIdentity =
                                    (IISAppPoolIdentity)int.Parse(appPoolIdentityType);
                                // GetDescription returns an empty string for values outside its
                                // four cases, so the label is then printed with nothing after it.
                                filecollector.AppendToFile(string.Format("Application Pool Identity:    {0}", GetDescription(appPoolIdentity)));
                            }
                            string is32Bit = GetIISProperty(iisAppPool, "Enable32BitAppOnWin64", false);
                            if (!string.IsNullOrEmpty(is32Bit))
                            {
                                filecollector.AppendToFile(string.Format("Enable 32-Bit Applications:    {0}", is32Bit));
                            }
                            else
                            {
                                // A missing or empty property is reported as false.
                                filecollector.AppendToFile("Enable 32-Bit Applications:    false");
                            }
                        }
                }
                // The file is closed before CollectFile stores it under the same view path as the
                // no-sites case.
                filecollector.CloseFile();
                filecollector.CollectFile(filepath, @"DataByApplication_LT\Alvovio_LT\EV_LT\EVConfig_LT\IISInfo_LT");
            }
            catch (Exception e)
            {

                (new Tables.CmdLogEntry(Source, Tables.SdCmdLogTbl.EntryType.Error, e.Message)).Write(Db);
            }


        }

        /// <summary>
        /// Builds the same report for 7.0 and later from the live application host configuration.
        /// It opens IISLog.txt, lets EnumerateWebSites write the sites and application pools, then
        /// closes and collects the file. Any exception is logged, and the file is then not
        /// collected.
        /// </summary>
        private void CollectIIS7AboveDirectoryInfo()
        {
            try
            {
                SqlScriptCollector filecollector = new SqlScriptCollector(null, Db);
                String filepath = Path.Combine(App.Current.PrivateTempDir, "IISLog.txt");
                if (!filecollector.OpenFile(filepath))
                {
                    return;
                }

                WinApi.IIS7.AppHostAdminManager mgr = new WinApi.IIS7.AppHostAdminManager();
                WinApi.IIS7.IAppHostElement pSiteSection = mgr.GetAdminSection("system.applicationHost/sites", "MACHINE/WEBROOT/APPHOST");
                //
                // Enumerate sites
                WinApi.IIS7.IAppHostElementCollection pSitesCollection = pSiteSection.Collection;
                // EnumerateWebSites also appends the application pool section after the last site.
                EnumerateWebSites(pSitesCollection, filecollector);
                filecollector.CloseFile();
                filecollector.CollectFile(filepath, @"DataByApplication_LT\Alvovio_LT\EV_LT\EVConfig_LT\IISInfo_LT");
            }
            catch (Exception e)
            {
                (new Tables.CmdLogEntry(Source, Tables.SdCmdLogTbl.EntryType.Error, e.Message)).Write(Db);
            }

        }

        /// <summary>
        /// For each site, writes the banner block with ID, name and joined bindings, then the
        /// site's applications. After all sites it appends the application pool section. It has no
        /// catch of its own, so any exception propagates to the caller's handler.
        /// </summary>
        private void EnumerateWebSites(WinApi.IIS7.IAppHostElementCollection SitesCollection, SqlScriptCollector fileCollector)
        {
            uint siteCount = SitesCollection.Count;
            for (uint siteIndex = 0; siteIndex < siteCount; siteIndex++)
            {
                WinApi.IIS7.IAppHostElement pSiteElement = SitesCollection[siteIndex];
                fileCollector.AppendToFile("*******************************************************************************************************");
                fileCollector.AppendNewLine();
                string id = GetIIS7Property(pSiteElement, "ID");
                fileCollector.AppendToFile(string.Format("Site ID:   {0}", id));
                string name = GetIIS7Property(pSiteElement, "Name");
                fileCollector.AppendToFile(string.Format("Site Name:   {0}", name));
                WinApi.IIS7.IAppHostChildElementCollection childElem = pSiteElement.ChildElements;
                // BStrWrapper makes the indexer argument marshal as a BSTR string, so the child
                // element is selected by name rather than by position.
                WinApi.IIS7.IAppHostElement bindingElem = childElem[new System.Runtime.InteropServices.BStrWrapper("Bindings")];
                WinApi.IIS7.IAppHostElementCollection bindingCollection = bindingElem.Collection;
                uint cntBindings = bindingCollection.Count;
                StringBuilder sb = new StringBuilder();
                // Joins the bindings with "; " placed before every entry except the first.
                // Example: http with *:80: and https with *:443: give http:*:80:; https:*:443:.
                for (uint i = 0; i < cntBindings; i++)
                {
                    WinApi.IIS7.IAppHostElement pProtocol = bindingCollection[i];
                    string protocol = GetIIS7Property(pProtocol, "Protocol");
                    string binding = GetIIS7Property(pProtocol, "bindingInformation");
                    if (i != 0)
                    {
                        sb.Append("; ");
                    }
                    sb.Append(protocol);
                    sb.Append(":");
                    sb.Append(binding);
                }
                fileCollector.AppendToFile(string.Format("Server Bindings:   {0}", sb.ToString()));
                fileCollector.AppendToFile("*******************************************************************************************************");
                fileCollector.AppendNewLine();
                fileCollector.AppendNewLine();
                //
                // Collect Applications
                WinApi.IIS7.IAppHostElementCollection pAppCollection = pSiteElement.Collection;
                // The site name is passed along so that EnumerateApplications can build
                // per-application configuration paths.
                EnumerateApplications(pAppCollection, fileCollector, name);
            }
            //
            // App pool information
            InterrogateAppPools(fileCollector);
        }

        /// <summary>
        /// For each application with a path other than the root, writes its pool, the handler
        /// access policy, the default documents and the joined physical paths of its virtual
        /// directories. Values come from configuration sections read at that application's own
        /// path.
        /// </summary>
        private void EnumerateApplications(WinApi.IIS7.IAppHostElementCollection AppCollection, SqlScriptCollector fileCollector,String SiteName)
        {
            uint appCount = AppCollection.Count;
            for (uint appIndex = 0; appIndex < appCount; appIndex++)
            {
                WinApi.IIS7.IAppHostElement pAppElement = AppCollection[appIndex];
                string path = GetIIS7Property(pAppElement, "path");
                //
                // Remove the / , since this is the root of the application
                string virtDir = path.TrimStart(new char[] { '/' });
                if (!String.IsNullOrEmpty(virtDir))
                {
                    fileCollector.AppendToFile(string.Format("Virtual Directory:    {0}", virtDir));
                    fileCollector.AppendToFile("===================================================");
                    fileCollector.AppendNewLine();
                    string appPoolID = GetIIS7Property(pAppElement, "applicationPool");
                    fileCollector.AppendToFile(string.Format("AppPoolId:   {0}", appPoolID));
                    // Example: site Default Web Site with path /app gives
                    // MACHINE/WEBROOT/APPHOST/Default Web Site/app, so the sections below are read
                    // as they apply at that application.
                    string accessPath = "MACHINE/WEBROOT/APPHOST/" + SiteName + path;
                    WinApi.IIS7.AppHostAdminManager mgr = new WinApi.IIS7.AppHostAdminManager();
                    //
                    // Enumerate handlers
                    WinApi.IIS7.IAppHostElement pHandlerSection = mgr.GetAdminSection("system.webServer/handlers",accessPath);
                    // A null section leaves out the AccessFlags line for this application.
                    if (pHandlerSection != null)
                    {
                        // The accessPolicy attribute is printed as text, not decoded into names as
                        // in the older path.
                        string access = GetIIS7Property(pHandlerSection,"accessPolicy");
                        fileCollector.AppendToFile(string.Format("AccessFlags:   {0}",access));
                    }
                    //
                    // Enumerate Default Document
                    WinApi.IIS7.IAppHostElement pDefaultDocSection = mgr.GetAdminSection("system.webServer/defaultDocument",accessPath);
                    if (pDefaultDocSection != null)
                    {
                        // The files child holds the ordered default-document list, which is joined
                        // with "; ".
                        WinApi.IIS7.IAppHostElement pFileSection = pDefaultDocSection.GetElementByName("files");
                        WinApi.IIS7.IAppHostElementCollection pFileCollection = pFileSection.Collection;
                        uint fileCount = pFileCollection.Count;
                        StringBuilder sb = new StringBuilder();
                        for (uint fileInd = 0; fileInd < fileCount; fileInd++)
                        {
                            WinApi.IIS7.IAppHostElement pFile = pFileCollection[fileInd];
                            string FileName = GetIIS7Property(pFile, "value") ;
                            if (fileInd != 0)
                            {
                                sb.Append("; ");
                            }
                            sb.Append(FileName);
                        }
                        fileCollector.AppendToFile(string.Format("DefaultDoc:   {0}", sb.ToString()));
                    }
                    // The application's own collection holds its virtual directories, and each one
                    // contributes one physicalPath to the joined Path line.
                    WinApi.IIS7.IAppHostElementCollection pPathCollection = pAppElement.Collection;
                    uint pathCount = pPathCollection.Count;
                    StringBuilder sbPath = new StringBuilder();
                    for (uint pathInd = 0; pathInd < pathCount; pathInd++)
                    {
                        WinApi.IIS7.IAppHostElement pPathElement = pPathCollection[pathInd];
                        string value = GetIIS7Property(pPathElement, "physicalPath");
                        if (pathInd != 0)
                        {
                            sbPath.Append("; ");
                        }
                        sbPath.Append(value);
                        
                    }
                    fileCollector.AppendToFile(string.Format("Path:   {0}", sbPath.ToString()));
                    fileCollector.AppendNewLine();

                }
            }
        }

        /// <summary>
        /// Appends the application pool section. A blank line is written for every pool in the
        /// collection, but details are written only for the two named pools: the process model
        /// identity type and whether 32-bit applications are enabled. Errors are logged and end the
        /// section without rethrowing.
        /// </summary>
        private void InterrogateAppPools(SqlScriptCollector fileCollector)
        {
            try
            {
                WinApi.IIS7.AppHostAdminManager mgr = new WinApi.IIS7.AppHostAdminManager();
                WinApi.IIS7.IAppHostElement pPoolSection = mgr.GetAdminSection("system.applicationHost/applicationPools", "MACHINE/WEBROOT/APPHOST");
                // A missing section writes an explanatory line instead of throwing.
                if (pPoolSection == null)
                {
                    fileCollector.AppendToFile("Unable to query app pool information ");
                    return;
                }

                WinApi.IIS7.IAppHostElementCollection appPoolCollection = pPoolSection.Collection;
                // A null collection writes a short message and ends the section.
                if (appPoolCollection == null)
                {
                    fileCollector.AppendToFile("No application pools found");
                    return;
                }

                uint cntApps = appPoolCollection.Count;
                for (uint appCount = 0; appCount < cntApps; appCount++)
                {
                    WinApi.IIS7.IAppHostElement pAppPoolElement = appPoolCollection[appCount];
                    fileCollector.AppendNewLine();
                    string appName = GetIIS7Property(pAppPoolElement, "name");
                    if ((appName.CompareTo("EnterpriseVaultAppPool") == 0) || (appName.CompareTo("EVIndexingPool") == 0))
                    {
                        fileCollector.AppendToFile(string.Format("Application Pool: {0}", appName));
                        fileCollector.AppendToFile("===================================================");
                        fileCollector.AppendNewLine();
                        WinApi.IIS7.IAppHostChildElementCollection childElementCol = pAppPoolElement.ChildElements;
                        if (appPoolCollection != null)
                        {
                            // The processModel child is looked up by name through a BSTR argument,
                            // the same way as the bindings child.
                            WinApi.IIS7.IAppHostElement processModelElem = childElementCol[new System.Runtime.InteropServices.BStrWrapper("processModel")];
                            if (processModelElem != null)
                            {
                                WinApi.IIS7.IAppHostProperty identityTypeProp =
                                    processModelElem.GetPropertyByName("identityType");
                                if (identityTypeProp != null)
                                {
                                    // The identity is printed as the configuration's string form,
                                    // unlike the older path, which maps numbers through
                                    // GetDescription.
                                    fileCollector.AppendToFile(string.Format("Application Pool Identity: The application pool runs as: {0}", identityTypeProp.StringValue));
                                }
                            }
                        }

                        WinApi.IIS7.IAppHostProperty pProp = pAppPoolElement.GetPropertyByName("enable32BitAppOnWin64");
                        // Only a boxed bool that is true prints True. A missing property, a value
                        // of another type or false all print False.
                        if ((pProp != null) && (pProp.Value.GetType() == typeof(bool)) && ((bool)pProp.Value))
                        {
                            fileCollector.AppendToFile(string.Format("Enable 32-Bit Applications: {0}", true));
                        }
                        else
                        {
                            fileCollector.AppendToFile(string.Format("Enable 32-Bit Applications: {0}", false));
                        }
                    }
                }
            }
            catch (Exception e)
            {

                (new Tables.CmdLogEntry(new ObjectName(this.Source), Tables.SdCmdLogTbl.EntryType.Error, e.Message)).Write(Db);
            }
        }

        /// <summary>
        /// Returns the trimmed value of a directly looked-up IISDir property, or an empty string
        /// when the property is missing or any exception occurs. When the raw value ends in "; ",
        /// trailing semicolons are also removed: "a; b; " trims to "a; b;" and then to "a; b".
        /// </summary>
        private string GetIISProperty( IISDir dir, string Name, bool bSearchParent)
        {
            try
            {
                IISProperty prop = dir.LookupProperty(Db, Name, false);
                if( prop == null )
                {
                    return string.Empty;
                }
                string retval = prop.Value.Trim();
                if( prop.Value.EndsWith( "; " ) )
                {
                    return retval.TrimEnd(new char[] { ';' });
                }
                return retval;
            }
            catch( Exception e )
            {
                
            }
            return string.Empty;
        }

        /// <summary>
        /// Maps the four known identity values to fixed sentences. Any other value returns an empty
        /// string.
        /// </summary>
        private static String GetDescription(IISAppPoolIdentity value)
        {
            switch (value)
            {
                case IISAppPoolIdentity.LocalService:
                    return "The application pool runs as LocalService";
                case IISAppPoolIdentity.LocalSystem:
                    return "The application pool runs as LocalSystem:";
                case IISAppPoolIdentity.NetworkSystem:
                    return "The application pool runs as NetworkSystem";
                case IISAppPoolIdentity.SpecificUser:
                    return "The application pool runs as SpecificUser";
                default:
                    break;
            }
            return "";
        }
        /// <summary>
        /// Returns the property's StringValue, or an empty string when the element has no such
        /// property. The element must not be null, because the call on it would then throw a
        /// NullReferenceException.
        /// </summary>
        public static String GetIIS7Property( WinApi.IIS7.IAppHostElement pElement, string PropertyName)
        {
            WinApi.IIS7.IAppHostProperty pProp = pElement.GetPropertyByName(PropertyName);
            if( pProp == null )
            {
                return string.Empty;
            }
            return pProp.StringValue;
        }
        #endregion
    }
}
