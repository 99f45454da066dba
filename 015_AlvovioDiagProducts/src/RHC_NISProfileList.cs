/*
 * Checks that the "Public" value under the ProfileList key is set to %SystemDrive%\Users\Public in
 * both the 64-bit and 32-bit views of the collected registry data. If it is not, an autofix writes
 * that text as an expandable string to both live views. The report is skipped on older systems in
 * two places: InitReport clears CanRun for Vista and XP, and Run marks Vista, XP and XP64 as
 * Unsupported. Run records tests that compare type, emptiness and text. A Warning or Error status
 * enables CanFixNow, and the nested Autofix class sets a database flag only when both registry
 * writes succeed.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using SdOs = Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using Alvovio.Diag.Database;
using System.Windows.Forms;

namespace Alvovio.Diag.Products
{
    public class RHC_NISProfileList : ReporterWithAutofix
    {
        private const string KeyPath = @"HKLM\Software\Microsoft\Windows NT\CurrentVersion\ProfileList";
        private const string ValueName =  "Public";
        /// <summary>
        /// Run compares against this text case-insensitively, and DoFix passes this same literal
        /// text, including %SystemDrive%, as the data to write.
        /// </summary>
        private const string ExpectedValue = @"%SystemDrive%\Users\Public";
        /// <summary>
        /// Prefixed with "Autofix_" to name the database flag, giving
        /// "Autofix_NIS|RHC_NISProfileList".
        /// </summary>
        private const string _AutofixId = "NIS|RHC_NISProfileList";

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Uninstallation; }
        }
        /// <summary>
        /// The overview text is formatted with the product's display name rather than the raw
        /// ForProduct value.
        /// </summary>
        public override string Overview
        {
            get { return LtString.Format("RHC_NISProfileList_Overview_LT", ForProductDisplayName); }
        }
        /// <summary>
        /// Falls back to ForProduct itself when no plugin is registered under that key, or when the
        /// registered plugin is not a ProductWrite. Otherwise it returns the plugin's Name.
        /// </summary>
        private string ForProductDisplayName
        {
            get
            {
                if (!App.Current.ProductPlugins.ContainsKey(ForProduct))
                {
                    return ForProduct;
                }
                // Product to diagnose is always a ProductWrite so this should work.
                ProductWrite plugin = App.Current.ProductPlugins[ForProduct] as ProductWrite;
                if (plugin == null)
                {
                    return ForProduct;
                }
                return plugin.Name;
            }
        }
        public override string Problem
        {
            get { return ""; }
        }
        public override List<RptKb> RptKbList
        {
            get { return new List<RptKb>(); }
        }
        /// <summary>
        /// Taken from ForProduct, so the short name follows whichever product this report is built
        /// for.
        /// </summary>
        public override string ShortName
        {
            get { return ForProduct; }
        }
        /// <summary>
        /// CanRun is cleared before base.InitReport runs. XP64 is not listed here, so on that
        /// system the report still runs and Run marks it Unsupported.
        /// </summary>
        public override void InitReport()
        {
            // This registry key was only introduced in Windows 7. Do not run this report
            // on Windows Vista and Windows XP.
            if (NIS.InstalledOS.OsType == SdOs.OsType.WindowsVista ||
                NIS.InstalledOS.OsType == SdOs.OsType.WindowsXP)
            {
                CanRun = false;
            }
            base.InitReport();
        }

        /// <summary>
        /// Both a differing value (Warning) and a missing, empty or wrongly typed value (Error) can
        /// be fixed.
        /// </summary>
        protected override bool CanFixNow
        {
            get
            {
                return (Status == SdRptTbl.StatusType.Error) ||
                       (Status == SdRptTbl.StatusType.Warning);
            }
        }

        public override string AutofixId
        {
            get { return _AutofixId; }
        }

        /// <summary>
        /// No Unknown title is registered, unlike the other reporters.
        /// </summary>
        public RHC_NISProfileList()
        {
            RptTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.Ok,    "RHC_NISProfileList_Title_Ok_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning,"RHC_NISProfileList_Title_Warning_LT"),
                new RptTitle(SdRptTbl.StatusType.Error, "RHC_NISProfileList_Title_Error_LT")
            });
        }

        /// <summary>
        /// The OS check returns before any lookup, so on these systems the status is set directly
        /// and no test is added.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            // This registry key was only introduced in Windows 7. Do not run this report
            // on Windows Vista and Windows XP.
            if (NIS.InstalledOS.OsType == SdOs.OsType.WindowsVista ||
                NIS.InstalledOS.OsType == SdOs.OsType.WindowsXP ||
                NIS.InstalledOS.OsType == SdOs.OsType.WindowsXP64)
            {
                Status = SdRptTbl.StatusType.Unsupported;
                return SdCmdTbl.Status.Completed;
            }

            // The two views are looked up separately, so a failure in one leaves only that view's
            // value null.
            StRegValue regValue64 = null;
            StRegValue regValue32 = null;
            try
            {
                regValue64 = StRegValue.LookupByPath(Db, KeyPath, ValueName, Framework.SystemView.SystemDrive64);
            }
            catch
            {
            }
            try
            {
                regValue32 = StRegValue.LookupByPath(Db, KeyPath, ValueName, Framework.SystemView.SystemDrive32);
            }
            catch
            {
            }

            // If either lookup produced nothing, a single NotCollected test is recorded and no
            // other check runs.
            if (regValue64 == null || regValue32 == null)
            {
                AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.NotCollected, "RHC_NISProfileList_NoData_LT"));
            }

            else if (regValue64.Exists && regValue32.Exists)
            {
                // The type check is independent of the value checks, so both views can produce two
                // tests. For example, a plain String holding "%SystemDrive%\Users\Public" gives
                // the IncorrectValueType Error, and because the text matches it also gives
                // ValueFound Ok.
                if (IsIncorrectType(regValue64) ||
                    IsIncorrectType(regValue32))
                {
                    AddTest(new RptTestSingleCol("NisProfileListValueType", SdRptTbl.StatusType.Error, "RHC_NISProfileList_IncorrectValueType_LT"));
                }
                // An empty value in either view is an Error. Otherwise the 64-bit value is
                // compared first, so when both differ only the 64-bit text appears in the Warning.
                if (String.IsNullOrEmpty(regValue64.Value) ||
                    String.IsNullOrEmpty(regValue32.Value))
                {
                    AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Error, "RHC_NISProfileList_ValueEmpty_LT"));
                }
                else if (!regValue64.Value.Equals(ExpectedValue, StringComparison.OrdinalIgnoreCase))
                {
                    AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Warning, LtString.Format("RHC_NISProfileList_ValueDifferent_LT", regValue64.Value)));
                }
                else if (!regValue32.Value.Equals(ExpectedValue, StringComparison.OrdinalIgnoreCase))
                {
                    AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Warning, LtString.Format("RHC_NISProfileList_ValueDifferent_LT", regValue32.Value)));
                }
                else
                {
                    AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Ok, "RHC_NISProfileList_ValueFound_LT"));
                }
            }
            else
            {
                // Reached when both lookups succeeded but the value is missing in at least one
                // view.
                AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Error, "RHC_NISProfileList_ValueNotFound_LT"));
            }

            return SdCmdTbl.Status.Completed;
        }

        /// <summary>
        /// An ExpandString is accepted. A String is accepted only when it contains no "%", so
        /// "C:\Users\Public" passes and "%SystemDrive%\Users\Public" fails. Every other kind counts
        /// as incorrect.
        /// </summary>
        private static bool IsIncorrectType(StRegValue value)
        {
            // Expandable String is okay.
            if (value.Type == RegValueKind.ExpandString)
            {
                return false;
            }
            // String with no % is okay.
            if ((value.Type == RegValueKind.String) &&
                (!value.Value.Contains("%")))
            {
                return false;
            }
            // Anything else is an error
            return true;
        }

        public class Autofix : IAutofixHandler
        {
            /// <summary>
            /// Any failure opening the database or reading the flag yields false.
            /// </summary>
            public bool IsCompleted
            {
                get
                {
                    bool bret = false;
                    try
                    {
                        using (Db db = App.Current.Sdb.OpenDb())
                        {
                            bret = DbVar.Get(db, "Autofix_" + _AutofixId, false);
                        }
                    }
                    catch
                    {
                    }
                    return bret;
                }
            }
            /// <summary>
            /// Both fix branches check DoFix's result. On failure they show an error and return
            /// Error, so neither success result is returned unless both registry writes succeeded.
            /// </summary>
            public AutofixResult Fix(out string error_msg)
            {
                error_msg = null;

                string rsp = LtMessageBox.Show("AutofixProfileListRebootPrompt_LT", null, new string[] { "FixRebootNow_LT", "FixRebootLater_LT", "Cancel_LT" });

                switch (rsp)
                {
                    case "FixRebootNow_LT":
                        if (!DoFix())
                        {
                            LtMessageBox.Show("FixError_LT", null, MessageBoxButtons.OK);
                            return AutofixResult.Error;
                        }
                        return AutofixResult.SuccessRebootRequired;

                    case "FixRebootLater_LT":
                        if (!DoFix())
                        {
                            LtMessageBox.Show("FixError_LT", null, MessageBoxButtons.OK);
                            return AutofixResult.Error;
                        }
                        LtMessageBox.Show("ProfileListAutofixSucceeded_LT", null, MessageBoxButtons.OK);
                        return AutofixResult.Success;

                    default:
                        break;
                }

                return AutofixResult.Cancel;
            }
            /// <summary>
            /// Writes the expected value to the 64-bit view and then the 32-bit view, counting each
            /// successful write. The flag is set only when the count is 2. Any exception is
            /// swallowed and the count is returned as it stands. For example, if the 64-bit write
            /// succeeds and opening the 32-bit key throws, the count is 1 and DoFix returns false
            /// with no flag. If both writes succeed but the database write throws, DoFix returns
            /// true without setting the flag.
            /// </summary>
            private bool DoFix()
            {
                int successCount = 0;
                try
                {
                    using (WritableRegKey key = WritableRegKey.Open(KeyPath, Framework.SystemView.SystemDrive64, WritableRegKey.DesiredAccess.AllAccess, false))
                    {
                        RegExpandString regKey = new RegExpandString(ValueName, ExpectedValue);
                        if (key.TrySetValue(regKey))
                        {
                            successCount++;
                        }
                    }

                    using (WritableRegKey key = WritableRegKey.Open(KeyPath, Framework.SystemView.SystemDrive32, WritableRegKey.DesiredAccess.AllAccess, false))
                    {
                        RegExpandString regKey = new RegExpandString(ValueName, ExpectedValue);
                        if (key.TrySetValue(regKey))
                        {
                            successCount++;
                        }
                    }
                    if (successCount == 2)
                    {
                        using (Db db = App.Current.Sdb.OpenDb())
                        {
                            DbVar.Set(db, "Autofix_" + _AutofixId, true, new ObjectName());
                        }
                    }
                }
                catch
                {
                }
                return successCount == 2;
            }
        }
    }
}
