/*
 * Runs the policy audit history query as an Enforce report titled by a _LT key, and marks the
 * resulting report as an appendix.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Products {
  public class RPS_Appendix_PolicyAuditHistory : EnforcePsReport {
    public override string Title {
      get { return "SubHeaderPolicyAuditHistory_LT"; }
    }

    protected override PsReport RunReport() {
      var html = RunSqlReport("select TIME, IPADDRESS, ACTION, DETAIL from Sec1200_PolicyAuditHistory");
      html.IsAppendix = true;
      return html;
    }
  }
}
