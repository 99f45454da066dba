/*
 * Hardware troubleshooting report whose own Run always sets Status to Ok before handing off to
 * RunAdditionalReports. The constructor registers one set of four titles per instance, and Run
 * returns command status Ok unless RunAdditionalReports throws.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Database = Alvovio.Help.Database;

namespace Alvovio.Diag.Products
{
    public class RHC_HardwareTroubleshooting : GenericReporter
    {
        private string RptGuid = "RHC_HardwareTroubleshooting";

        private string RptOK = "RHC_HardwareTroubleshooting_OK_LT";

        private string RptInfo = "RHC_HardwareTroubleshooting_Info_LT";

        /// <summary>
        /// Formatted once, when the instance is created, from the Warn key with a single argument;
        /// RptWarn below is built the same way, so both titles carry the same text.
        /// </summary>
        private string RptError = LtString.Format("RHC_HardwareTroubleshooting_Warn_LT", new object[1]
        {
            "Alvovio Help"
        });

        private string RptWarn = LtString.Format("RHC_HardwareTroubleshooting_Warn_LT", new object[1]
        {
            "Alvovio Help"
        });

        public override Database.ProdScan.CategoryType Category
        {
            get
            {
                return Database.ProdScan.CategoryType.RogueHunter;
            }
        }

        public override string Problem
        {
            get
            {
                return string.Empty;
            }
        }

        public override string Overview
        {
            get
            {
                return "RHC_HardwareTroubleshooting_OV_LT";
            }
        }

        protected override string ReportName
        {
            get
            {
                return "RHC_HardwareTroubleshooting";
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName forName = new ObjectName(this, ShortName);
                return new List<RptKb>
                {
                    new RptKb("RHC_HardwareTroubleshooting_KBTitle_LT", forName, 0, "RHC_HardwareTroubleshooting_KBPurpose_LT", "TECH24414")
                };
            }
        }

        /// <summary>
        /// Unknown reuses the OK title. Titles are added in the constructor, so each instance holds
        /// exactly one set.
        /// </summary>
        public RHC_HardwareTroubleshooting()
        {
            RptTitleList.AddRange(new RptTitle[4]
            {
                new RptTitle(SdRptTbl.StatusType.Ok, RptOK),
                new RptTitle(SdRptTbl.StatusType.Warn, RptWarn),
                new RptTitle(SdRptTbl.StatusType.Error, RptError),
                new RptTitle(SdRptTbl.StatusType.Unknown, RptOK)
            });
        }

        /// <summary>
        /// statusType never changes from Ok here, so the InternalError branch is not taken by this
        /// method's own logic. Status is assigned before RunAdditionalReports, so it is already Ok
        /// when those reports run.
        /// </summary>
        public override Tables.SdCmdTbl.Status Run()
        {
            SdRptTbl.StatusType statusType = SdRptTbl.StatusType.Ok;
            new RptTestSingleCol(RptGuid, statusType, RptInfo);
            Status = statusType;
            RunAdditionalReports();
            if (statusType != SdRptTbl.StatusType.InternalError)
            {
                return Tables.SdCmdTbl.Status.Ok;
            }
            return Tables.SdCmdTbl.Status.Error;
        }
    }
}
