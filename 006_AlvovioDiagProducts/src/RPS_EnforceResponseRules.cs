/*
 * Builds a text-only report that opens with a translated paragraph and then nests two sections.
 * The first is a multi-report holding two SQL-backed tables of response rule names and
 * descriptions, split by TYPE 'automatic' and 'smart'. The second is a table pairing each rule in
 * use with its policy name. Each section comes from its own private helper.
 */
namespace Alvovio.Diag.Products
{
    public class RPS_EnforceResponseRules : EnforcePsReport
    {
        public override string Title
        {
            get { return "SubHeaderResponseRules_LT"; }
        }

        protected override Alvovio.Diag.Framework.PsReport RunReport()
        {
            var report = new Alvovio.Diag.Framework.PsReport_TextOnly();

            report.AddParagraph("ResponseRulesText_LT", Alvovio.Diag.Framework.PsDoc.Translate.INTL_MESSAGE);

            report.SubReports.Add(RunResponseRulesDetailsReport());
            report.SubReports.Add(RunResponseRulesInUseReport());


            return report;
        }

        private Alvovio.Diag.Framework.PsReport RunResponseRulesDetailsReport()
        {
            // Groups the automatic and smart rule tables under a single titled section, with
            // automatic first.
            var report = new Alvovio.Diag.Framework.PsReport_MultiReport
                {
                    Title = "SubHeaderResponseRulesDetails_LT"
                };

            report.SubReports.Add(RunResponseRulesReport());
            report.SubReports.Add(RunSmartResponseRulesReport());

            return report;
        }


        private Alvovio.Diag.Framework.PsReport RunResponseRulesReport()
        {
            string label = "ResponseRulesDetails_LT";
            string tableCaption = "AutomatedResponseRules_LT";
            // The smart-rule query below differs only in its TYPE filter and its captions.
            return RunSqlReport("Select RESPONSERULENAME, DESCRIPTION from Sec671_ResponseRuleDetail where TYPE = 'automatic'", null, label, tableCaption);
        }

        private Alvovio.Diag.Framework.PsReport RunSmartResponseRulesReport()
        {
            string label = "SmartResponseRulesDetails_LT";
            string tableCaption = "SmartResponseRules_LT";
            return RunSqlReport("Select RESPONSERULENAME, DESCRIPTION from Sec671_ResponseRuleDetail where TYPE = 'smart'", null, label, tableCaption);
        }

        private Alvovio.Diag.Framework.PsReport RunResponseRulesInUseReport()
        {

            string label = "SubHeaderResponseRulesInUse_LT";
            string tableCaption = "ResponseRulesInUse_LT";
            string secondHeaderCaption = "ResponseRulesAssignedToPolicy_LT";
            // POLICYNAME is aliased as DESCRIPTION, so this result has the same column names as
            // the two detail queries.
            return RunSqlReport("Select RESPONSERULENAME, POLICYNAME as DESCRIPTION from Sec672_ResponseRulesInUse", label, tableCaption, secondHeaderCaption);
        }

    }
}
