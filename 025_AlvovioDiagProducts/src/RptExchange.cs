/*
 * Checks a configured server's version and the service account's permissions from records stored
 * earlier in the database, and returns them as two report results. RunTest reads the configured
 * server name. If none is set, both test groups get a NoKb line; otherwise ReadDBVar reloads each
 * stored EVExchangeVar record and passes its version and permission data to ChkExchangeVersion and
 * ChkExchangePermission, which append lines to the two TestsSingleCol groups. UpdateResultList
 * then wraps each group into one result, attaching a help-article link unless the group's status
 * is NoKb. The static Counter limits the organisation-schema check to the first record processed.
 */
using Alvovio.Diag.Framework;
using Grid = Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Tables;
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Not a reporter itself; callers create it with a database and a user name, and collect the
    /// list RunTest returns.
    /// </summary>
    public class RptExchange
    {
        Db Database;
        /// <summary>
        /// The user name inserted into every permission and organisation message.
        /// </summary>
        string VSA;
        EVVersionType EVVersion;
        EVExchangeVar EVEXCHVar;
        List<Framework.TestResult> ResultList;
        private string path = String.Empty;
        Diag.Framework.TestsSingleCol ExchPermissionTest;
        Diag.Framework.TestsSingleCol ExchServerVersionTest;

        /// <summary>
        /// Read from the product variable table on every access, never cached, so RunTest and
        /// ReadDBVar each query it.
        /// </summary>
        public string ExchangeServerName
        {
            get
            {
                return SdProdVar.Get<string>(Database, "EVExchange", "EV");
            }
        }

        public RptExchange(Db db, EVVersionType EVVer, string user)
        {
            Database = db;
            VSA = user;
            EVVersion = EVVer;
            ExchPermissionTest = new TestsSingleCol(true);
            ExchServerVersionTest = new TestsSingleCol(true);
            ResultList = new List<TestResult>();
            EVEXCHVar = new EVExchangeVar();


        }

        public List<TestResult> RunTest()
        {
            Counter = 0;
            try
            {
                // With no server configured, both groups get the same NoKb line. The results are
                // built and returned early, so the later UpdateResultList call is not reached and
                // nothing is added twice.
                if (String.IsNullOrEmpty(ExchangeServerName))
                {
                    AddTestToAll(Alvovio.Diag.Tables.SdRptTbl.StatusType.NoKb, "EXCHANGESPECIFIED_LT");
                    UpdateResultList();

                    return ResultList;
                }
                else
                {
                    ReadDBVar();
                }
            }
            catch (Exception ex)
            {
                // After a logged failure the results are still built from whatever lines were
                // added before the exception.
                new CmdLogEntry(new Diag.Framework.ObjectName(this), Diag.Tables.SdCmdLogTbl.EntryType.Error, ex.ToString()).Write(Database);
            }

            UpdateResultList();

            return ResultList;
        }

        /// <summary>
        /// Appends exactly two results per call: permissions first, then version. ResultList is
        /// never cleared, so a second RunTest on the same instance appends two more.
        /// </summary>
        private void UpdateResultList()
        {
            // A NoKb group skips the article link and is added as a plain TestResult.
            if (ExchPermissionTest.Status != Alvovio.Diag.Tables.SdRptTbl.StatusType.NoKb)
            {
                List<RptKb> name = new List<RptKb>
					{new RptKb("EVCompChart11_LT", new ObjectName("EV"), 
					111, "",
					"http://kb.example/docs/TECH51293")};

                TestResultEx Exchange_Permission_detected_On = EVUtils.AddTestEX(name, ExchPermissionTest, ExchPermissionTest.Status,
                    "EXCHANGEHEADERPermissions_LT");
                // The extended result is used only when its Tests report lines present; otherwise
                // a plain result wraps the group directly.
                if (Exchange_Permission_detected_On.Tests.AreTestsPresent)
                {
                    ResultList.Add(Exchange_Permission_detected_On);
                }
                else
                {
                    ResultList.Add(new TestResult("ChkFSPerm", ExchPermissionTest.Status, "EXCHANGEHEADERPermissions_LT", ExchPermissionTest));
                }

            }
            else
            {
                ResultList.Add(new TestResult("ChkFSPerm", ExchPermissionTest.Status, "EXCHANGEHEADERPermissions_LT", ExchPermissionTest));
            }

            if (ExchServerVersionTest.Status != Alvovio.Diag.Tables.SdRptTbl.StatusType.NoKb)
            {
                List<RptKb> name = new List<RptKb>
					{new RptKb("EVCompChart11_LT", new ObjectName("EV"), 
					222, "",
					"http://kb.example/docs/TECH38537")};

                TestResultEx Exchange_Server_version = EVUtils.AddTestEX(name, ExchServerVersionTest, ExchServerVersionTest.Status, "EXCHANGEHEADERVersion_LT");

                if (Exchange_Server_version.Tests.AreTestsPresent)
                {
                    ResultList.Add(Exchange_Server_version);
                }
                else
                {
                    // The version result reuses the ID ChkFSPerm, so both results carry the same
                    // ID.
                    ResultList.Add(new TestResult("ChkFSPerm", ExchServerVersionTest.Status, "EXCHANGEHEADERVersion_LT", ExchServerVersionTest));
                }
            }
            else
            {
                ResultList.Add(new TestResult("ChkFSPerm", ExchServerVersionTest.Status, "EXCHANGEHEADERVersion_LT", ExchServerVersionTest));
            }

        }

        /// <summary>
        /// add content to each test
        /// </summary>
        private void AddTestToAll(Diag.Tables.SdRptTbl.StatusType type, string str)
        {
            // Both groups are created in the constructor; these checks only guard against later
            // reassignment to null.
            if (ExchPermissionTest != null)
            {
                ExchPermissionTest.AddTest(type, str);
            }
            if (ExchServerVersionTest != null)
            {
                ExchServerVersionTest.AddTest(type, str);
            }


        }

        /// <summary>
        /// Read SdVar table to get Exchange Server Version and exchange server permission information
        /// </summary>
        private void ReadDBVar()
        {

            // Selects every stored row whose Source is the EVExchangeVar type name; each row is
            // then reloaded as a typed object by its RowId.
            ICollection<SdVarClass> list = SdVarClass.LookupList(Database, new Diag.Framework.SqlWhere("Source='Alvovio.Diag.Products.EVExchangeVar'"));

            // A null list with a configured server marks both groups NoKb. An empty non-null list
            // adds no lines at all.
            if (list == null && !String.IsNullOrEmpty(ExchangeServerName))
            {
                AddTestToAll(Alvovio.Diag.Tables.SdRptTbl.StatusType.NoKb, "EXCHANGEFailure_LT");
            }
            else if (list != null)
            {

                foreach (SdVarClass inc in list)
                {



                    // Cast to EVExchangeVar; a row of another type throws, and RunTest's handler
                    // then stops processing the remaining records.
                    EVExchangeVar cobj = (EVExchangeVar)SdVarClass.Lookup(Database, inc.RowId, Diag.Framework.App.Current.ExecutionDir);

                    ExcahngeServerVersion EVExchVersion = cobj.ExchangeVersion;
                    ExchangePermission EVExchPermission = cobj.ExchangePermissionRole;

                    ChkExchangeVersion(EVExchVersion);
                    // The permission check uses the server name carried in the version data.
                    ChkExchangePermission(EVExchPermission, EVExchVersion.ExchangeName);
                }
            }
        }

        /// <summary>
        /// Check exchange server version
        /// </summary>
        /// <param name="serverVersion"></param>
        private void ChkExchangeVersion(ExcahngeServerVersion serverVersion)
        {
            // Missing version text or an Unknown type gives one Error line naming the server, and
            // no further checks.
            if (serverVersion.ExchangeVersion.Equals("Exchange version not found") || serverVersion.ExchangeType == EVExchangeCollector.ExchangeServerVersionType.Unknown)
            {
                ExchServerVersionTest.AddTest(Alvovio.Diag.Tables.SdRptTbl.StatusType.Error,
                   LtString.Format("NOEXCHANGEVERSION_LT", serverVersion.ExchangeName), Grid.TextCell.WrapType.Wrap);
            }
            else
            {
                Diag.Tables.SdRptTbl.StatusType EVExchRes = Diag.Tables.SdRptTbl.StatusType.Ok;
                LtString EVExchStr = string.Empty;
                // In effect this passes for any numeric type of 9 or more, or either of the two
                // named types. For example, type value 14 is Ok with the version message, unless
                // the role test below overrides it.
                if ((int)serverVersion.ExchangeType >= 14 || (int)serverVersion.ExchangeType >= 9 || serverVersion.ExchangeType == EVExchangeCollector.ExchangeServerVersionType.Exchange2003 || serverVersion.ExchangeType == EVExchangeCollector.ExchangeServerVersionType.Exchange2000)
                {
                    EVExchRes = Diag.Tables.SdRptTbl.StatusType.Ok;
                    EVExchStr = LtString.Format("EXCHANGEVERSION_LT", serverVersion.ExchangeVersion, serverVersion.ExchangeName);

                    if ((int)serverVersion.ExchangeType >= 9)
                    {
                        // For types 9 and up, bit value 2 of the role must be set. For example,
                        // role 6 (binary 110) passes, while role 4 (binary 100) turns the line
                        // into an Error with the role message.
                        if ((Convert.ToInt32(serverVersion.ExchangeServerRole) & 2) != 2)
                        {
                            EVExchRes = Diag.Tables.SdRptTbl.StatusType.Error;
                            EVExchStr = LtString.Format("EXCHANGEMBXROLE_LT", serverVersion.ExchangeName);
                        }
                    }
                }
                else if (serverVersion.ExchangeType == EVExchangeCollector.ExchangeServerVersionType.Exchange2010)
                {
                    // Reached only when the first condition fails for this type.
                    EVExchRes = Diag.Tables.SdRptTbl.StatusType.Error;
                    EVExchStr = LtString.Format("EXCHANGE2010_LT", serverVersion.ExchangeVersion, serverVersion.ExchangeName);
                }
                else
                {
                    EVExchRes = Diag.Tables.SdRptTbl.StatusType.Error;
                    EVExchStr = LtString.Format("EXCHANGENOTSUPPORTED_LT", serverVersion.ExchangeVersion, serverVersion.ExchangeName);
                }

                // One version line is appended per stored record, so several records give several
                // lines in the same group.
                ExchServerVersionTest.AddTest(EVExchRes, LtString.GetText(EVExchStr), Grid.TextCell.WrapType.Wrap);
            }
        }

        /// <summary>
        /// Check Exchange Server Permission
        /// </summary>
        /// <param name="permission"></param>
        private void ChkExchangePermission(ExchangePermission permission, string exchName)
        {
            // One Ok or Error line per record, naming the user and the server.
            if (permission.HasPermission)
            {

                ExchPermissionTest.AddTest(Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok, LtString.Format("EXCHANGEPERMISSION_LT", VSA, exchName), Grid.TextCell.WrapType.Wrap);

            }
            else
            {
                ExchPermissionTest.AddTest(Alvovio.Diag.Tables.SdRptTbl.StatusType.Error,
                      LtString.Format("EXCHANGENOPERMISSION_LT", VSA, exchName), Grid.TextCell.WrapType.Wrap);
            }

            // Counter is reset at the start of each run, so the organisation check runs only once
            // per run, for the first server checked.
            if (Counter == 0)
            {
                // Drops the first dotted label of the server name. For example, "mail.corp.local"
                // builds "corp.local." and then loses the trailing dot; a name with no dot yields
                // an empty string.
                string[] nameParam = exchName.Split('.');
                string adFullName = String.Empty;
                for (int i = 0; i < nameParam.Length; i++)
                {
                    if (i > 0)
                    {
                        adFullName = adFullName + nameParam[i] + ".";
                    }
                }
                if (adFullName.Length > 0)
                {
                    adFullName = adFullName.Remove(adFullName.Length - 1);
                }



                if (!String.IsNullOrEmpty(permission.OrgExchangeSchemaVersion))
                {
                    // Convert.ToInt32 throws on non-numeric text. The exception passes through
                    // ReadDBVar to RunTest's handler, so remaining records are skipped.
                    int ver = Convert.ToInt32(permission.OrgExchangeSchemaVersion);
                    // Values from 10666 to 12639 get the first label and 12640 or more the second;
                    // values below 10666 add no line.
                    if (ver >= 10666 && ver < 12640)
                    {
                        ExchPermissionTest.AddTest(Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok,
                           LtString.Format("ACTIVEDIRECTORYORGOK_LT", VSA, adFullName, "Exchange Server 2007"), Grid.TextCell.WrapType.Wrap);
                    }
                    else if (ver >= 12640)
                    {
                        ExchPermissionTest.AddTest(Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok,
                            LtString.Format("ACTIVEDIRECTORYORGOK_LT", VSA, adFullName, "Exchange Server 2010 or later"), Grid.TextCell.WrapType.Wrap);
                    }
                }
                else
                {
                    // A missing schema version is reported as an Error with an empty label
                    // argument.
                    ExchPermissionTest.AddTest(Alvovio.Diag.Tables.SdRptTbl.StatusType.Error,
                           LtString.Format("ACTIVEDIRECTORYORGNOTOK_LT", VSA, adFullName, ""), Grid.TextCell.WrapType.Wrap);
                }
            }
            Counter++;
        }
        /// <summary>
        /// Static, so every RptExchange instance shares one count, and RunTest on any instance
        /// resets it for all of them.
        /// </summary>
        static int Counter = 0;
    }
}
