using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;
using System.Data;
using System.Net;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;

namespace Alvovio.Diag.Products
{
    internal class Services
    {
        internal static int[] Ok = new int[] { 0 };
        internal static int[] OkOrNever = new int[] { 0, 1077 };

        /// <summary>
        /// Get the OS-specific services.
        /// </summary>
        internal static List<ScService> OsSpecificServices
        {
            get
            {
                // Only x86_32 selects the 32-bit list. Every other architecture value falls
                // through to the 64-bit list.
                if (EPMPProductWrite.InstalledOS.Architecture == OsArchitecture.x86_32)
                {
                    return X86Services;
                }
                else
                {
                    return X64Services;
                }
            }
        }

        /// <summary>
        /// Provides a list of the X86-specific services.
        /// </summary>
        private static List<ScService> X86Services
        {
            get
            {
                List<ScService> listServices = new List<ScService>();

                // COMMON returns a new list on each access, so each caller gets its own copy to
                // extend.
                listServices.AddRange(COMMON);

                listServices.Add(new ScService("BHDrvx86") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });

                /**
                 * SNAC 3.1 introduced the following new services
                 **/
                if (OsType.Windows2003 == EPMPProductWrite.InstalledOS.OsType)
                {
                    listServices.Add(new ScService("IDSxpx86") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                    listServices.Add(new ScService("SYMTDI") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                }
                else if (OsType.WindowsVista <= EPMPProductWrite.InstalledOS.OsType)
                {
                    listServices.Add(new ScService("IDSvix86") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                }
                // SNAC 3.1

                //Add CP service for Integrated builds
                if (EPMP.CurrentProductSettings.Prod_ShortName == "SCS")
                {
                    // eeCtrl is added on 32-bit only for the SCS edition, whereas the 64-bit list
                    // always includes it.
                    listServices.Add(new ScService("eeCtrl") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.CAUTION, StatusIfNotInstalled = SdRptTbl.StatusType.NORMAL });
                }

                return listServices;
            }
        }

        /// <summary>
        /// Provides a list of the X64-specific services.
        /// </summary>
        private static List<ScService> X64Services
        {
            get
            {
                List<ScService> listServices = new List<ScService>();

                listServices.AddRange(COMMON);

                listServices.Add(new ScService("BHDrvx64") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                // When eeCtrl is missing entirely the report shows NORMAL. It shows CAUTION only
                // when the driver is installed but not running.
                listServices.Add(new ScService("eeCtrl") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.CAUTION, StatusIfNotInstalled = SdRptTbl.StatusType.NORMAL });
                listServices.Add(new ScService("EraserUtilRebootDrv") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.CAUTION, StatusIfNotInstalled = SdRptTbl.StatusType.NORMAL });

                // The ELAM driver was added in Windows10 (1507)
                if (OsType.Windows2016 < EPMPProductWrite.InstalledOS.OsType)
                {
                    // OkOrNever is passed here, where most entries use the default; it is the only
                    // place in the shown code that uses it.
                    listServices.Add(new ScService("SymELAM", ScService.StartMode.SystemStart, OkOrNever, false, true, true) { IsADriver = true });
                }

                /**
                 * SNAC 3.1 introduced the following new services
                 **/
                if (OsType.WindowsVista <= EPMPProductWrite.InstalledOS.OsType)
                {
                    listServices.Add(new ScService("IDSvia64") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                }
                // SNAC 3.1

                if (EPMP.CurrentProductSettings.Prod_ShortName == "EPCloud")
                {
                    listServices.Add(new ScService("ssPaSetMgr") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                }

                return listServices;
            }
        }

        /// <summary>
        /// Get a list of the services that are common.
        /// </summary>
        private static List<ScService> COMMON
        {
            get
            {
                List<ScService> listServices = new List<ScService>();

                listServices.Add(new ScService("NAVENG") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                listServices.Add(new ScService("NAVEX15") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                listServices.Add(new ScService("SRTSP") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                listServices.Add(new ScService("SRTSPX") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                listServices.Add(new ScService("SymEvent") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                listServices.Add(new ScService("SymIRON") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });

                // The edition name decides between two disjoint driver sets, so any edition other
                // than EPCloud gets the SCS set.
                if (EPMP.CurrentProductSettings.Prod_ShortName == "EPCloud")
                {
                    listServices.Add(new ScService("ccSet_Cloud") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                    listServices.Add(new ScService("ccSet_NIS") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                    listServices.Add(new ScService("NIS") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                    listServices.Add(new ScService("SsPaAdm") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                    listServices.Add(new ScService("ssSpnAv") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                }
                else
                {
                    listServices.Add(new ScService("dcDrv") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.CAUTION });
                    listServices.Add(new ScService("ccSet_SCS") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                    // SCS is the one entry in this list marked as not a driver.
                    listServices.Add(new ScService("SCS") { IsADriver = false, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                }

                /* These are the platform-independent, TDI drivers. They're the last in this list. */
                if (EPMPProductWrite.InstalledOS.OsType == OsType.Windows2008)
                {
                    listServices.Add(new ScService("SymTDIv") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                }
                else if (OsType.Windows2012 <= EPMPProductWrite.InstalledOS.OsType)
                {
                    listServices.Add(new ScService("SymNets") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                }

                return listServices;
            }
        }
    }

    internal class NISServices : Services
    {
        static private List<ScService> nisCurrentServices = new List<ScService>();

        internal static List<ScService> CurrentServices
        {
            get
            {
                if (nisCurrentServices.Count == 0)
                {
                    // The list is built only on the first call and cached for the process, so the
                    // OS and product settings seen at that moment decide its content.
                    // OsSpecificServices always includes the COMMON entries, so the count is never
                    // zero afterwards and SymEFAsi is appended exactly once.
                    nisCurrentServices = Services.OsSpecificServices;
                    nisCurrentServices.Add(new ScService("SymEFAsi") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL });
                }
                return nisCurrentServices;
            }
        }
    }

    internal class BFEService : Services
    {
        static private List<ScService> lBFEService = new List<ScService>();

        internal static List<ScService> CurrentServices
        {
            get
            {
                if (lBFEService.Count == 0)
                {
                    // Filled once on first access. Later calls return the same list instance, so
                    // whatever a caller adds to it is seen by every other caller.
                    lBFEService.Add(new ScService("BFE") { IsADriver = true, StatusIfNotRunning = SdRptTbl.StatusType.NORMAL, AcceptableStartModes = ScService.StartMode.DemandStart });
                }
                return lBFEService;
            }
        }
    }

    /// <summary>
    /// This class is used to store a single row of data in the PUP database table.
    /// 
    /// A PUP will have different table entries depending on whether the MDIR has been run or the Diag standalone utility was run.
    /// 
    /// If the MDIR has NOT been run, then only the UUID, KbLink, ProductName, and Publisher will be available.
    /// If the MDIR HAS been run, then the Kblink will be available, and Found will be set to TRUE.  If the Diag standalone utility has been run, then the
    /// PUP scan was not performed against the system, only the URL redirect interceptor, so make sure to inform the user as such if they insist on the
    /// Diag standalone utility only.
    /// </summary>
    internal class PupData
    {
        public string m_sUUID { get; private set; }
        public string m_sProductName { get; private set; }
        public string m_sDisplayVersion { get; private set; }
        public string m_sKbLink { get; private set; }
        public string m_sInstallDate { get; private set; }
        public string m_sInstallLocation { get; private set; }
        public string m_sInstallSource { get; private set; }
        public string m_sPublisher { get; private set; }
        public string m_sUninstall { get; private set; }
        public bool m_sFound { get; private set; }
        /// <summary>
        /// Columns are read by position, so the row must follow the order of the columns array:
        /// UUID, name, version, KB link, install date, location, source, publisher, uninstall
        /// string, found. A null or non-bool value in column 9 makes the cast throw.
        /// </summary>
        private PupData(DataRow row)
        {
            this.m_sUUID = row[0].ToString();
            this.m_sProductName = row[1].ToString();
            this.m_sDisplayVersion = row[2].ToString();
            this.m_sKbLink = row[3].ToString();
            this.m_sInstallDate = row[4].ToString();
            this.m_sInstallLocation = row[5].ToString();
            this.m_sInstallSource = row[6].ToString();
            this.m_sPublisher = row[7].ToString();
            this.m_sUninstall = row[8].ToString();
            this.m_sFound = (bool)row[9];
        }

        /// <summary>
        /// Constructor called when a PUP's UUID and KBLink has been found in the URL redirect interceptor.
        /// </summary>
        /// <param name="sUuid">PUP's UUID</param>
        /// <param name="sKblink">KBLink from which the PUP was downloaded.</param>
        public PupData(string sUuid, string sKblink, RegKey key)
        {
            this.m_sUUID = sUuid;
            this.m_sKbLink = sKblink;
            // Registry values that are absent become empty strings rather than null, so later
            // string use and the insert in Save see text.
            this.m_sProductName = key.GetStringValue("DisplayName", "");
            this.m_sDisplayVersion = key.GetStringValue("DisplayVersion", "");
            this.m_sInstallDate = key.GetStringValue("InstallDate", "");
            this.m_sInstallLocation = key.GetStringValue("InstallLocation", "");
            this.m_sInstallSource = key.GetStringValue("InstallSource", "");
            this.m_sPublisher = key.GetStringValue("Publisher", "");
            this.m_sUninstall = key.GetStringValue("UninstallString", "");
            // Entries built from the registry are always marked as found, while entries built from
            // a PupItem are always marked as not found.
            this.m_sFound = true;
        }

        /// <summary>
        /// Constructor called when a PUP is detected by the MDIR, thus only a subset of its data is available.
        /// </summary>
        /// <param name="pi">PUP item retrieved from the JSON List.</param>
        public PupData(PupItem pi)
        {
            // Version, install date, location, source and uninstall string stay null here.
            this.m_sUUID = pi.uuid;
            this.m_sProductName = pi.name;
            this.m_sKbLink = pi.kbLink;
            this.m_sPublisher = pi.publisher;
            this.m_sFound = false;
        }

        /// <summary>
        /// Save the PUP data to the database.
        /// 
        /// Called only if the PUP was discovered and not if the MDIR simply retrieved the PUP's metadata from Alvovio and the PUP was not found.
        /// </summary>
        /// <param name="db">Static database connection object.</param>
        /// <returns>Whether the database was updated.</returns>
        public bool Save(Db db)
        {
            Sql<PupTbl> sql = new Sql<PupTbl>(db);
            sql.AddField(PupTbl.UUID_LTH, this.m_sUUID);
            sql.AddField(PupTbl.ProductName_LTH, this.m_sProductName);
            sql.AddField(PupTbl.DisplayVersion_LTH, this.m_sDisplayVersion);
            sql.AddField(PupTbl.Kblink_LTH, this.m_sKbLink);
            sql.AddField(PupTbl.InstallDate_LTH, this.m_sInstallDate);
            sql.AddField(PupTbl.InstallLocation_LTH, this.m_sInstallLocation);
            sql.AddField(PupTbl.InstallSource_LTH, this.m_sInstallSource);
            sql.AddField(PupTbl.Publisher_LTH, this.m_sPublisher);
            sql.AddField(PupTbl.UninstallString_LTH, this.m_sUninstall);
            sql.AddField(PupTbl.Found_LTH, this.m_sFound);
            // Save has no other exit, so it either returns true or lets the insert's failure
            // handling take over.
            sql.Insert(DbException.Throw.Yes);

            // The return value is always true and carries no information about the insert.
            return true;
        }
    
        /// <summary>
        /// An array of all table columns, used when querying the database.
        /// </summary>
        static private Field[] columns = { PupTbl.UUID_LTH, PupTbl.ProductName_LTH, PupTbl.DisplayVersion_LTH, PupTbl.Kblink_LTH, PupTbl.InstallDate_LTH, PupTbl.InstallLocation_LTH, PupTbl.InstallSource_LTH, PupTbl.Publisher_LTH, PupTbl.UninstallString_LTH, PupTbl.Found_LTH };
    

        /// <summary>
        /// Given the database connection and a unique PUP UUID, return the PUP's database data in a single PupData instance.
        /// </summary>
        /// <param name="db">Static database connection object.</param>
        /// <param name="sUuid">PUP's unique UUID used to search the database.</param>
        /// <returns>PupData instance.</returns>
        public static PupData RetrievePupFromDb(Db db, string sUuid)
        {
            Sql<PupTbl> sql = new Sql<PupTbl>(db);
            // Matches on exact UUID equality. If several rows share a UUID, only the first
            // returned row is used.
            sql.Where = sql.Where.And(PupTbl.UUID_LTH, SqlWhere.Operator.Equal, sUuid);
            sql.AddFields(columns);

            DataTable table = sql.ExecuteRows();
            if (table.Rows.Count > 0)
            {
                return new PupData(table.Rows[0]);
            }
            else
            {
                // Callers must handle null, which is returned when no row matches.
                return null;
            }
        }

        /// <summary>
        /// Retrieve the number of the PUP entries in the database.
        /// </summary>
        public static int RetrievePupEntrycount(Db db)
        {
             Sql<PupTbl> sql = new Sql<PupTbl>(db);
             // The count is taken by fetching every UUID row and counting them client-side, so the
             // cost grows with the table size.
             sql.AddField(PupTbl.UUID_LTH);
             DataTable table = sql.ExecuteRows();
             return table.Rows.Count;
        }
        
        /// <summary>
        /// Retrieve all PUPs in the database that WERE FOUND.
        /// </summary>
        /// <param name="db">Static database connection object.</param>
        /// <returns>List<PupData>.</returns>
        public static List<PupData> RetrieveAllPupsFoundFromDb(Db db)
        {
            Sql<PupTbl> sql = new Sql<PupTbl>(db);
            // Only rows whose Found flag is true are returned.
            sql.Where = sql.Where.And(PupTbl.Found_LTH, SqlWhere.Operator.Equal, true);
            sql.AddFields(columns);

            DataTable table = sql.ExecuteRows();
            if (table.Rows.Count == 0)
            {
                // Null, not an empty list, is returned when nothing was found, so callers must
                // check for null before iterating.
                return null;
            }
            
            List<PupData> listPupData = new List<PupData>();
            foreach (DataRow row in table.Rows)
            {
                listPupData.Add(new PupData(row));
            }

            return listPupData;
        }
    }

    internal class PupWebRequest : IDisposable
    {
        private HttpWebRequest  m_webRequest;
        private WebResponse     m_webResponse;
        private int             m_nRetryCount;
        private const int       MAX_RETRIES = 2;

        /// <summary>
        /// Constructor for the class that encapsulates the web request.
        /// </summary>
        public PupWebRequest()
        {
            // One request object is created per instance; each retry replaces it with a fresh copy.
            this.m_webRequest = (HttpWebRequest)WebRequest.Create("https://apps.example/vrq/extensions/pups/");
            this.m_webRequest.ContentType = "application/json;charset=UTF-8";
            this.m_webRequest.Method = "GET";
            // Timeout is given in milliseconds, so this is 60 seconds.
            this.m_webRequest.Timeout = 60 * 1000;
            this.m_nRetryCount = 0;
        }

        /// <summary>
        /// Send the web request and wait for the response.
        /// </summary>
        /// <returns>Returns true if the web request was succesful; else false.</returns>
        public bool SendRequest()
        {
            // The count goes up before the attempt, so with MAX_RETRIES = 2 there are two attempts
            // in all. After the first failure the count is 1 and ShouldRetry returns true; after
            // the second it is 2 and ShouldRetry returns false.
            if (this.m_nRetryCount > 0)
            {
                HttpWebRequest prev = this.m_webRequest;
                this.m_webRequest = (HttpWebRequest)WebRequest.Create(prev.RequestUri);
                this.m_webRequest.ContentType = prev.ContentType;
                this.m_webRequest.Method = prev.Method;
                this.m_webRequest.Timeout = prev.Timeout;
            }
            this.m_nRetryCount ++;
            try
            {
                // The calling thread blocks on the wait handle until the request completes or
                // fails. Only a WebException is turned into false; any other exception reaches the
                // caller.
                IAsyncResult asyncResult = this.m_webRequest.BeginGetResponse(null, null);
                asyncResult.AsyncWaitHandle.WaitOne();
                this.m_webResponse = this.m_webRequest.EndGetResponse(asyncResult);
            }
            catch (WebException)
            {
                return false;
            }
            return true;        
        }

        /// <summary>
        /// Retrieve the response.
        /// </summary>
        /// <returns>List<PupItem></returns>
        public List<PupItem> GetResponse()
        {
            // Null response returned by MDIR from existing code.  Just error return back to caller.
            if (this.m_webResponse == null)
            {
                // Null here means SendRequest either has not been called or did not succeed.
                return null;
            }

            // Get response received from the server
            HttpWebResponse webResponse = (HttpWebResponse)this.m_webRequest.GetResponse();
            List<PupItem> lResp;

            // If success return the JSON List
            if (HttpStatusCode.OK <= webResponse.StatusCode)
            {
                // Disposing the reader also closes the response stream it wraps.
                using (StreamReader xx = new StreamReader(this.m_webResponse.GetResponseStream()))
                {
                    lResp = JsonConvert.DeserializeObject<List<PupItem>>(xx.ReadToEnd());
                }
            }
            else
            {
                return null;
            }

            return lResp;
        }

        /// <summary>
        /// Close the response.
        /// </summary>
        public void Dispose()
        {
            // The response may be null if no attempt succeeded, so Dispose checks for null before
            // closing it.
            if (this.m_webResponse != null)
            {
                this.m_webResponse.Close();
            }
        }

        /// <summary>
        /// Determine whether or not to retry the web request if it failed.
        /// </summary>
        public bool ShouldRetry()
        {
            // Only meaningful after SendRequest has run at least once, because the count starts at
            // 0.
            return this.m_nRetryCount < MAX_RETRIES;
        }
    }
}
