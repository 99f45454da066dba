/*
 * Checks console access for two fixed group names in two steps. First, it checks whether the
 * collected current-user group list contains either group. Second, it checks whether each matching
 * group in the collected SID table has FullControl on the CMAF folder. Run wraps
 * ChkConsolePermissions, which builds one multi-column test with a membership row followed by one
 * row per group. Lookups that throw yield empty lists or Warning rows, so most data problems
 * appear as rows rather than exceptions, and Run returns Pass in all cases.
 */
using System;
using System.Collections.Generic;
using System.Security.AccessControl;

using Alvovio.Help;
using Alvovio.Help.DC;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;
using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;
namespace Alvovio.Diag.Products
{
    /// <summary>
    /// defines a report to test console persmission
    /// </summary>
    public class RptConsolePermissions : Reporter
    {
        string _Title = "PELVEZOConsolePermissions_LT";

        /// <summary>
        /// Contains PELVEZO Groups Names and SID    
        /// </summary>
        internal struct uGroupStruct
        {
            public string GroupName;
            public string GroupID;

            public uGroupStruct(string gName, string gID)
            {
                GroupName = gName;
                GroupID = gID;
            }
        };

        /// <summary>
        /// report globals
        /// </summary>
        const string RptGuid = "PELVEZO_ConsolePermissions";
        /// <summary>
        /// Used only when ChkConsolePermissions throws, as the single-column TestFail test built in
        /// Run.
        /// </summary>
        String RptInternalError = "PELVEZO_ConsolePermissions_InternalError_LT";

        /// <summary>
        /// Column header keys used by AddReportHeader. RptTitleString is the title of the
        /// multi-column test.
        /// </summary>
        String RptItemName = "IISComponentName_LT";
        String RptItemState = "State_LT";
        String RptTitleString = "PELVEZO_ConsolePermissions_Title_LT";

        /// <summary>
        /// Group names used three ways: as LIKE suffix patterns in the SQL filters, as substrings
        /// in CheckCurrentUserGroups, and in the displayed labels.
        /// </summary>
        String PELVEZOAdminsGroup = "PELVEZO Admins";
        String PELVEZOViewersGroup = "PELVEZO Viewers";
        // Short name of the report
        public override string ShortName
        {
            get { return PELVEZO.ProductShortName; }
        }

        // Report Category
        public override CategoryType Category
        {
            get { return CategoryType.Settings; }
        }

        // Report Overview section
        public override string Overview
        {
            get { return "PELVEZOConsolePermissions_OV_LT"; }
        }

        // Report Description section
        public override String Problem
        {
            get { return string.Empty; }
        }

        // Report Title in Report Section
        public override String Title
        {
            get
            {
                return _Title;
            }
        }

        // Report Title in Report Section
        public override String TitleForReporting
        {
            get
            {
                return "Check if the user is authorized and has sufficient rights to access the server";
            }
        }

