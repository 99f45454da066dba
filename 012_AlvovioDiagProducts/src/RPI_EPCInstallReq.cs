/*
 * System-requirements report that uses fixed EPCloud names and requires 800 MB of system disk
 * space, leaving every check to the base class.
 */
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Alvovio.Diag.Tables;
using System.Windows.Forms;

namespace Alvovio.Diag.Products
{
    public class RPI_EPCInstallReq : RptSystemRequirements
    {
        public override string Title
        {
            get
            {
                // Error and Ok get EPCloud title keys, while Warning and all other statuses fall
                // back to the base title.
                switch (this.Status)
                {
                    case Tables.SdRptTbl.StatusType.Error:
                        return "EPCloud_SysReq_TitleError_LT";
                    case Tables.SdRptTbl.StatusType.Ok:
                        return "EPCloud_SysReq_TitleOk_LT";
                }

                return base.Title;
            }
        }

        public RPI_EPCInstallReq()
        {
            this.SetCategory = (CategoryType.ROOTKIT);
            this.Name = "EPCloud_ReportInstallReq";
            this.SetShortName = "EPCloud";
            this.LTPrefix = "EPCloud_SysReq";


            this.DiskSpaceSystemMBRequired = 800;
        }

        public override SdCmdTbl.Status Run()
        {
            // The KB entry is added before base.Run performs the requirement checks.
            this.AddKb("EPCloud_SysReq_KBTitle_LT", 0, "System requirements", "TBD");

            return base.Run();
        }
    }
}
