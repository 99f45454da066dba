/*
 * Collects database and telemetry settings of the management server into database variables. Run
 * finds the install directory through the path mapping named "SeeServerInstallationDir", which
 * SeeServer.CollectProduct sets, and stops with NoExecution when GEServerConfig.xml is absent
 * there. Otherwise it gathers key/value pairs in one list, in this order: registry database type
 * and version, then DBConnection items, then telemetry items from the XML. It writes each pair as
 * a variable. Any exception ends the run with Error.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products.SEE.Server
{
    public class SeeServerInfo : Collector
    {
        /// <summary>
        /// The status moves from Success to Completed once every pair is written. An early return
        /// gives NoExecution, and an exception gives Error.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            SdCmdTbl.Status status = SdCmdTbl.Status.Failure;

            // Filled by the three reader methods in call order; a key may appear more than once if
            // the XML repeats an item.
            List<KeyValuePair<string, string>> DBStats = new List<KeyValuePair<string, string>>();

            try
            {
                // Set base status as success
                status = SdCmdTbl.Status.Success;


                // Resolved through the mapping that SeeServer.CollectProduct sets under this name,
                // not read from the registry again.
                string sInstallDir = FsRegMap.GetPath(Db, "SeeServerInstallationDir");
                string xmlFilename = Path.Combine(sInstallDir, "GEServerConfig.xml");

                // SEE server may not be installed on the system, so we need to check if the file exists
                if (!File.Exists(xmlFilename))
                {
                    // A missing config file counts as no execution, not as a failure.
                    status = SdCmdTbl.Status.NoExecution;
                    return status;
                }

                // Runs before the XML readers, so the registry pairs come first in DBStats.
                ReadDBVesionFromRegistry(DBStats);
                // Both readers open and parse the same file separately.
                ReadDBConfiguration(xmlFilename, DBStats);
                ReadTelemetryConfiguration(xmlFilename, DBStats);

                // Each pair gets its own DbVar and is set with this collector's Source, in list
                // order.
                foreach (var keyValuePair in DBStats)
                {
                    var sdVarServerDatabase = new DbVar(Db);
                    sdVarServerDatabase.Set(keyValuePair.Key, keyValuePair.Value, Source);
                }

                // Reached only when all three readers and all writes finish without throwing.
                status = SdCmdTbl.Status.Completed;
            }
            catch (Exception ex)
            {
                // Pairs already written before the exception stay written.
                status = SdCmdTbl.Status.Error;
                ex.ReportToAlvovio();
            }

            return status;
        }

        /// <summary>
        /// The same registry key SeeServer uses for detection.
        /// </summary>
        private const string BaseKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\Endpoint Encryption\managementserver";

        /// <summary>
        /// Adds nothing when the key is missing. Otherwise it adds exactly two pairs, with empty
        /// strings for absent values.
        /// </summary>
        private void ReadDBVesionFromRegistry(List<KeyValuePair<string, string>> DBStats)
        {
            using (RegKey regKey = RegKey.Open(BaseKey, SystemView.CurrentSystem))
            {
                // Open gives null when the key does not exist, so that case is skipped rather than
                // treated as an error.
                if (regKey != null)
                {
                    string sDatabaseType = regKey.GetStringValue("Database", string.Empty);
                    string sDatabaseVersion = regKey.GetStringValue("DBVersion", string.Empty);

                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.DB", sDatabaseType));
                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.DBVersion", sDatabaseVersion));
                }
            }
        }

        /// <summary>
        /// Adds a pair for each DBConnection item named DataSource, PortNum or DBUser, under its
        /// own key name.
        /// </summary>
        private void ReadDBConfiguration(string filename, List<KeyValuePair<string, string>> DBStats)
        {
            var reader = new XmlTextReader(filename);
            // With no resolver, external resources the file refers to are not fetched while it is
            // parsed.
            reader.XmlResolver = null;
            var document = new XPathDocument(reader);
            var navigator = document.CreateNavigator();

            // The leading "//" finds DBConnection elements under any
            // GuardianEdgeServerConfig/configuration path anywhere in the document.
            XPathNodeIterator iterator = navigator.Select("//GuardianEdgeServerConfig/configuration/DBConnection");

            // The Count check skips the loop when nothing matched; the loop alone would also add
            // nothing in that case.
            if (iterator.Count > 0)
            {
                while (iterator.MoveNext())
                {
                    // A DBConnection with no child nodes adds no pairs.
                    if (iterator.Current.HasChildren)
                    {
                        // Only direct children named "item" with no namespace are visited.
                        XPathNodeIterator nameiterator = iterator.Current.SelectChildren("item", string.Empty);
                        while (nameiterator.MoveNext())
                        {
                            // GetAttribute gives an empty string when the attribute is missing,
                            // and that matches no case below.
                            string ItemNames = nameiterator.Current.GetAttribute("name", string.Empty);

                            if (ItemNames != null)
                                switch (ItemNames)
                                {
                                    case "DataSource":
                                        // The value is the element's full text. For example, an
                                        // item with name="PortNum" and text 1433 becomes the pair
                                        // "SeeServer.DBPorts" = "1433".
                                        DBStats.Add(new KeyValuePair<string, string>("SeeServer.DataSource", nameiterator.Current.Value));
                                        break;
                                    case "PortNum":
                                        // The stored key is "SeeServer.DBPorts", not one built
                                        // from the item name "PortNum".
                                        DBStats.Add(new KeyValuePair<string, string>("SeeServer.DBPorts", nameiterator.Current.Value));
                                        break;
                                    case "DBUser":
                                        DBStats.Add(new KeyValuePair<string, string>("SeeServer.DBUser", nameiterator.Current.Value));
                                        break;
                                }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works like ReadDBConfiguration, but it looks at the configuration section named
        /// TelemetryConfiguration and knows more item names.
        /// </summary>
        private void ReadTelemetryConfiguration(string filename, List<KeyValuePair<string, string>> DBStats)
        {
            var reader = new XmlTextReader(filename);
            reader.XmlResolver = null;
            var document = new XPathDocument(reader);
            var navigator = document.CreateNavigator();

            // Only configuration elements whose name attribute is exactly "TelemetryConfiguration"
            // match.
            XPathNodeIterator iterator = navigator.Select("//GuardianEdgeServerConfig/configuration[@name=\"TelemetryConfiguration\"]");

            if (iterator.Count > 0)
            {
                while (iterator.MoveNext())
                {
                    if (iterator.Current.HasChildren)
                    {
                        XPathNodeIterator nameiterator = iterator.Current.SelectChildren("item", string.Empty);
                        while (nameiterator.MoveNext())
                        {
                            string ItemNames = nameiterator.Current.GetAttribute("name", string.Empty);

                            // Unlike the DBConnection reader, each key here is the item name with
                            // the prefix "SeeServer." added.
                            switch (ItemNames)
                            {
                                case "TelemetryServers":
                                    // Stores the element's full text unchanged; any list inside it
                                    // is not split into separate pairs.
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.TelemetryServers", nameiterator.Current.Value));
                                    break;
                                case "TelemetryServerIndex":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.TelemetryServerIndex", nameiterator.Current.Value));
                                    break;
                                case "AdminActivityLastProcessed":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.AdminActivityLastProcessed", nameiterator.Current.Value));
                                    break;
                                case "ClientEventLastProcessed":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.ClientEventLastProcessed", nameiterator.Current.Value));
                                    break;
                                case "BacklogPurgeExpiryDays":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.BacklogPurgeExpiryDays", nameiterator.Current.Value));
                                    break;
                                case "BacklogMaxFailedRuns":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.BacklogMaxFailedRuns", nameiterator.Current.Value));
                                    break;
                                case "BacklogRunAgeFilterDays":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.BacklogRunAgeFilterDays", nameiterator.Current.Value));
                                    break;
                                case "PingMaxBurst":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.PingMaxBurst", nameiterator.Current.Value));
                                    break;
                                case "PingBurstIntervalSeconds":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.PingBurstIntervalSeconds", nameiterator.Current.Value));
                                    break;
                                case "ScheduledDayOfWeek":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.ScheduledDayOfWeek", nameiterator.Current.Value));
                                    break;
                                case "ScheduledRunTimeOfDay":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.ScheduledRunTimeOfDay", nameiterator.Current.Value));
                                    break;
                                case "StoredProcConnectionTimeoutSeconds":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.StoredProcConnectionTimeoutSeconds", nameiterator.Current.Value));
                                    break;
                                case "TelemetryServerTimeoutSeconds":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.TelemetryServerTimeoutSeconds", nameiterator.Current.Value));
                                    break;
                                case "PingRetries":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.PingRetries", nameiterator.Current.Value));
                                    break;
                                case "PingRetryDelaySeconds":
                                    DBStats.Add(new KeyValuePair<string, string>("SeeServer.PingRetryDelaySeconds", nameiterator.Current.Value));
                                    break;
                                // Items with other names are ignored.
                                default:
                                    break;
                            }
                        }
                    }
                }
            }
        }
    }
}
