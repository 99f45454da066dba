/*
 * Builds a three-part findings report covering infrastructure, policy and client findings from the
 * shared finding list. RunReport copies the list, removes findings not shown in the Word-document
 * display and findings whose status is Healthy, then splits the rest by category code. The list
 * overload of RunReport turns each category into a text-only report that holds each finding's own
 * prebuilt report. The params overload nests those under section headings, with an optional intro
 * paragraph. Every report built here sets OmitIfNoSubReports, so a category with no findings, and
 * a section whose categories are all empty, can drop out of the output.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PS;

namespace Alvovio.Diag.Products
{
    public class RPS_DetailedFindings2 : EPConsolePsReport
    {
        #region Report Creator API
        public override string Title
        {
            get
            {
                return "";
            }
        }

        protected override PsReport RunReport()
        {
            PsReport_Collection multiReport = new PsReport_Collection() { Id = "InfrastructureCollection" };
            // Copying into a new list keeps the RemoveAll calls below from changing the shared
            // collection.
            List<PsFinding> findings = new List<PsFinding>(PsEpConsoleCollection._Findings);
            findings.RemoveAll(finding => !finding.Display.IsWordDocBCSPremiere());
            findings.RemoveAll(finding => finding.Status == PsFinding.StatusType.Healthy);

            // A finding whose category matches none of these six codes is not placed in any
            // section and does not appear in this report.
            List<PsFinding> findingsInfGen = findings.FindAll(f => f.Category == "InfGen");
            List<PsFinding> findingsInfGup = findings.FindAll(f => f.Category == "InfGup");
            List<PsFinding> findingsPolGen = findings.FindAll(f => f.Category == "PolGen");
            List<PsFinding> findingsPolAV = findings.FindAll(f => f.Category == "PolAV");
            List<PsFinding> findingsPolCE = findings.FindAll(f => f.Category == "PolCE");
            List<PsFinding> findingsSEPCli = findings.FindAll(f => f.Category == "SEPCli");

            // InfGen and PolGen share the same title, so they get explicit distinct ids; the other
            // categories fall back to their title as id.
            PsReport rprtInfGen = RunReport(findingsInfGen, "General_LT", "InfGen_General");
            PsReport rprtInfGup = RunReport(findingsInfGup, "GroupUpdateProviders_LT");
            PsReport rprtPolGen = RunReport(findingsPolGen, "General_LT", "Policy_General");
            PsReport rprtPolAV = RunReport(findingsPolAV, "EPConsoleAVAndAP_LT", "Policy_AV");
            PsReport rprtPolCE = RunReport(findingsPolCE, "CentralizedExceptions_LT");
            PsReport rprtSEPCli = RunReport(findingsSEPCli, "ClientFindingsAndRecommendations_LT");

            // A null text means no intro paragraph is added to the infrastructure section.
            PsReport rptrInfGenGup = RunReport("InfrastructureFindingsAndRecommendations_LT", null, rprtInfGen, rprtInfGup);
            PsReport rptrPolGenAVCE = RunReport("PolicyFindingsAndRecommendations_LT", "EpConsolePsPolicyFindingsTop10_LT", rprtPolGen, rprtPolAV, rprtPolCE);

            multiReport.SubReports.Add(rptrInfGenGup);
            multiReport.SubReports.Add(rptrPolGenAVCE);
            multiReport.SubReports.Add(rprtSEPCli);
            // Only the three top-level sections receive this report's Display here.
            multiReport.SubReports.ForEach(rpt => rpt.Display = Display);

            return multiReport;
        }
        #endregion

        /// <summary>
        /// The id defaults to the title when none is given. With an empty findings list, the report
        /// has no sub-reports and is marked to be omitted.
        /// </summary>
        private PsReport RunReport(List<PsFinding> findings, string title, string id = null)
        {
            PsReport_TextOnly textReport = new PsReport_TextOnly
            {
                Title = title,
                OmitIfNoSubReports = true,
                Id = id ?? title
            };

            foreach (PsFinding f in findings)
            {
                textReport.SubReports.Add(f.Report);
            }

            return textReport;
        }

        private PsReport RunReport(string title, string text, params PsReport[] reports)
        {
            PsReport_TextOnly textReport = new PsReport_TextOnly
            {
                Title = title,
                OmitIfNoSubReports = true,
            };
            // Skipped for null or empty text, so a section can have a heading without an intro
            // paragraph.
            if (!String.IsNullOrEmpty(text))
                textReport.AddParagraph(text);
            foreach (PsReport r in reports)
            {
                // Null entries in the params array are ignored rather than added as sub-reports.
                if (r != null)
                    textReport.SubReports.Add(r);
            }
            return textReport;
        }
    }
}
