/*
 * Lists every finding shown in the flow-document display as a two-column table of overview title
 * and status. Findings are copied from the shared collection, filtered by display, sorted by
 * status and turned into fixed rows. Unlike the other finding reports, this one keeps findings
 * with Healthy status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PS;

namespace Alvovio.Diag.Products
{
    public class RPS_FindingsOverview : EPConsolePsReport
    {
        #region Report Creator API
        public override string Title
        {
            get
            {
                return "FindingsOverview_LT";
            }
        }

        protected override bool AddNameToSource
        {
            get
            {
                return true;
            }
        }

        protected override PsReport RunReport()
        {
            PsReport_WithTable report = new PsReport_WithTable { Title = Title };
            List<PsFinding> findings = new List<PsFinding>(PsEpConsoleCollection._Findings);
            findings.RemoveAll(finding => !finding.Display.IsFlowDoc());
            
            int x = 0;
            // The array is sized after filtering, so the loop fills every slot exactly once. An
            // empty filtered list gives a table with no rows.
            object[][] arr = new object[findings.Count][];
            // Findings are ordered by the status enum's comparison. List.Sort is not stable, so
            // findings with equal status can appear in any order relative to each other.
            findings.Sort(((p1, p2) => p1.Status.CompareTo(p2.Status)));
            foreach (PsFinding f in findings)
            {
                arr[x++] = new object[] { f.OverviewTitle, f.Status.Append() };
            }
            report.Table = new PsDoc.Table
            {
                AlternateStyle=true,
                DataSource = new PsDoc.FixedDataSource()
                {
                    FixedColumns = new[]{
                            new PsDoc.DataSourceColumn("PsEpConsoleIssue_LTHD", PsDoc.Translate.Append),
                            new PsDoc.DataSourceColumn("PsEpConsoleResult_LTHD", PsDoc.Translate.Append)
                    },
                    FixedRows = arr
                }
            };

            return report;
        }
        #endregion
    }
}
