/*
 * Gathers Exchange server details from Active Directory for each server name listed in the
 * comma-separated "EVExchange" product variable of EV, and writes one EVExchangeVar record per
 * server. For each name matching the host-name pattern, Run calls SetProperties,
 * ExchangePermission and GetExchangeServerVersion in that order, then writes the record.
 * SetProperties splits the name into a machine name and a domain, and creates a new EVExchangeVar;
 * the two later calls read those fields and fill in the record. ExchangePermission counts six
 * extended-right GUIDs under the configuration naming context and stores the organization schema
 * version. GetExchangeServerVersion maps the server object's serialNumber to a version text and an
 * ExchangeServerVersionType.
 */
#region Imports
using System;
using System.Security.Principal;
using System.Text.RegularExpressions;
using System.DirectoryServices;
using System.Collections.Generic;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio;
#endregion

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// This class will query Active Directory for the Exchange server version under the given Exchange Organization.
    /// </summary>
    /// <seealso cref="Collector"/>
    public class EVExchangeCollector : Collector
    {
        /// <summary>
        /// The lookahead limits the whole name to 4 to 255 characters. The name then needs one or
        /// more dot-terminated labels of 1 to 63 letters, digits or hyphens, none starting or
        /// ending with a hyphen, followed by 2 to 63 letters. So "exch01.corp.example.com" matches,
        /// but a bare "exch01" does not, because it has no dot.
        /// </summary>
        private const string pattern = "(?=^.{4,255}$)(^((?!-)[a-zA-Z0-9-]{1,63}(?<!-)\\.)+[a-zA-Z]{2,63}$)";

        #region Collector Specifi Implementatio

        #region Member Variables

        /// <summary>
        /// Domain of the Exchange server being queried.
        /// </summary>
        public string Domainvar = string.Empty;

        #endregion

        #region Exchange Server

        /// <summary>
        /// Constants to hold the different exchange version type.
        /// </summary>
        public enum ExchangeServerVersionType
        {
            /// <summary>
            /// ExchangeUnknown is the first member and so the zero value; exchType holds it until a
            /// serial number is classified.
            /// </summary>
            ExchangeUnknown,
            Exchange2000,
            Exchange2000SP1,
            Exchange2000SP2,
            Exchange2000SP3,
            Exchange2003,
            Exchange2003SP1,
            Exchange2003SP2,
            Exchange2003SP3,
            Exchange2007,
            Exchange2007SP1,
            Exchange2007SP2,
            Exchange2007SP3,
            /// <summary>
            /// That to add support to Exchange 2010
            /// </summary>
            Exchange2010,
            Exchange2010SP1,
            Exchange2010SP2,
            /// <summary>
            /// Exchange2013 has no service-pack variants; every serial starting with "Version 15"
            /// maps to it.
            /// </summary>
            Exchange2013,
            // names the targets collector uses
            Unknown = ExchangeUnknown, E2010 = Exchange2010, E2013 = Exchange2013,
        }

        /// <summary>
        /// Member variable to hold the EVExchange instance.
        /// </summary>
        private EVExchangeVar EVEXCHVar;

        /// <summary>
        /// To hold the Exchange machine name, used as cn=&lt;name&gt; when searching the directory.
        /// </summary>
        private String ExchangeMachineName = string.Empty;

        /// <summary>
        /// To hold the server version type.
        /// </summary>
        public ExchangeServerVersionType exchType;
        #endregion
        /// <summary>
        /// Collects the version and permission details for each configured Exchange server.
        /// </summary>
        /// <returns>Collection status</returns>
        public override SdCmdTbl.Status Run()
        {
            // The status starts as an internal error and is set to success once the configured
            // servers have been processed.
            SdCmdTbl.Status returnStatus = SdCmdTbl.Status.STATUS_INTERNAL_ERROR;

            // One exception anywhere, including in the per-server calls, ends the loop for every
            // remaining server, is logged as UNEXPECTED and turns the status into STATUS_TIMEOUT.
            try
            {
                List<string> CmdLets = EVUtils.GetServerListFromCSString(SdProdVar.Get<string>(Db, "EVExchange", "EV"));
                // An empty list gives STATUS_NOT_EXECUTED and writes no record.
                if (CmdLets.Count > 0)
                {
                    foreach (string exchangeName in CmdLets)
                    {
                        // A name that fails the pattern is skipped without a record or a log
                        // entry.
                        if (Regex.IsMatch(exchangeName, pattern))
                        {
                            // SetProperties must come first: it resets the domain and machine
                            // name, and creates the EVExchangeVar that the next two calls fill;
                            // without it ExchangePermission would dereference a null record.
                            SetProperties(exchangeName);
                            ExchangePermission();
                            GetExchangeServerVersion(exchangeName);
                            // One record is written for each matching server, after both lookups
                            // have stored their results in it.
                            EVEXCHVar.Write(Db);
                        }


                    }
                    // The status is STATUS_EXECUTED once the list is non-empty, even if every
                    // entry was skipped by the pattern.
                    returnStatus = SdCmdTbl.Status.STATUS_EXECUTED;
                }
                else
                {
                    returnStatus = SdCmdTbl.Status.STATUS_NOT_EXECUTED;
                }
            }
            catch (Exception e)
            {
                returnStatus = SdCmdTbl.Status.STATUS_TIMEOUT;
                new CmdLogEntry(
                    new ObjectName(this), SdCmdLogTbl.EntryType.UNEXPECTED, e.Message).Write(this.Db);
            }
            return returnStatus;
        }

        /// <summary>
        /// Parses the comma delimited value from the EV_Exchange_Server to list 
        /// </summary>
        /// <param name="exchangeServer">comma delimited exchange server</param>
        /// <returns>List of Exchange Server</returns>
        private List<string> GetListOfExchangeServer(string exchangeServer)
        {
            // A null or empty input yields an empty list.
            List<string> list = new List<string>();
            if (!string.IsNullOrEmpty(exchangeServer))
            {
                string[] textSplit = exchangeServer.Split(new char[] { ',' });
                foreach (string servername in textSplit)
                {
                    // The emptiness test runs before trimming, so "a, b,,c" gives "a", "b", "c",
                    // while a blank piece such as " " is still added as an empty string.
                    if (!string.IsNullOrEmpty(servername))
                    {
                        list.Add(servername.Trim());
                    }
                }
            }

            return list;
        }

        /// <summary>
        /// This method will set all required Exchanage properties.
        /// </summary>
        /// <param name="exchangeName">Exchange Host name.</param>
        private void SetProperties(string exchangeName)
        {
            // Both fields are cleared on each call, so values from the previous server in Run's
            // loop never carry over.
            Domainvar = string.Empty;
            ExchangeMachineName = string.Empty;
            OsVar Username = TableRow<OsVar, OsVarTbl>.Lookup(Db, new SqlWhere("Name_LTH='USERNAME'").And(OsVarTbl.TypeI, SqlWhere.Operator.Equal, (int)OsVarTbl.VarType.Dos_Process));
            // For "exch01.corp.example.com" the first label "exch01" becomes the machine name, and
            // the loop below builds "corp.example.com." from the rest.
            string[] Domainval = exchangeName.Split(new char[] { '.' });
            ExchangeMachineName = Domainval[0];
            for (int i = 0; i < Domainval.Length; i++)
            {
                if (i > 0)
                {
                    Domainvar += Domainval[i] + ".";
                }
            }
            // This drops the trailing dot. A name without a dot would leave Domainvar empty and
            // Remove(-1) would throw; Run only passes names that match the pattern, and the
            // pattern needs a dot.
            Domainvar = Domainvar.Remove(Domainvar.Length - 1);
            // A new record per server keeps the permission and version values of one server out of
            // the next.
            EVEXCHVar = new EVExchangeVar();
        }

        /// <summary>
        /// Retrive Org Exchange Schema Version.
        /// </summary>
        /// <returns>Schema Version.</returns>
        public string GetOrganizationSchemaVersion()
        {
            string schemaVersionvar = string.Empty;
            DirectoryEntry entry = null, forestEntry = null;
            try
            {
                // With no domain, the binding goes to the rootDSE of the current domain; otherwise
                // it goes to the named domain. Either way the configuration naming context read
                // from rootDSE becomes the search root.
                if (string.IsNullOrEmpty(this.Domainvar))
                {
                    entry = new DirectoryEntry("LDAP://rootDSE");
                    forestEntry = new DirectoryEntry(string.Format("LDAP://{0}", entry.Properties["configurationnamingcontext"].Value.ToString()));

                }
                else
                {
                    entry = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", this.Domainvar));
                    forestEntry = new DirectoryEntry(string.Format("LDAP://{0}/{1}", this.Domainvar, entry.Properties["configurationnamingcontext"].Value.ToString()));
                }

                // search with the ldap query.
                DirectorySearcher search = new DirectorySearcher(forestEntry);

                search.Filter = "(&(objectCategory=msExchOrganizationContainer))";
                search.PropertiesToLoad.Add("distinguishedName");
                search.PropertiesToLoad.Add("objectVersion");
                search.SearchScope = SearchScope.Subtree;
                // FindOne returns only the first organization container; if there is none, the
                // null result makes the next line throw, which is logged, and an empty string is
                // returned.
                SearchResult result = search.FindOne();
                schemaVersionvar = result.Properties["objectVersion"][0].ToString();
            }
            catch (Exception e)
            {
                new CmdLogEntry(
                    new ObjectName(this), SdCmdLogTbl.EntryType.ERROR, "Exception Caught in GetExchangeServerVersion: " + e.ToString()).Write(this.Db);
            }
            return schemaVersionvar;
        }

        /// <summary>
        /// To get the User exchange Server Permission. 
        /// This function checks the extended rights at the Organization level only,
        /// not the permission for the individual Exchange server.
        /// Permission is reported when all six expected rightsGuids are found, together
        /// with the organization schema version.
        /// </summary>
        public void ExchangePermission()
        {
            bool HasExchangePermission = false;
            // 7. Provide the user’s exchange server permission
            List<string> list = new List<string>();
            try
            {
                // The extended-rights container is located under the configuration naming context
                // that the rootDSE of Domainvar reports.
                DirectoryEntry rootdse = new DirectoryEntry("LDAP://" + Domainvar + "/RootDSE");
                DirectoryEntry entry1 = new DirectoryEntry("LDAP://" + Domainvar + "/cn=Extended-rights," + rootdse.Properties["configurationnamingcontext"].Value);

                // A child without a rightsGuid value makes ToString throw; the catch logs it and
                // the rest of the children are not examined, so only the matches found so far
                // count.
                foreach (DirectoryEntry child in entry1.Children)
                {
                    // The GUID is matched whatever case the directory stores it in.
                    switch (child.Properties["rightsGuid"].Value.ToString().ToLowerInvariant())
                    {
                        case "ab721a54-1e2f-11d0-9819-00aa0040529b":
                            list.Add("found");
                            break;
                        case "ab721a56-1e2f-11d0-9819-00aa0040529b":
                            list.Add("found");
                            break;
                        case "d74a8774-22b9-11d3-aa62-00c04f8eedd8":
                            list.Add("found");
                            break;
                        case "d74a875e-22b9-11d3-aa62-00c04f8eedd8":
                            list.Add("found");
                            break;
                        case "d74a8766-22b9-11d3-aa62-00c04f8eedd8":
                            list.Add("found");
                            break;
                        case "d74a8762-22b9-11d3-aa62-00c04f8eedd8":
                            list.Add("found");
                            break;
                    }
                }

            }
            catch (Exception e)
            {
                new CmdLogEntry(
                    new ObjectName(this), SdCmdLogTbl.EntryType.ERROR, "Exception Caught: " + e.ToString()).Write(this.Db);
            }
            // The permission is true only when the number of matching children is exactly six; any
            // other count, including one cut short by an exception, leaves it false.
            if (list.Count == 6)
            {
                HasExchangePermission = true;
            }
            // EVEXCHVar must already exist here, which Run guarantees by calling SetProperties
            // first. The schema version is fetched whether or not the permission check succeeded.
            EVEXCHVar.ExchangePermissionRole.HasPermission = HasExchangePermission;
            EVEXCHVar.ExchangePermissionRole.OrgExchangeSchemaVersion = GetOrganizationSchemaVersion();
        }

        /// <summary>
        /// Retrive Exchange Version from the AD when present in Active Directory.
        /// </summary>
        /// <param name="exchName">Exchange MonikerName string to look for</param>
        /// <returns>Exchange Server version in discrete types.</returns>
        public ExchangeServerVersionType GetExchangeServerVersion(string exchName)
        {
            string exchangeVersionvar = string.Empty;
            string exchangeSerialNumber = string.Empty;
            string exchangeServerRole = string.Empty;
            // Resetting on each call keeps a server that cannot be identified from inheriting the
            // type of the previous server.
            exchType = ExchangeServerVersionType.ExchangeUnknown;
            DirectoryEntry entry = null, forestEntry = null;
            try
            {
                if (string.IsNullOrEmpty(this.Domainvar))
                {
                    entry = new DirectoryEntry("LDAP://rootDSE");
                    forestEntry = new DirectoryEntry(string.Format("LDAP://{0}", entry.Properties["configurationnamingcontext"].Value.ToString()));

                }
                else
                {
                    entry = new DirectoryEntry(string.Format("LDAP://{0}/rootDSE", this.Domainvar));
                    forestEntry = new DirectoryEntry(string.Format("LDAP://{0}/{1}", this.Domainvar, entry.Properties["configurationnamingcontext"].Value.ToString()));
                }
                // search with the ldap query.
                DirectorySearcher search = new DirectorySearcher(forestEntry);
                // Without a machine name, any Exchange server object matches and FindOne returns
                // whichever comes first.
                if (string.IsNullOrEmpty(ExchangeMachineName))
                {
                    search.Filter = "(&(objectCategory=msExchExchangeServer))";
                }
                else
                { //If Exchange Machine Name is entered specifyically let's look for it.
                    search.Filter = "(&(objectCategory=msExchExchangeServer)(cn=" + ExchangeMachineName + "))";
                }
                search.PropertiesToLoad.Add("distinguishedName");
                search.PropertiesToLoad.Add("serialNumber");
                search.PropertiesToLoad.Add("msExchCurrentServerRoles");
                search.SearchScope = SearchScope.Subtree;
                // If no server object is found, the null result throws, the error is logged and
                // the serial stays empty, which leads to "Exchange version not found" below.
                SearchResult result = search.FindOne();
                exchangeSerialNumber = result.Properties["SerialNumber"][0].ToString();
                // The serial number is read before the role, so a missing role value still leaves
                // the version classified while the role stays empty.
                exchangeServerRole = result.Properties["msExchCurrentServerRoles"][0].ToString();
            }
            catch (Exception e)
            {
                new CmdLogEntry(
                    new ObjectName(this), SdCmdLogTbl.EntryType.ERROR, "Exception Caught in GetExchangeServerVersion: " + e.ToString()).Write(this.Db);
            }


            // A serial that matches none of the prefixes below leaves the version text empty
            // rather than "not found", and the type stays ExchangeUnknown; the same holds for a
            // "Version 6" serial other than 6.5 or 6.0.
            if (!string.IsNullOrEmpty(exchangeSerialNumber))
            {
                // For example, "Version 14.2 (Build ...)" gives "Exchange 2010 SP2"; any other
                // 14.x serial falls through to plain Exchange 2010.
                if (exchangeSerialNumber.Trim().StartsWith("Version 14"))
                {
                    if (exchangeSerialNumber.StartsWith("Version 14.1"))
                    {
                        exchangeVersionvar = "Exchange 2010 SP1";
                        exchType = ExchangeServerVersionType.Exchange2010SP1;
                    }
                    else if (exchangeSerialNumber.StartsWith("Version 14.2"))
                    {
                        exchangeVersionvar = "Exchange 2010 SP2";
                        exchType = ExchangeServerVersionType.Exchange2010SP2;
                    }
                    else
                    {
                        exchangeVersionvar = "Exchange 2010";
                        exchType = ExchangeServerVersionType.Exchange2010;
                    }
                }
                else if (exchangeSerialNumber.StartsWith("Version 8"))
                {
                    if (exchangeSerialNumber.StartsWith("Version 8.1"))
                    {
                        exchangeVersionvar = "Exchange 2007 SP1";
                        exchType = ExchangeServerVersionType.Exchange2007SP1;
                    }
                    else if (exchangeSerialNumber.StartsWith("Version 8.2"))
                    {
                        exchangeVersionvar = "Exchange 2007 SP2";
                        exchType = ExchangeServerVersionType.Exchange2007SP2;
                    }
                    else if (exchangeSerialNumber.StartsWith("Version 8.3"))
                    {
                        exchangeVersionvar = "Exchange 2007 SP3";
                        exchType = ExchangeServerVersionType.Exchange2007SP3;
                    }
                    else
                    {
                        exchangeVersionvar = "Exchange 2007";
                        exchType = ExchangeServerVersionType.Exchange2007;
                    }
                }
                else if (exchangeSerialNumber.StartsWith("Version 6"))
                {
                    if (exchangeSerialNumber.StartsWith("Version 6.5"))
                    {
                        string servicepack = string.Empty;
                        exchangeVersionvar = "Exchange 2003";
                        exchType = ExchangeServerVersionType.Exchange2003;
                        if (exchangeSerialNumber.Contains("Service Pack"))
                        {
                            // The service pack is the second-to-last character: for "... Service
                            // Pack 2)", the last two characters "2)" lose the ")" and give "2", so
                            // the text becomes "Exchange 2003 SP2" and the type Exchange2003SP2.
                            // Any digit other than 1 to 3 changes only the text.
                            servicepack = exchangeSerialNumber.Substring(exchangeSerialNumber.Length - 2);
                            servicepack = servicepack.Remove((servicepack.Length - 1));
                            exchangeVersionvar = exchangeVersionvar + " SP" + servicepack;
                            if (servicepack.Equals("1"))
                                exchType = ExchangeServerVersionType.Exchange2003SP1;
                            else if (servicepack.Equals("2"))
                                exchType = ExchangeServerVersionType.Exchange2003SP2;
                            else if (servicepack.Equals("3"))
                                exchType = ExchangeServerVersionType.Exchange2003SP3;


                        }
                    }
                    else if (exchangeSerialNumber.StartsWith("Version 6.0"))
                    {
                        string servicepack = string.Empty;
                        exchangeVersionvar = "Exchange 2000";
                        exchType = ExchangeServerVersionType.Exchange2000;
                        if (exchangeSerialNumber.Contains("Service Pack"))
                        {
                            servicepack = exchangeSerialNumber.Substring(exchangeSerialNumber.Length - 2);
                            servicepack = servicepack.Remove((servicepack.Length - 1));
                            exchangeVersionvar = exchangeVersionvar + " SP" + servicepack;
                            if (servicepack.Equals("1"))
                                exchType = ExchangeServerVersionType.Exchange2000SP1;
                            else if (servicepack.Equals("2"))
                                exchType = ExchangeServerVersionType.Exchange2000SP2;
                            else if (servicepack.Equals("3"))
                                exchType = ExchangeServerVersionType.Exchange2000SP3;
                        }
                    }
                }
                else if (exchangeSerialNumber.StartsWith("Version 15"))
                {
                    exchangeVersionvar = "Exchange 2013";
                    exchType = ExchangeServerVersionType.Exchange2013;
                }
            }
            else
            {
                exchangeVersionvar = "Exchange version not found";
            }
            // EVEXCHVar is null if this method runs before SetProperties; then the result is only
            // returned and not stored.
            if (EVEXCHVar != null)
            {
                EVEXCHVar.ExchangeVersion.ExchangeVersion = exchangeVersionvar;
                EVEXCHVar.ExchangeVersion.ExchangeName = exchName;
                EVEXCHVar.ExchangeVersion.ExchangeServerRole = exchangeServerRole;
                EVEXCHVar.ExchangeVersion.ExchangeType = exchType;
            }
            // exchType is reset at the start of each call, so a server that is not identified
            // reports ExchangeUnknown.
            return exchType;
        }
        #endregion
    }
}