        // RptKb Information
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName pn = new ObjectName(this, this.ShortName);
                return new List<RptKb> { new RptKb("PELVEZOKbUserAuthorization_LT", pn, 0,
                                                   "PELVEZOUserAuthKbPurpose_LT", "TECH86549"),
                                         new RptKb("PELVEZOKbConsolePermissions_LT", pn, 1,
                                                   "PELVEZOConsolePermissionsKbPurpose_LT", "TECH187059")
                                       };
            }
        }

        /// <summary>
        /// Overrride Function from base class -  ReporterBase Class
        /// </summary>
        /// <returns>Returns Report execution status</returns>
        public override Status Run()
        {
            Diag.Framework.RptTest pTest = null;

            try
            {
                // Any exception from the check replaces the whole table with a single-column
                // TestFail test, and the command still returns Pass.
                pTest = ChkConsolePermissions();
            }
            catch (Exception ex)
            {
                ex.ReportToAlvovio();
                pTest = new RptTestSingleCol(
                                                    RptGuid,
                                                    StatusType.TestFail,
                                                    RptInternalError);
            }
            this.AddTest(pTest);
            return SdCmdTbl.Status.Pass;
        }

        /// <summary>
        /// First checks whether user is the member of "PELVEZO Admin & Viewers",
        /// Secondly, checks whether "PELVEZO Admin & Viewers" has sufficient rights
        /// over the CMAF directory.
        /// </summary>
        /// <returns>Returns Report execution status</returns>
        private RptTestMultipleCol ChkConsolePermissions()
        {
            RptTestMultipleCol pTest = null;
            
            // Rows are added in a fixed order: the membership row first, then one CMAF row per
            // group from GetPELVEZOGroups, in lookup order.
            pTest = new RptTestMultipleCol(RptGuid, RptTitleString,
                                                AddReportHeader());

            //Get current User Groups
            List<uGroupStruct> ugroups = GetUserGroups();
            //Test whether user is the member of "PELVEZO Admin or Viewers" groups
            pTest.AddTestRow(CheckUserGroups(ugroups));

            //Get PELVEZO Admin or Viewers Groupsids
            List<uGroupStruct> ssgroups = GetPELVEZOGroups();
            //Test "PELVEZO Admin or Viewers" users Permissions over CMAF directory
            foreach(var testrow in TestGroupCMAFPermissions(ssgroups))
            {
                pTest.AddTestRow(testrow);
            }

            return pTest;
        }

        private List<uGroupStruct> GetPELVEZOGroups()
        {
            // Collects the name and SID of each UserSids entry that matches the group filter. On
            // any exception the partial list is cleared and an empty list is returned, so no CMAF
            // rows are produced.
            List<uGroupStruct> tmpGroup = new List<uGroupStruct>();
            try
            {
                List<UserSidsEntry> Groups = new List<UserSidsEntry>
                                                (UserSidsEntry.LookupList(this.Db,
                                                GetPELVEZOGroupWhere()));

                foreach (var grp in Groups)
                {
                    tmpGroup.Add(new uGroupStruct(grp.Name_LTH, grp.SID_LTH));
                }
            }
            catch (Exception ex)
            {
                tmpGroup.Clear();
                ex.ReportTo(ReportException.To.Internal);
            }
            return tmpGroup;
        }

        private List<uGroupStruct> GetUserGroups()
        {
            // Collects account name and group SID for matching entries of the current user. On any
            // exception the list is returned empty, which makes the membership row Fail.
            List<uGroupStruct> tmpGroup = new List<uGroupStruct>();
            try
            {
                List<CurrentUserGroups> geUserGrp =
                     new List<CurrentUserGroups>(CurrentUserGroups.LookupList(this.Db,
                                                  GetUserGroupWhere()));
                foreach (var gp in geUserGrp)
                {
                    tmpGroup.Add(new uGroupStruct(gp.AccountName, gp.GroupSID));
                }
            }
            catch (Exception ex)
            {
                tmpGroup.Clear();
                ex.ReportTo(ReportException.To.Internal);
            }

            return tmpGroup;
        }

        internal SqlWhere GetUserGroupWhere()
        {
            // Both patterns begin with %, so in SQL LIKE they match names that end with a group
            // name after any prefix, such as a domain qualifier. A name with text after the group
            // name does not match.
            SqlWhere whereClause = new SqlWhere();
            whereClause.And(CurrentUserGroupsTbl.AccountName_LTH, SqlWhere.Operator.Like, "%" + PELVEZOAdminsGroup);
            whereClause.Or(CurrentUserGroupsTbl.AccountName_LTH, SqlWhere.Operator.Like, "%" + PELVEZOViewersGroup);

            return whereClause;
        }

        internal SqlWhere GetPELVEZOGroupWhere()
        {
            // Same pair of patterns, applied to the UserSids name column.
            SqlWhere whereClause = new SqlWhere();
            whereClause.And(UserSids.Name_LTH, SqlWhere.Operator.Like, "%" + PELVEZOAdminsGroup);
            whereClause.Or(UserSids.Name_LTH, SqlWhere.Operator.Like, "%" + PELVEZOViewersGroup);

            return whereClause;
        }

        private TestRow CheckUserGroups(List<uGroupStruct> UserGroups)
        {
            TestRow testrow = new TestRow();

            StatusType stype = StatusType.Pass;
            string statusStr = string.Empty;
            // Display label naming both groups; the row passes when either group is matched.
            string UserGroup = LtString.Format("PELVEZOGroupFMT_LT", PELVEZOAdminsGroup, PELVEZOViewersGroup);

            bool inAdminsGroup = CheckCurrentUserGroups(UserGroups, PELVEZOAdminsGroup);
            bool inViewersGroup = CheckCurrentUserGroups(UserGroups, PELVEZOViewersGroup);

            if (inAdminsGroup || inViewersGroup)
            {
                statusStr = "Passed_LT";
            }
            else
            {
                stype = StatusType.Fail;
                statusStr = "Failed_LT";
            }

            testrow.Status = stype;
            testrow.AddValues(UserGroup, statusStr);

            return testrow;
        }

        private bool CheckCurrentUserGroups(List<uGroupStruct> UserGroups, string GroupName)
        {
            // Case-insensitive substring test; for example, "DOMAIN\pelvezo admins" matches
            // "PELVEZO Admins". An empty list returns false.
            bool ret = false;
            foreach (var group in UserGroups)
            {
                if (group.GroupName.ToLower().Contains(GroupName.ToLower()))
                {
                    ret = true;
                    break;
                }
            }
            return ret;
        }

        private List<TestRow> TestGroupCMAFPermissions(List<uGroupStruct> GroupsIN)
        {
            // One row per group, so an empty input list adds no permission rows.
            List<TestRow> trow = new List<TestRow>();
            // Check GroupPermissions on CMAF folder
            foreach (var group in GroupsIN)
            {
                trow.Add(CheckCMAFDirPermissions(group));
            }

            return trow;
        }

        private TestRow CheckCMAFDirPermissions(uGroupStruct GroupIN)
        {
            // Passes when the group's SID has FullControl on the folder mapped to
            // PELVEZO.Folder.Cmaf. An empty path, a missing directory, a directory without
            // permission data, or any exception gives Warning with the internal-error text. Only a
            // denied FullControl gives Fail.
            TestRow trow = new TestRow();

            StatusType stype = StatusType.Pass;
            string statusStr = string.Empty;
            string UserGroup = LtString.Format("CMAFDirTest_LT", GroupIN.GroupName);

            try
            {
                string cmafPath = FsRegMap.GetPath(Db, "PELVEZO.Folder.Cmaf");
                if(!string.IsNullOrEmpty(cmafPath))
                {
                    // The directory is looked up in the 64-bit file-system view through Db.
                    IDirectoryInfo dInfo = DirectoryInfo.LookupByPath(Db, cmafPath, SystemView.Native64);
                    if(dInfo != null && dInfo.HasPermissions)
                    {
                        DirectorySecurityDescriptor sec = DirectorySecurityDescriptor.Lookup(this.Db, dInfo.UID);
                        
                        // Checks FullControl for the group's SID against the security descriptor
                        // stored for that directory's UID.
                        bool ret = sec.CheckPermissions(FileSystemRights.FullControl, GroupIN.GroupID);
                        if (ret)
                        {
                            statusStr = "Passed_LT";
                        }
                        else
                        {
                            stype = StatusType.Fail;
                            statusStr = "Failed_LT";
                        }
                    }
                    else
                    {
                        stype = StatusType.Warning;
                        statusStr = "InternalERR_LT";
                    }
                }
                else
                {
                    stype = StatusType.Warning;
                    statusStr = "InternalERR_LT";
                }
            }
            catch (Exception ex)
            {
                stype = StatusType.Warning;
                statusStr = "InternalERR_LT";
                ex.ReportTo(ReportException.To.Internal);
            }

            trow.Status = stype;
            trow.AddValues(UserGroup, statusStr);

            return trow;
        }

        /// <summary>
        /// Adds column headers in the Test output.
        /// </summary>
        /// <returns>Newly created List of Header, are added to the column header file displayed in UI.</returns>
        internal List<TestColHeader> AddReportHeader()
        {
            // Two columns, matching the two values each TestRow receives in AddValues: the item
            // label and the Passed, Failed or internal-error text.
            List<TestColHeader> retHead = new List<TestColHeader>() {
            new TestColHeader(RptItemName), new TestColHeader(RptItemState) };
         
            return retHead;
        }
    }
}
