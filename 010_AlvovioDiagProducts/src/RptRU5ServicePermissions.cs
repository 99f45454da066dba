/*
 * Builds a permission test result for one Windows service. It checks whether the service's account
 * appears in the ACL of the service's collected info file, whether that account holds or is denied
 * the service logon right, and whether a Browse permission object for the service is unrestricted.
 * The constructor runs the checks in order because AccountPresent fills _UserName, which the two
 * logon-right checks query. It skips those later checks when no account is found. Each check adds
 * rows to _Tests, and UpdateTests then derives Tests, Status and Result from them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.ServiceProcess;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class RptRU5ServicePermissions : TestResultEx
    {
        private Reporter _Reporter;
        private string _Service;
        private string _UserName;
        /// <summary>
        /// Collects the rows of every check; created with the GenerateStatus option and read back
        /// through UpdateStatus in UpdateTests.
        /// </summary>
        private TestsSingleCol _Tests = new TestsSingleCol(
            TestsSingleCol.OptionTypes.GenerateStatus);

        public RptRU5ServicePermissions(Reporter reporter, string service)
        {
            _Reporter = reporter;
            _Service = service;
            // Stays empty unless a matching ACL entry is found; the logon-right checks run only
            // after AccountPresent has returned true, which happens only when it was set.
            _UserName = string.Empty;

            if (AccountPresent())
            {
                IsInLogonAsAServiceRight();
                IsDeniedServiceLogonRight();
                IsServiceUnrestricted();
            }

            // Runs even when AccountPresent returns false, so NoData and Error rows still reach
            // Tests and Result.
            UpdateTests();
        }

        /// <summary>
        /// Get required users depending on the OS version, check for presence.
        /// </summary>
        private bool AccountPresent()
        {
            bool retVal = false;
            var filteItem = new ScriptItem();
            var infoFile = new Os.ScFile();
            var userSidsEntryList = new List<UserSidsEntry>();

            Os.SdSystem os;
            try
            {
                // Without the collected system record the OS branch cannot be chosen, so the check
                // stops here with a NoData row.
                os = DbVarClass<Os.SdSystem>.Lookup(_Reporter.Db, App.Current.ExecutionDir);
            }
            catch
            {
                _Tests.AddTest(SdRptTbl.StatusType.NoData, "RptRU5ServicePermissions_AccountPresent_NoData_LT", TextCell.WrapType.NoWrap);
                return retVal;
            }

            try
            {
                // The info file is keyed as the service name plus _info; when no such script item
                // exists, the method returns false without adding any row.
                if (_Reporter.ScriptItemList.TryGetValue(_Service + "_info", out filteItem))
                {
                    // If the item is not an ScFile, the as cast yields null and the next line
                    // throws into the catch below, which records NoData.
                    infoFile = filteItem as Os.ScFile;
                    if (infoFile.FileUID != 0)
                    {
                        userSidsEntryList = PermissionsAclEntry.LookupUserSidsForFile(_Reporter.Db, infoFile.FileUID);

                        // Compares enum values, so any OsType at or after Wi10_64 takes the
                        // per-service NT SERVICE account path, and earlier ones look for the
                        // Network Service SID.
                        if (os.OsType >= SdOs.OsType.Wi10_64)
                        {
                            retVal = CheckForRequiredUsers(_Service, userSidsEntryList);
                        }
                        else
                        {
                            retVal = CheckForRequiredUsersOlderOS(_Service, userSidsEntryList);
                        }
                    }
                    else
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RptRU5ServicePermissions_AccountPresent_NoData_LT", _Service), TextCell.WrapType.NoWrap);
                    }
                }
            }
            catch
            {
                _Tests.AddTest(SdRptTbl.StatusType.NoData, LtString.Format("RptRU5ServicePermissions_AccountPresent_NoData_LT", _Service), TextCell.WrapType.NoWrap);
            }

            return retVal;
        }

        /// <summary>
        /// Windows 10 & later code
        /// </summary>
        private bool CheckForRequiredUsers(string service, List<UserSidsEntry> userSidsEntryList)
        {
            bool retVal = false;

            foreach (UserSidsEntry entry in userSidsEntryList)
            {
                // Case-sensitive match on the name, exact match on the domain. For service foo, an
                // entry NT SERVICE with name foo sets _UserName to NT SERVICE\foo; later matches
                // only rewrite the same value.
                if (entry.Name_LTH.Equals(service) && (entry.Domain_LTH == "NT SERVICE"))
                {
                    retVal = true;
                    _UserName = entry.Domain_LTH + "\\" + entry.Name_LTH;
                }
            }

            if (retVal)
            {
                _Tests.AddTest(SdRptTbl.StatusType.Okay, LtString.Format("RptRU5ServicePermissions_CheckForRequiredUsers_Ok_LT", _UserName, service), TextCell.WrapType.NoWrap);
            }
            else
            {
                _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RptRU5ServicePermissions_CheckForRequiredUsers_Error_LT", "NT SERVICE\\" + service, service), TextCell.WrapType.NoWrap);
            }

            return retVal;
        }

        /// <summary>
        /// Older than Windows10 code
        /// </summary>
        private bool CheckForRequiredUsersOlderOS(string service, List<UserSidsEntry> userSidsEntryList)
        {
            bool retVal = false;

            foreach (UserSidsEntry entry in userSidsEntryList)
            {
                // S-1-5-20 is the well-known Network Service SID; on these systems the service
                // name plays no part in the match.
                if (entry.SID_LTH.Equals("S-1-5-20"))
                {
                    retVal = true;
                    _UserName = "NT AUTHORITY\\Network Service";
                }
            }

            if (retVal)
            {
                _Tests.AddTest(SdRptTbl.StatusType.Okay, LtString.Format("RptRU5ServicePermissions_CheckForRequiredUsersOlderOS_Ok_LT", service), TextCell.WrapType.NoWrap);
            }
            else
            {
                _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RptRU5ServicePermissions_CheckForRequiredUsersOlderOS_Error_LT", service), TextCell.WrapType.NoWrap);
            }
            return retVal;
        }

        private void IsInLogonAsAServiceRight()
        {
            // Queries the collected LSA rights for the account that AccountPresent stored in
            // _UserName.
            if (LSAUserRights.CheckUserPrivilege(_Reporter.Db, _UserName, "SeServiceLogonRight"))
            {
                _Tests.AddTest(SdRptTbl.StatusType.Okay, LtString.Format("RptRU5ServicePermissions_IsInLogonAsAServiceRight_Ok_LT", _Service), TextCell.WrapType.NoWrap);
            }
            else
            {
                _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RptRU5ServicePermissions_IsInLogonAsAServiceRight_Error_LT", _Service), TextCell.WrapType.NoWrap);
            }
        }

        private void IsDeniedServiceLogonRight()
        {
            // Inverted sense compared with the check above: holding the deny right is the Error
            // case.
            if (LSAUserRights.CheckUserPrivilege(_Reporter.Db, _UserName, "SeDenyServiceLogonRight"))
            {
                _Tests.AddTest(SdRptTbl.StatusType.Error, LtString.Format("RptRU5ServicePermissions_IsDeniedServiceLogonRight_Error_LT", _Service), TextCell.WrapType.NoWrap);
            }
            else
            {
                _Tests.AddTest(SdRptTbl.StatusType.Okay, LtString.Format("RptRU5ServicePermissions_IsDeniedServiceLogonRight_Ok_LT", _Service), TextCell.WrapType.NoWrap);
            }
        }

        private void IsServiceUnrestricted()
        {
            String hostname = string.Empty;

            // The host name comes from the COMPUTERNAME environment variable stored in the
            // collected database, not from the machine running this code.
            hostname = OsVarTbl.Get<String>(_Reporter.Db, OsVarTbl.VarType.Env, "COMPUTERNAME", OsVarTbl.MatchType.Exact);

            ServiceControllerPermission objPermission = new ServiceControllerPermission(ServiceControllerPermissionAccess.Browse, hostname, _Service);
            // Both outcomes are recorded as Info rows, so this check adds detail without adding
            // Okay or Error rows.
            bool isUnrestricted = objPermission.IsUnrestricted();

            if (isUnrestricted)
            {
                _Tests.AddTest(SdRptTbl.StatusType.Info, LtString.Format("RptRU5ServicePermissions_IsServiceUnrestricted_Info_Unrestricted_LT", _Service), TextCell.WrapType.NoWrap);
            }
            else
            {
                _Tests.AddTest(SdRptTbl.StatusType.Info, LtString.Format("RptRU5ServicePermissions_IsServiceUnrestricted_Info_Restricted_LT", _Service), TextCell.WrapType.NoWrap);
            }
        }

        /// <summary>
        /// Update the .Tests and related before finishing.
        /// </summary>
        protected void UpdateTests()
        {
            Tests = _Tests.UpdateStatus();
            if (Status == SdRptTbl.StatusType.Okay)
            {
                // Result is set only for Okay, Error and NoData; any other status leaves Result as
                // it was.
                Result = LtString.Format("RptRU5ServicePermissions_Ok_LT", _Service);
            }
            else if (Status == SdRptTbl.StatusType.Error)
            {
                Result = LtString.Format("RptRU5ServicePermissions_Error_LT", _Service);
            }
            else if (Status == SdRptTbl.StatusType.NoData)
            {
                Result = LtString.Format("RptRU5ServicePermissions_NoData_LT", _Service);
            }
        }
    }
}
