/*
 * Builds the RHC services report by passing NbuServices.ForThisSystem to the RptServices base, so
 * the list of services checked follows the installed server role. The constructor body then sets
 * the name, short name, text-key prefix and a role-specific knowledge-base reference.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;

namespace Alvovio.Diag.Products
{
    public class RHC_NbuServices : RptServices
    {
        /// <summary>
        /// The base constructor, and so the ForThisSystem read, runs before this body. Both use the
        /// same master-then-media check, so the service list and the short name agree on the role.
        /// </summary>
        public RHC_NbuServices() : base(NbuServices.ForThisSystem)
        {
            SetCategory = ProdScan.CategoryType.RHC;
            Name = "RHC_NbuServices";

            // When neither role reports Installed, no short name or KB entry is set, while the
            // base still received the full 35-entry master list.
            if (MasterServer.IsMasterServerBasicInstalled == ProductStatus.Installed)
            {
                SetShortName = MasterServer.ProductShortName;
                AddKb("NBU_Report_NbuServices_KBTitle_LT", 0, "Alvovio NetBackup Master Server Daemons/Services Requirement", "TECH135186");
            }
            else if (MediaServer.IsMediaServerBasicInstalled == ProductStatus.Installed)
            {
                SetShortName = MediaServer.ProductShortName;
                // Unlike the master branch, this call passes 2 as its second argument and a
                // different TECH reference.
                AddKb("NBU_Report_NbuServices_KBTitle_LT", 2, "Alvovio NetBackup Master Server Daemons/Services Requirement", "TECH142421");
            }

            LTPrefix = "NBU_Report_NbuServices";
        }

        public override string Title
        {
            get
            {
                // Any non-Ok status returns the error key.
                if (Status != SdRptTbl.StatusType.Ok)
                    return "NBU_Report_NbuServices_Title_Error_LT";
                return "NBU_Report_NbuServices_Title_Ok_LT";
            }
        }
    }
}
