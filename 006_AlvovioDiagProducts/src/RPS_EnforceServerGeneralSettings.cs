/*
 * Produces the general settings section by handing the Sec620_GeneralSettings table and a label to
 * the inherited RunTableReport helper.
 */
namespace Alvovio.Diag.Products
{
    public class RPS_EnforceServerGeneralSettings : EnforcePsReport
    {
        public override string Title
        {
            get { return "SubHeaderEnforceGeneralSettings_LT"; }
        }

        protected override Alvovio.Diag.Framework.PsReport RunReport()
        {
            string label = "EnforceGeneralSettings_LT";
            return RunTableReport("Sec620_GeneralSettings", null, label);
        }
    }
}
