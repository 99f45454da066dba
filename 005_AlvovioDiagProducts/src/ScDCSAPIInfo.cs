/*
 * Collects data from a DCS server's REST API when the DCSServer.RunUMCAPIs setting is on and all
 * connection settings are present. Run calls GetInfoFromAPI, which first gets a bearer token from
 * the UMC auth endpoint. It then downloads the events export as a zip and reads the SVA list to
 * create and fill the DCS_SVADetails table. For each SVA it requests a diagnostic package, polls
 * until the package file appears and stops growing, and queues that file in the shared
 * dcsPckgFiles collection, which is submitted once at the end. Any exception that escapes is
 * logged and turns the result into Incomplete.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using FileInfo = System.IO.FileInfo;

using Console = System.Console;

#endregion

namespace Alvovio.Diag.Products
{
    public class ScDCSAPIInfo : Collector
    {
        #region Data members

        private string umcIP;
        private string umcPort;
        private string dcsServerIP;
        private string dcsServerPort;
        private string umcUserName;
        private string authenticationCode;
        /// <summary>
        /// Null until GetInfoFromAPI reads it; its plain text is only taken out when the token
        /// request body is built.
        /// </summary>
        private SdSecureString umcPwd;
        /// <summary>
        /// Incremented once for each SVA row inserted.
        /// </summary>
        private int svaCounter = 0;
        /// <summary>
        /// Stays Success unless Run catches an exception, so it is also returned when the API step
        /// is skipped.
        /// </summary>
        private SdCmdTbl.Status collectorStatus = SdCmdTbl.Status.Success;
        /// <summary>
        /// Filled across several calls: GetSVADetails names it and adds its view, each GetDiagPckgs
        /// call may add one package file, and it is submitted only if at least one file was added.
        /// </summary>
        private ScBinaryFiles dcsPckgFiles = new ScBinaryFiles();

        /// <summary>
        /// Base for all DCS calls, made of the https scheme, server IP, port and the /sis-ui/api/
        /// path. It is empty when either part is missing, but GetInfoFromAPI returns before any
        /// call in that case, so callers always get a full base.
        /// </summary>
        public string DCSServiceUrl
        {
            get
            {
                var serviceUrl = string.Empty;
                if (!string.IsNullOrEmpty(dcsServerIP) && !string.IsNullOrEmpty(dcsServerPort))
                {
                    serviceUrl = "https://" + dcsServerIP + ":" + dcsServerPort + "/sis-ui/api/";
                }
                return serviceUrl;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// An error in any step ends the whole collection; the message and the stack trace go to
        /// the command log as two separate entries before the exception is reported.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            try
            {
                GetInfoFromAPI();
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(Db);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.StackTrace).Write(Db);
                ex.ReportToAlvovio(Db);
                collectorStatus = SdCmdTbl.Status.Incomplete;
            }
            return collectorStatus;
        }

        private void GetInfoFromAPI()
        {
            // When the switch is off (default false) nothing is collected and Run still returns
            // Success.
            if (!App.Current.VarList.Get("DCSServer.RunUMCAPIs", false)) return;
            umcPwd = App.Current.VarList.Get("DCSServer.UMCPassword", (SdSecureString)null);
            umcUserName = App.Current.VarList.Get("DCSServer.UMCUsername", "");
            umcIP = App.Current.VarList.Get("DCSServer.UMCIP", "");
            umcPort = App.Current.VarList.Get("DCSServer.UMCPort", "");
            dcsServerIP = App.Current.VarList.Get("DCSServer.DCSServerIP", "");
            dcsServerPort = App.Current.VarList.Get("DCSServer.DCSServerPort", "");
            // All six settings are required; one empty value or a missing password skips
            // collection without logging anything.
            if (string.IsNullOrEmpty(umcUserName) || string.IsNullOrEmpty(umcIP) || string.IsNullOrEmpty(umcPort) || string.IsNullOrEmpty(dcsServerIP) || string.IsNullOrEmpty(dcsServerPort) || umcPwd == null) return;
            // The token must exist before the next two calls, because their requests send it as a
            // bearer header; a failed login yields an empty token rather than an exception.
            authenticationCode = GenerateAPIAuthCode();
            GetEvents();
            GetSVADetails();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Function to generate the UMC API authentication code
        /// </summary>
        private string GenerateAPIAuthCode()
        {
            HttpWebRequest httpWebRequest;
            var authToken = string.Empty;
            // POSTs a JSON body with userName and password to the UMC token endpoint and returns
            // the accessToken field of the reply as a string.
            var url = "https://" + umcIP + ":" + umcPort + "/umcservices/rest/v1.0/auth/token";

            var oreq = string.Empty;

            httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            // Timeout is in milliseconds, so each request waits up to one minute.
            httpWebRequest.Timeout = 60000;
            httpWebRequest.ContentType = "application/json;";
            httpWebRequest.Method = "POST";

            try
            {
                Console.WriteLine(umcUserName);
                using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
                {
                    var authData = new { userName = umcUserName, password = umcPwd.GetStringInsecure() };
                    var json = JsonConvert.SerializeObject(authData);
                    streamWriter.Write(json);
                }

                // The callback is process-wide through ServicePointManager, so it also governs
                // certificate checks for every later request this collector makes; it accepts a
                // certificate only when the TLS policy reports no errors.
                ServicePointManager.ServerCertificateValidationCallback = (sender, cert, chain, sslPolicyErrors) => sslPolicyErrors == SslPolicyErrors.None;

                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    var resultJson = JObject.Parse(result);
                    // GetValue returns null when accessToken is absent, so ToString then throws
                    // and the catch block reports it, leaving the token empty.
                    var accessTocken = resultJson.GetValue("accessToken");
                    authToken = accessTocken.ToString();
                }
            }
            catch (Exception ex)
            {
                // Failures are reported but swallowed, so the caller goes on with an empty token.
                ex.ReportToAlvovio(Db);
            }
            return authToken;
        }

        private void GetEvents()
        {
            // The export is saved as events.zip in the private temp dir; download errors are
            // reported inside DownloadFileFromAPI rather than thrown.
            DownloadFileFromAPI((DCSServiceUrl + "v1/events/export"), App.Current.PrivateTempDir + "\\events.zip");
            // Collection depends on the file existing, not on the download's return value.
            if (File.Exists(App.Current.PrivateTempDir + "\\events.zip"))
            {
                ScBinaryFile dcsEvents = new ScBinaryFile
                {
                    AutoError = ScriptItem.ErrorHandling.WriteStderr,
                    AllowExecutables = true,
                    ExpandBy = ExpandBy.Alphabetically,
                    Path = App.Current.PrivateTempDir + "\\events.zip",
                    MostRecent = 1,
                    DirInArchive = "Logs"
                };

                // Wraps the zip in a one-item collection that is shown under the EventLogs view
                // path and run at once.
                var dcsevents = new ScBinaryFiles
                {
                    Name = "DCSEVENTS",
                    Views = {
                        new ViewBinaryFileList
                        {
                            Path = @"DataByApplication_LT\Alvovio_LT\DCSServer_LT\EventLogs_LT",
                            Groups = {"SVAEVENTLOGS"}
                        }
                    },
                    Groups = { "SVAEVENTLOGS" },
                    Items = { dcsEvents }
                };

                dcsevents.DirectCmd(new ObjectName(this), ForProduct + "DCSEVENTS");
            }
        }
        /// <summary>
        /// Function to get SVA dcsSVAdetails
        /// </summary>
        private void GetSVADetails()
        {
            List<SVADetails> dcsSVADetails;
            // Fetches every SVA of the datacenter as a JSON array and maps each entry to
            // SVADetails.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(DCSServiceUrl + "v1/assets/sva/datacenter/");
            httpWebRequest.ContentType = "application/json;";
            httpWebRequest.Method = "GET";
            httpWebRequest.Timeout = 60000;
            httpWebRequest.Headers["Authorization"] = "bearer " + authenticationCode;
            // Unlike the token request, HTTP or network failures here are not caught, so they
            // reach Run and mark the result Incomplete.
            var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
            {
                var result = streamReader.ReadToEnd();
                dcsSVADetails = JsonConvert.DeserializeObject<List<SVADetails>>(result);
                // A null or empty list creates no table and queues no packages, so only the final
                // Items check runs.
                if (dcsSVADetails != null && dcsSVADetails.Count > 0)
                {
                    var tableName = "DCS_SVADetails";
                    var tableCreateQueryBuilder = new StringBuilder("CREATE TABLE '");
                    tableCreateQueryBuilder.Append(tableName);
                    tableCreateQueryBuilder.Append("' (");
                    var isFirstColumn = true;

                    // Builds one string-typed column per public SVADetails property, in reflection
                    // order; for properties A and B the statement reads CREATE TABLE
                    // 'DCS_SVADetails' (A string,B string).
                    foreach (var info in typeof(SVADetails).GetProperties())
                    {
                        var property = info;
                        if (!isFirstColumn)
                            tableCreateQueryBuilder.Append(",");
                        else
                            isFirstColumn = false;

                        tableCreateQueryBuilder.Append(property.Name);
                        tableCreateQueryBuilder.Append(" ");
                        tableCreateQueryBuilder.Append("string");
                    }

                    tableCreateQueryBuilder.Append(")");
                    Sql.ExecuteNonScalar(Db, tableCreateQueryBuilder.ToString());
                    // The grid view reads the table with SELECT *, so it shows the rows inserted
                    // next.
                    AddQueryView(tableName, "DataByApplication_LT\\Alvovio_LT\\DCSServer_LT\\SVADetails_LT");

                    // The package collection is set up before the loop so each GetDiagPckgs call
                    // can append to it.
                    dcsPckgFiles.Name = "DCSDIAGPCKG";
                    var viewDcsDiaagpckgFiles = new ViewBinaryFileList
                    {
                        Path = @"DataByApplication_LT\Alvovio_LT\DCSServer_LT\DiagnosticPackage_LT",
                        Groups = { "SVADIAGPCKG" },
                    };
                    dcsPckgFiles.Groups.Add("SVADIAGPCKG");
                    dcsPckgFiles.Views.Add(viewDcsDiaagpckgFiles);

                    foreach (var svaDetail in dcsSVADetails)
                    {
                        tableName = "DCS_SVADetails";
                        svaCounter++;
                        var columnNames = new StringBuilder();
                        var columnValues = new StringBuilder();
                        isFirstColumn = true;

                        // Uses the same property order as the CREATE statement, so names and
                        // values line up.
                        foreach (var info in typeof(SVADetails).GetProperties())
                        {
                            var property = info;
                            var columnName = property.Name;
                            // The as cast turns any non-string property into null, which is stored
                            // as an empty string.
                            var columnValue = property.GetValue(svaDetail, null) as string;

                            if (!isFirstColumn)
                            {
                                columnNames.Append(",");
                                columnValues.Append(",");
                            }
                            else
                                isFirstColumn = false;

                            columnNames.Append(columnName);

                            // Single quotes are replaced with colons so the quoted literal stays
                            // whole, e.g. O'Neil is stored as O:Neil.
                            if (string.IsNullOrEmpty(columnValue))
                                columnValues.Append("''");
                            else
                                columnValues.Append("'" + columnValue.Replace("'", ":") + "'");
                        }

                        var tableInsertionQuery = string.Format("INSERT INTO '{0}' ({1}) VALUES ({2}) ", tableName,
                            columnNames.ToString(), columnValues.ToString());
                        columnNames = columnNames.Remove(0, columnNames.Length);
                        columnValues = columnValues.Remove(0, columnValues.Length);
                        Sql.ExecuteNonScalar(Db, tableInsertionQuery);

                        // Runs after the row insert; each call can block for minutes while the
                        // package is produced.
                        GetDiagPckgs(svaDetail);
                    }
                }
                // Packages are submitted together once, after all SVAs, and only if at least one
                // was found.
                if (dcsPckgFiles.Items.Count > 0)
                    dcsPckgFiles.DirectCmd(new ObjectName(this), ForProduct + "DCSDIAGPCKG");
            }
        }

        /// <summary>
        /// Function to download the SVA diag pkgs
        /// </summary>
        private void GetDiagPckgs(SVADetails dcsSVA)
        {
            SVADiagPkgDetails svaDiagpkgDetails = null;
            if (dcsSVA != null)
            {
                // POSTs the diagnosticpackage command for this SVA's Rid; the Rid in the reply is
                // what the polling loop looks for in the package list.
                var httpWebRequest = (HttpWebRequest)WebRequest.Create(DCSServiceUrl + "v1/commands/diagnosticpackage/" + dcsSVA.Rid);
                httpWebRequest.ContentType = "application/x-www-form-urlencoded";
                httpWebRequest.Method = "POST";
                httpWebRequest.Timeout = 60000;
                httpWebRequest.Headers["Authorization"] = "bearer " + authenticationCode;
                var httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                {
                    var result = streamReader.ReadToEnd();
                    svaDiagpkgDetails = JsonConvert.DeserializeObject<SVADiagPkgDetails>(result);
                }
                httpWebRequest.Abort();
                httpResponse = null;
                if (svaDiagpkgDetails != null)
                {
                    var isDownloaded = false;
                    var sw = System.Diagnostics.Stopwatch.StartNew();

                    List<SVADiagPkgDetails> diagPackages = null;
                    // The first poll happens only after a fixed 30 second wait.
                    System.Threading.Thread.Sleep(30000);
                    var count = 1;
                    // Polls the package list until the requested Rid appears with a file path, for
                    // at most five minutes; the limit is checked only between polls, so a poll
                    // already under way can run past it.
                    while (!isDownloaded && sw.Elapsed.TotalMinutes < 5)
                    {
                        httpWebRequest = null;
                        httpResponse = null;
                        diagPackages = null;
                        count = count + 1;

                        httpWebRequest = (HttpWebRequest)WebRequest.Create(DCSServiceUrl + "v1/commands/diagnosticpackages/");
                        httpWebRequest.ContentType = "application/json;";
                        httpWebRequest.Method = "GET";
                        httpWebRequest.Timeout = 60000;
                        httpWebRequest.Headers["Authorization"] = "bearer " + authenticationCode;
                        httpResponse = (HttpWebResponse)httpWebRequest.GetResponse();
                        using (var streamReader = new StreamReader(httpResponse.GetResponseStream()))
                        {
                            var result = streamReader.ReadToEnd();
                            diagPackages = JsonConvert.DeserializeObject<List<SVADiagPkgDetails>>(result);

                            if (diagPackages != null && diagPackages.Count > 0)
                            {
                                foreach (var diagPkgs in diagPackages)
                                {
                                    // Only an entry with the same Rid and a non-null Filepath
                                    // counts, and that Filepath is read as a local file path.
                                    if (diagPkgs.Rid == svaDiagpkgDetails.Rid && diagPkgs.Filepath != null)
                                    {
                                        var fileInfo = new FileInfo(diagPkgs.Filepath.ToString());
                                        long fileSize;
                                        // Waits until the file size is the same across a 30 second
                                        // interval, e.g. 10 MB then 12 MB loops again, 12 MB then
                                        // 12 MB stops; FileInfo.Length throws if the file does not
                                        // exist, which ends the run through Run's catch.
                                        do
                                        {
                                            fileSize = fileInfo.Length;
                                            System.Threading.Thread.Sleep(30000);
                                            fileInfo = new FileInfo(diagPkgs.Filepath.ToString());
                                        } while (fileInfo.Length != fileSize);
                                        // The list entry replaces the command reply so that its
                                        // Filepath is used below.
                                        svaDiagpkgDetails = diagPkgs;
                                        isDownloaded = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // If five minutes pass without a match, this SVA adds no package and
                    // processing moves to the next one.
                    if (isDownloaded)
                    {
                        // Checks that the file still exists before queuing it in the shared
                        // collection.
                        if (svaDiagpkgDetails.Filepath != null && File.Exists(svaDiagpkgDetails.Filepath.ToString()))
                        {
                            var dcsDiagPckgInfo = new ScBinaryFile
                            {
                                AutoError = ScriptItem.ErrorHandling.WriteStderr,
                                AllowExecutables = true,
                                ExpandBy = ExpandBy.Alphabetically,
                                Path = svaDiagpkgDetails.Filepath.ToString(),
                                MostRecent = 1,
                                DirInArchive = "Logs"
                            };
                            dcsPckgFiles.Items.Add(dcsDiagPckgInfo);
                        }
                    }
                    svaDiagpkgDetails = null;
                }
            }
        }

        /// <summary>
        /// Function to add the query view
        /// </summary>
        private void AddQueryView(string tableName, string viewPath, List<FieldDisplayType> fieldDisplayTypes = null)
        {
            try
            {
                // Errors here are logged but not rethrown, so GetSVADetails still inserts rows
                // even without a view.
                var query = new Sql
                {
                    SelectStr = "SELECT * FROM " + tableName,
                    FieldDisplayTypes = fieldDisplayTypes
                };
                new ScGridView(query, new ObjectName(this), viewPath).Write(Db);
            }
            catch (Exception ex)
            {
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.Message).Write(Db);
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, ex.StackTrace).Write(Db);
            }
        }

        /// <summary>
        /// Downloads apiURL to outputFilePath with the bearer token header and returns true on
        /// success; on failure it reports the exception and returns false instead of throwing.
        /// </summary>
        private bool DownloadFileFromAPI(string apiURL, string outputFilePath)
        {
            bool blnResult;
            try
            {
                using (var webClient = new WebClient())
                {
                    webClient.Headers["Authorization"] = "bearer " + authenticationCode;
                    webClient.DownloadFile(apiURL, outputFilePath);
                }
                blnResult = true;
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio();
                blnResult = false;
            }
            return blnResult;
        }
        #endregion
    }
}
