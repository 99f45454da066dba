/*
 * Checks whether the current user belongs to the group identified by a fixed SID, using the group
 * data held in the scan database. Run attaches a KB entry and calls LocalAdminGroup, which adds
 * exactly one result. That result is Ok when the SID is present, Error when it is absent, and
 * Warning when the lookup throws.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;

using Alvovio.Diag.Database.ProdScan;

namespace Alvovio.Diag.Products
{
    public class RPI_LocalAdminRights : GenericReporter
    {
        public override Alvovio.Diag.Database.ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Network; }
        }

        public override string Overview
        {
            get { return "MsftOs_RPI_LocalAdminRights_Overview_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        protected override string ReportName
        {
            get { return "RPI_LocalAdminRights"; }
        }

        public override string TitleForReporting
        {
            get { return "Check that the current user has local administrator rights"; }
        }

        public RPI_LocalAdminRights()
        {
            // Registers title keys for the Ok, Warning, Error and NotChecked statuses, which
            // covers each status LocalAdminGroup can produce.
            RptTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.Ok, "MsftOs_RPI_LocalAdminRights_TitleOk_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning, "MsftOs_RPI_LocalAdminRights_TitleWarning_LT"),
                new RptTitle(SdRptTbl.StatusType.Error, "MsftOs_RPI_LocalAdminRights_TitleError_LT"),
                new RptTitle(SdRptTbl.StatusType.NotChecked, "MsftOs_RPI_LocalAdminRights_Title_LT"),
            });
        }

        public override SdCmdTbl.Status Run()
        {
            AddKb("MsftOs_RPI_LocalAdminRights_KBTitle_LT", 0, "MsftOs_RPI_LocalAdminRights_KBPurpose_LT", "MsftOs_RPI_LocalAdminRights_KBURL_LT");

            LocalAdminGroup();

            // The command status is always Ok. The finding is only in the added test.
            return SdCmdTbl.Status.Ok;
        }

        private void LocalAdminGroup()
        {
            try
            {
                // Membership is tested by SID string through CurrentUserGroups with the database
                // handle, not by group name.
                bool IsLocalAdmin = CurrentUserGroups.IsSIDPresent(Db, "S-1-5-32-544");

                if (IsLocalAdmin)
                {
                    AddTest(new RptTestSingleCol("LocalAdminGroup",
                                                 SdRptTbl.StatusType.Ok,
                                                 "MsftOs_RPI_LocalAdminRights_LocalAdminGroup_True_LT"));
                }
                else
                {
                    AddTest(new RptTestSingleCol("LocalAdminGroup",
                                                 SdRptTbl.StatusType.Error,
                                                 "MsftOs_RPI_LocalAdminRights_LocalAdminGroup_False_LT"));
                }

            }
            catch (Exception)
            {
                // A failed lookup becomes a Warning rather than an internal failure, so an unknown
                // answer is reported as something to check.
                AddTest(new RptTestSingleCol("LocalAdminGroup",
                                             SdRptTbl.StatusType.Warning,
                                             "MsftOs_RPI_LocalAdminRights_LocalAdminGroup_Unknown_LT"));
            }
        }
    }
}
