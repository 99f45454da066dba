/*
 * Checks whether the current user is in the PELVEZO admin or viewer group and, only for admins,
 * whether any of the user's groups holds full control over the CMAF folder and registry key. Run
 * calls CheckUserGroup first. Its two CheckCurrentUserGroups calls read the current-user group
 * rows and fill UserGroups with group SIDs, and both CMAF checks then loop over that list. The
 * group outcome sets the reporter Status and replaces _Title, which Title returns. Each check adds
 * its own test row, and failures are reported to ReportToAlvovio instead of being thrown.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using System.Security.AccessControl;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using System.Data;
using Alvovio.Help.DC;
using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;
namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Reports whether the current user is in the PELVEZO admin or viewer group and, only for
    /// admins, whether one of the user's groups has full control over the CMAF folder and registry
    /// key.
    /// </summary>
    public class ChkUserGroups : Reporter
    {
        /// <summary>
        /// Holds the group SID of every row from the current-user groups query, not only the
        /// matching ones. Each CheckCurrentUserGroups call rebuilds it, and both CMAF checks read
        /// it, so it stays null until Run has gone through CheckUserGroup.
        /// </summary>
        List<string> UserGroups;

        /// <summary>
        /// Starts as the generic title, and CheckUserGroup is the only place that replaces it, so
        /// Title shows the group outcome only after Run.
        /// </summary>
        private string _Title = "PELVEZOCurUserGroups_LT";

        public override string ShortName
        {
            get
            {
                return "PELVEZO";
            }
        }

        public override CategoryType Category
        {
            get
            {
                return CategoryType.CategoryAccessPermission;
            }
        }

        public override string Overview
        {
            get { return string.Empty; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string Title
        {
            get { return _Title; }
        }

        public override string TitleForReporting
        {
            get
            {
                return "Check if the user is authorized and has sufficient rights to access the server";
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                var entity = new ObjectName(this, ShortName);
                return new List<RptKb>()
                {
                    new RptKb("PELVEZOKbUserAuthorization_LT", entity, 0, "PELVEZOUserAuthKbPurpose_LT" , "TECH86549")
                };
            }
        }

        public override Status Run()
        {
            // The CMAF checks need UserGroups filled by this call and run only for admins, so
            // viewers and users in neither group get no CMAF rows. The command status is Completed
            // in every case, because findings go into test rows and Status.
            bool groupCheck = CheckUserGroup();
            if (groupCheck)
            {
                CheckCMAFDirPermissions();
                CheckCMAFRegPermissions();
            }
            return SdCmdTbl.Status.Completed;
        }

        private bool CheckUserGroup()
        {
            bool admin = CheckCurrentUserGroups("Admins");
            if (admin)
                AddTest(new RptTestSingleCol("PELVEZOAdmin", RptTbl.StatusType.Ok, "PELVEZOAdminIs_LT"));
            else
                AddTest(new RptTestSingleCol("PELVEZOAdmin", RptTbl.StatusType.Error, "PELVEZOAdminIsNot_LT"));

            bool viewer = CheckCurrentUserGroups("Viewer");
            if (viewer)
                AddTest(new RptTestSingleCol("PELVEZOViewer", RptTbl.StatusType.Ok, "PELVEZOViewerIs_LT"));
            else
                AddTest(new RptTestSingleCol("PELVEZOViewer", RptTbl.StatusType.Warning, "PELVEZOViewerIsNot_LT"));

            // Outcomes: neither group gives Error, viewer without admin gives Warning, and admin
            // gives Ok whether or not the user is also a viewer. Both unauthorized cases share one
            // title key.
            if (!admin && !viewer)
            {
                Status = RptTbl.StatusType.Error;
                _Title = "PELVEZOUnauthorizedUserGroup_LT";
            }
            else if (!admin)
            {
                Status = RptTbl.StatusType.Warning;
                _Title = "PELVEZOUnauthorizedUserGroup_LT";
            }
            else
            {
                Status = RptTbl.StatusType.Ok;
                _Title = "PELVEZOAuthorizedUserGroup_LT";
            }
            if (admin)
                return true;

            return false;
        }

        /// <summary>
        /// The match is a case-insensitive substring test of "PELVEZO " plus the type against the
        /// account name, so "Admins" also matches any longer name containing it. Any failure is
        /// reported and leaves the result false.
        /// </summary>
        private bool CheckCurrentUserGroups(string type)
        {
            bool isSMSGroupFound = false;
            // Reset on each call, so the list holds only the rows of the latest call. Both calls
            // run the same query.
            UserGroups = new List<string>();
            try
            {
                var csql = new Sql<CurrentUserGroupsTbl>(Db);
                // The field order fixes the column indexes used below: column 0 is the account
                // name tested against the group, and column 1 is the group SID kept for the CMAF
                // checks.
                csql.AddFields(CurrentUserGroupsTbl.AccountName_LTH, CurrentUserGroupsTbl.GroupSID_LTH);
                DataTable dt = csql.ExecuteRows();
                string TypeCompare = "PELVEZO " + type;

                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        UserGroups.Add(dr[1].ToString());
                        // Example: with type "Admins" the target is "pelvezo admins", so the
                        // account name "DOMAIN\PELVEZO Admins" matches after lowercasing. The loop
                        // keeps going after a match so that UserGroups still collects every SID.
                        if (dr[0].ToString().ToLower().Contains(TypeCompare.ToLower()))
                        {
                            if (!isSMSGroupFound)
                                isSMSGroupFound = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, the SIDs added before the exception stay in UserGroups, and the flag
                // is returned as it stood.
                ex.ReportToAlvovio(Db);
            }
            return isSMSGroupFound;
        }

        private void CheckCMAFDirPermissions()
        {
            try
            {
                string filePath = FsRegMap.GetPath(Db, "PELVEZO.Folder.Cmaf");
                if (!string.IsNullOrEmpty(filePath))
                {
                    IDirectoryInfo dir = Alvovio.Diag.Os.DirectoryInfo.LookupByPath(Db, filePath, SystemView.Native);
                    if (dir != null && dir.HasPermissions)
                    {
                        DirectorySecurityDescriptor dirSDInfo = DirectorySecurityDescriptor.Lookup(Db, dir.UID);
                        // Stops at the first group with FullControl and adds an Ok row. If no
                        // group has it, including when UserGroups is empty, a single Error row is
                        // added.
                        foreach (string grp in UserGroups)
                        {
                            bool dirPerms = dirSDInfo.CheckPermissions(FileSystemRights.FullControl, grp);
                            if (dirPerms)
                            {
                                AddTest(new RptTestSingleCol("CmafDirPerm", RptTbl.StatusType.Ok, "SMSMSECMAFHas_LT"));
                                return;
                            }
                        }
                        AddTest(new RptTestSingleCol("CmafDirPerm", RptTbl.StatusType.Error, "SMSMSECMAFHasNot_LT"));
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio(Db);
            }
            // Reached when the folder path is empty, the directory is not found, it has no
            // permission data, or an exception was reported. Each of these cases gives an Unknown
            // row instead of Error.
            AddTest(new RptTestSingleCol("CmafDirPerm", RptTbl.StatusType.Unknown, "SMSMSECMAFDirNoData_LT"));
        }

        private void CheckCMAFRegPermissions()
        {
            try
            {
                // The key path comes from a product variable, not from FsRegMap as in the folder
                // check. After that, the flow and the first-match rule are the same.
                string filePath = SdProdVar.Get<string>(Db, "PELVEZO.CMaF.RegKey");
                if (!string.IsNullOrEmpty(filePath))
                {
                    StRegKey regKey = StRegKey.LookupByPath(Db, filePath, SystemView.Native);
                    if (regKey != null && regKey.HasPermissions)
                    {
                        RegKeySecurityDescriptor regKeySDInfo = RegKeySecurityDescriptor.Lookup(Db, regKey.UID);
                        foreach (string grp in UserGroups)
                        {
                            bool regPerms = regKeySDInfo.CheckPermissions(RegistryRights.FullControl, grp);
                            if (regPerms)
                            {
                                AddTest(new RptTestSingleCol("CmafRegPerm", RptTbl.StatusType.Ok, "SMSMSECMAFRegHas_LT"));
                                return;
                            }
                        }

                        AddTest(new RptTestSingleCol("CmafRegPerm", RptTbl.StatusType.Error, "SMSMSECMAFRegHasNot_LT"));
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio(Db);
            }
            // An empty key path, a missing key, no permission data or a reported exception all end
            // here with an Unknown row.
            AddTest(new RptTestSingleCol("CmafRegPerm", RptTbl.StatusType.Unknown, "SMSMSECMAFRegNoData_LT"));
        }
    }
}
