/*
 * Gathers every finding in PsEpConsoleCollection._Findings whose status is not Passed and adds
 * that finding's report as a sub-report of a text-only report. If the loop throws, a message box
 * shows the exception, and the report is returned with whatever was added before the failure.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PS;

namespace Alvovio.Diag.Products
{
    public class RPS_DetailedFindings : EPConsolePsReport
    {
        public override string Title { get { return "DetailedFindings_LT"; } }

        protected override PsReport RunReport()
        {
            var report = new PsReport_TextOnly { Title = Title };
            try
            {
                foreach (PsFinding finding in PsEpConsoleCollection._Findings)
                {
                    if (finding.Status != PsFinding.StatusType.Passed)
                        report.SubReports.Add(finding.Report);
                }
            }
            catch (Exception ex)
            {
                SdMessageBox.Show("Exception PsReport RunReport: " + ex);
            }
            return report;
        }
    }

}
