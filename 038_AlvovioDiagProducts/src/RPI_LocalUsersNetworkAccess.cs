/*
 * Judges whether local users can reach network resources by combining two findings: whether the
 * user is logged into a domain, and whether the forceguest registry value leaves simple file
 * sharing on. Run must call LoggedIntoDomain before SimpleFileSharingEnabled, because the second
 * check picks its severity from the domain result stored in isLoggedIntoDomain. Each check adds
 * its own test and records its answer in a nullable field, where null means no answer was reached.
 * The Title and State properties are then derived from those two fields.
 */
using System;
using System.Linq;

using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using System.Security.Principal;

using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Products
{
    public class RPI_LocalUsersNetworkAccess : GenericReporter
    {
        /// <summary>
        /// This enum is used to add statuses together.
        /// Some reporters may have multiple states it can be in
        /// </summary>
        /// <remarks>Each status is a bit flag so more items can be easily added in the future if needed.</remarks>
        [Flags]
        private enum ReportState
        {
            Unknown = 0,
            NotLoggedIntoDomain = 1,
            LoggedIntoDomain = 2,
            SimpleSharingNotEnabled = 4,
            SimpleSharingEnabled = 8
        }

        /// <summary>
        /// Null until LoggedIntoDomain reaches a conclusion. It stays null when data is missing or
        /// the check throws.
        /// </summary>
        private bool? isLoggedIntoDomain = null;
        /// <summary>
        /// Set only by SimpleFileSharingEnabled: false when forceguest is "0", true for any other
        /// value, and null on failure.
        /// </summary>
        private bool? isSimpleSharingEnabled = null;

        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Network; }
        }

        public override string Overview
        {
            get { return "MsftOs_RPI_LocalUsersNetworkAccess_Overview_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        protected override string ReportName
        {
            get { return "RPI_LocalUsersNetworkAccess"; }
        }

        public override string TitleForReporting
        {
            get { return "Check for sufficient access to network resources for remote installations"; }
        }

        /// <summary>
        /// The branches are checked in order. An unknown sharing state outranks everything, then an
        /// unknown domain state, then a domain logon. For example, domain true with sharing false
        /// still returns the domain title.
        /// </summary>
        public override string Title
        {
            get
            {
                if (isSimpleSharingEnabled == null)
                {
                    return "MsftOs_RPI_LocalUsersNetworkAccess_TitleSFSUnknown_LT";
                }
                else if (isLoggedIntoDomain == null)
                {
                    return "MsftOs_RPI_LocalUsersNetworkAccess_TitleDomainUnknown_LT";
                }
                else if (isLoggedIntoDomain == true &&
                    isLoggedIntoDomain != null)
                {
                    return "MsftOs_RPI_LocalUsersNetworkAccess_TitleDomain_LT";
                }
                else if (isSimpleSharingEnabled == true &&
                    isSimpleSharingEnabled != null)
                {
                    return "MsftOs_RPI_LocalUsersNetworkAccess_TitleSFSEnabled_LT";
                }
                else
                {
                    return "MsftOs_RPI_LocalUsersNetworkAccess_TitleSFSDisabled_LT";
                }
            }
        }

        /// <summary>
        /// Combines the two answers as bit flags, and a null answer adds nothing. For example, a
        /// domain logon with sharing off gives 2 | 4 = 6, and with both answers unknown the result
        /// is Unknown (0).
        /// </summary>
        private ReportState State
        {
            get
            {
                ReportState state = ReportState.Unknown;

                if (isLoggedIntoDomain == true && isLoggedIntoDomain != null)
                {
                    state |= ReportState.LoggedIntoDomain;
                }
                if (isLoggedIntoDomain == false && isLoggedIntoDomain != null)
                {
                    state |= ReportState.NotLoggedIntoDomain;
                }
                if (isSimpleSharingEnabled == true && isSimpleSharingEnabled != null)
                {
                    state |= ReportState.SimpleSharingEnabled;
                }
                if (isSimpleSharingEnabled == false && isSimpleSharingEnabled != null)
                {
                    state |= ReportState.SimpleSharingNotEnabled;
                }

                return state;
            }
        }

        public override SdCmdTbl.Status Run()
        {
            AddKb("MsftOs_RPI_LocalUsersNetworkAccess_KBTitle_LT", 0, "MsftOs_RPI_LocalUsersNetworkAccess_KBPurpose_LT", "MsftOs_RPI_LocalUsersNetworkAccess_KBURL_LT");

            LoggedIntoDomain();
            // The domain result is passed in, so this order matters. If LoggedIntoDomain could not
            // decide, the sharing check receives null and falls back to Warning.
            SimpleFileSharingEnabled(isLoggedIntoDomain);

            return SdCmdTbl.Status.Ok;
        }

        private void LoggedIntoDomain()

        {
            ScriptItem scriptItem;

            // The ComputerName script item is fetched before the try. USERDOMAIN is read from the
            // stored environment variable table.
            bool foundScriptItem = ScriptItemList.TryGetValue("ComputerName", out scriptItem);
            string userDomain = Alvovio.Diag.Tables.OsVarTbl.Get<string>(Db,
                       Alvovio.Diag.Tables.OsVarTbl.VarType.EnvVar,
                      "USERDOMAIN",
                       Alvovio.Diag.Tables.OsVarTbl.MatchType.MatchNameOnly);

            try
            {
                // Both inputs are needed. Without either one the result is an internal failure and
                // the domain answer stays null.
                if (foundScriptItem && userDomain != null)
                {
                    userDomain = userDomain.ToLower();
                    // The script item is treated as a registry value, and its stored record is
                    // looked up by Uid. A null record leaves the computer name empty.
                    var item = scriptItem as ScRegValue;
                    StRegValue regValue = StRegValue.Lookup(Db, item.Uid);
                    string computerName = "";
                    if (regValue != null)
                        computerName = regValue.Value;

                    // Both names are lowercased so the comparison ignores case, and a null value
                    // becomes empty.
                    computerName = (computerName ?? "").ToLower();

                    // An empty computer name cannot be compared, so it is reported as unknown.
                    if (String.IsNullOrEmpty(computerName))
                    {
                        AddTest(new RptTestSingleCol("LoggedIntoDomain",
                            SdRptTbl.StatusType.InternalScriptFailure,
                            "MsftOs_RPI_LocalUsersNetworkAccess_LoggedIntoDomain_Unknown_LT"));
                    }
                    else if (!computerName.Equals(userDomain))
                    {
                        // A domain name that differs from the computer name counts as a domain
                        // logon. For example, computer ws01 with USERDOMAIN CORP compares corp
                        // with ws01 and reports Ok.
                        AddTest(new RptTestSingleCol("LoggedIntoDomain",
                            SdRptTbl.StatusType.Ok,
                            LtString.Format("MsftOs_RPI_LocalUsersNetworkAccess_LoggedIntoDomain_True_LT", userDomain)));
                        isLoggedIntoDomain = true;
                    }
                    else
                    {
                        // When USERDOMAIN equals the computer name, the user is taken to be logged
                        // on locally, and the result asks for an additional check.
                        AddTest(new RptTestSingleCol("LoggedIntoDomain",
                            SdRptTbl.StatusType.AdditionalCheckNeeded,
                            "MsftOs_RPI_LocalUsersNetworkAccess_LoggedIntoDomain_False_LT"));
                        isLoggedIntoDomain = false;
                    }
                }
                else
                {
                    AddTest(new RptTestSingleCol("LoggedIntoDomain",
                        SdRptTbl.StatusType.InternalScriptFailure,
                        "MsftOs_RPI_LocalUsersNetworkAccess_LoggedIntoDomain_Unknown_LT"));
                }
            }
            catch (Exception)
            {
            }
        }

        private void SimpleFileSharingEnabled(bool? isLoggedIntoDomain)
        {
            ScriptItem scriptItem;
            // The lookup result is not checked here. A missing item, or one that is not an
            // ScRegValue, leaves item null, so reading Uid throws and the catch reports
            // InternalScriptFailure.
            bool foundScriptItem = ScriptItemList.TryGetValue("forceguest", out scriptItem);

            try
            {
                var item = scriptItem as ScRegValue;
                var regValue = StRegValue.Lookup(Db, item.Uid);
                string regKeyValue = regValue.Value;

                // Only the exact string "0" means sharing is off and is reported Ok. Any other
                // value, such as "1", counts as on.
                if (regKeyValue.Equals("0"))
                {
                    AddTest(new RptTestSingleCol("SimpleFileSharingEnabled",
                        SdRptTbl.StatusType.Ok,
                        "MsftOS_RPI_LocalUsersNetworkAccess_SimpleFileSharingEnabled_False_LT"));
                    isSimpleSharingEnabled = false;
                }
                else
                {
                    // With sharing on, the severity follows the domain answer:
                    // AdditionalCheckNeeded for a domain logon, Error for a local logon, and
                    // Warning when the domain state is unknown.
                    if (isLoggedIntoDomain.HasValue)
                    {
                        if (isLoggedIntoDomain.Value)
                        {
                            AddTest(new RptTestSingleCol("SimpleFileSharingEnabled",
                                SdRptTbl.StatusType.AdditionalCheckNeeded,
                                "MsftOS_RPI_LocalUsersNetworkAccess_SimpleFileSharingEnabled_True_LT"));
                        }
                        else
                        {
                            AddTest(new RptTestSingleCol("SimpleFileSharingEnabled",
                                SdRptTbl.StatusType.Error,
                                "MsftOS_RPI_LocalUsersNetworkAccess_SimpleFileSharingEnabled_True_LT"));
                        }
                    }
                    else
                    {
                        AddTest(new RptTestSingleCol("SimpleFileSharingEnabled",
                            SdRptTbl.StatusType.Warning,
                            "MsftOS_RPI_LocalUsersNetworkAccess_SimpleFileSharingEnabled_True_LT"));
                    }

                    // Set after the test is added, in every sharing-on branch.
                    isSimpleSharingEnabled = true;
                }
            }
            catch (Exception)
            {
                AddTest(new RptTestSingleCol("SimpleFileSharingEnabled",
                    SdRptTbl.StatusType.InternalScriptFailure,
                    "MsftOS_RPI_LocalUsersNetworkAccess_SimpleFileSharingEnabled_Unknown_LT"));
            }
        }
    }
}
