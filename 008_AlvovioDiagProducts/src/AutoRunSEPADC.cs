/*
 * Checks whether the ADC feature (the MSI feature named DCMain) is installed, enabled and carries
 * the default rule blocking Autorun.inf, then reports it. Callers run CheckConfig first, which
 * sets Status and Result and queues rows in _InternalTests. UpdateStatus can then relax warnings
 * using the registry-based AutoRun test, and WriteTest runs last to turn the queued rows into the
 * report entry. Rows are held as TestSpec objects rather than added directly so UpdateStatus can
 * still change them before they are written.
 */
using System;
using System.Collections.Generic;

using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    class AutoRunSEPADC : TestResultEx
    {
        public override string ShortName { get { return "EPClient"; } }

        List<TestSpec> _InternalTests = new List<TestSpec>();
        Reporter _Reporter;

        public AutoRunSEPADC(Reporter reporter)
        {
            _Reporter = reporter;
            Tests = new TestsSingleCol(TestsSingleCol.OptionTypes.MergeSameRow);
        }

        private class TestSpec
        {
            public SdRptTbl.StatusType Status { get; set; }
            public String Text { get; set; }
        }

        public SdRptTbl.StatusType CheckConfig()
        {
            // A missing client, a NotInstalled status, an unknown major release or the SEP_12_0
            // release all make the test NotApplicable, which also makes WriteTest skip it.
            if (EPClient.Local == null || EPClient.Local.Status == ProductStatus.NotInstalled_LT || EPClient.Local.MajorRelease == EPClient.MajorRelease.Unknown ||
                EPClient.Local.MajorRelease == EPClient.MajorRelease.SEP_12_0)
            {
                Status = SdRptTbl.StatusType.NotApplicable_LT;
                return Status;
            }

            Feature ADC = null;
            String OpCompoundRuleSetting = null;
            // Any exception from the feature or policy lookup is folded into the same NoData
            // outcome as a null policy value or the literal "NoData_LT" value.
            try
            {
                ADC = GetDcMain();
                OpCompoundRuleSetting = DbVar.Get<String>(_Reporter.Db, "EPClient.Policy.CurrentOSProtectionSettingGroupPolicy");
            }
            catch
            {
                ADC = null;
                OpCompoundRuleSetting = null;
            }
            if (ADC == null || OpCompoundRuleSetting == null || OpCompoundRuleSetting == "NoData_LT")
            {
                Result = "UnableToReadSEPConfig_LT";
                Status = SdRptTbl.StatusType.NoData_LT;
                return Status;
            }
            // GetDcMain returns a default Feature rather than null when the feature is not found,
            // so that case is decided by a default Feature's states. The three early returns above
            // queue no rows, so their report shows only Result and Status.
            if (ADC.IState != Feature.InstallState.Installed_LT)
            {
                Result = "AutoRunSEPADC_ADCNotInstalled_LT";
                Status = SdRptTbl.StatusType.Warning_LT;
                return Status;
            }
            if (ADC.CState != Feature.ConfigurationState.Enabled_LT)
            {
                Result = "AutoRunSEPADC_ADCNotEnabled_LT";
                Status = SdRptTbl.StatusType.Warning_LT;
                return Status;
            }
            // Verify the Default ADC Autorun Rule is present.  Rule name = "Block access to Autorun.inf", RuleID = "OP_Compound_Rule_Block access to Autorun.inf"
            if (!OpCompoundRuleSetting.Contains("OP_Compound_Rule_Block access to Autorun.inf"))
            {
                // Both rows are queued here because this warning path is the only one that has
                // per-item rows for UpdateStatus to revise.
                AddTest(SdRptTbl.StatusType.Correct_LT, "AutoRunSEPADC_ADCInstalledEnabled_LT");
                AddTest(SdRptTbl.StatusType.Warning_LT, LtString.Format("AutoRunSEPADC_CreateADCDefaultAutorunRule_LT", "Block access to Autorun.inf"));
                Result = "AutoRunSEPADC_DefaultRuleMissing_LT";
                Status = SdRptTbl.StatusType.Warning_LT;
                return Status;
            }

            AddTest(SdRptTbl.StatusType.Correct_LT, "AutoRunSEPADC_ADCInstalledEnabled_LT");
            AddTest(SdRptTbl.StatusType.Correct_LT, LtString.Format("AutoRunSEPADC_ADCDefaultAutorunRulePresent_LT", "Block access to Autorun.inf"));
            Result = "AutoRunSEPADC_DefaultRulePresent_LT";
            Status = SdRptTbl.StatusType.Correct_LT;
            return Status;
        }

        private void AddTest(SdRptTbl.StatusType status, String text)
        {
            _InternalTests.Add(new TestSpec() { Status = status, Text = text });
        }

        public void UpdateStatus(AutoRunRegistryConfig config_test)
        {
            // Applies only when this test ended as a warning and the registry configuration test
            // passed. Each queued warning row becomes Correct and the create-rule suggestion is
            // reworded, while Status and Result keep the values CheckConfig set.
            if (Status == SdRptTbl.StatusType.Warning_LT &&
                config_test.Status == SdRptTbl.StatusType.Correct_LT)
            {
                foreach (TestSpec test in _InternalTests)
                {
                    if (test.Status == SdRptTbl.StatusType.Warning_LT)
                    {
                        test.Status = SdRptTbl.StatusType.Correct_LT;
                        if (test.Text.Contains("AutoRunSEPADC_CreateADCDefaultAutorunRule_LT"))
                        {
                            test.Text = LtString.Format("AutoRunSEPADC_ADCDefaultAutorunRuleNotPresent_LT", "Block access to Autorun.inf");
                        }
                    }
                }
            }
        }

        public void WriteTest()
        {
            if (Status != SdRptTbl.StatusType.NotApplicable_LT)
            {
                // A fresh collection replaces the one from the constructor, so the written rows
                // come only from _InternalTests.
                TestsSingleCol tests = new TestsSingleCol(TestsSingleCol.OptionTypes.MergeSameRow);
                this.Tests = tests;
                if (_InternalTests.Count > 0)
                {
                    foreach (TestSpec spec in _InternalTests)
                    {
                        tests.AddTest(spec.Status, spec.Text);
                    }
                }
                _Reporter.AddTest(Create());
            }
        }

        private Feature GetDcMain()
        {
            EPClientFeatures features = null;
            try
            {
                features = SdVarClass.Lookup(_Reporter.Db, new ObjectName("Alvovio.Diag.Products.EPClientFeatures"), App.Current.ExecutionDir) as EPClientFeatures;
            }
            catch
            { }

            // A failed or mismatched class lookup gives a default Feature instead of null, as does
            // a feature list with no entry named DCMain.
            if (features == null)
            {
                return new Feature();
            }

            foreach (Feature feature in features.FeatureList)
            {
                if (feature.MSIName == "DCMain")
                {
                    return feature;
                }
            }

            return new Feature();
        }
    }
}
