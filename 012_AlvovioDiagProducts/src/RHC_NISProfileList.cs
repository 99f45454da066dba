/*
 * Checks that the Public entry under the ProfileList registry key holds %SystemDrive%\Users\Public
 * in both the 64-bit and 32-bit registry views, and offers an immediate autofix that rewrites it.
 * Run reads the value for each view from the scan database, treats XP and Win32O systems as not
 * applicable, and adds tests whose status selects a title from RptTitleList. CanFixNow offers the
 * autofix only after an Error or Warning status. The nested Autofix class asks the user about
 * rebooting, writes the value into both registry views, and records a database flag that
 * IsCompleted reads back.
 */
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Products;
using Alvovio.Diag.Reporting;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

using AutofixResult = Alvovio.Diag.Reporting.AutofixResult;
namespace Alvovio.Diag.Products
{
    public class RHC_NISProfileList : ReporterWithAutofix
    {
        /// <summary>
        /// The same path is read in both the X64 and X86 views by Run and written in both views by
        /// DoFix.
        /// </summary>
        private const string KeyPath = @"HKLM\Software\Microsoft\Windows NT\CurrentVersion\ProfileList";

        private const string ValueName = "Public";

        private const string ExpectedValue = @"%SystemDrive%\Users\Public";

        public override CategoryType Category
        {
            get
            {
                return CategoryType.ROOTKIT;
            }
        }
        public override string Overview
        {
            get
            {
                // The overview text is formatted with the scanned product's display name rather
                // than its short name.
                return LtString.Format("RHC_NISProfileList_Overview_LT", ForProductDisplayName);
            }
        }

        private string ForProductDisplayName
        {
            get
            {
                // The plugin's Name is used only when ForProduct maps to a ProductWrite plugin; no
                // plugin, or any other plugin type, falls back to the raw ForProduct string.
                var isPlugin = Framework.App.Current.ProductPlugins.TryGetValue(this.ForProduct, out var prodPlugin);
                if (!isPlugin || (!(prodPlugin is ProductWrite)))
                {
                    return ForProduct;
                }

                var prodWrite = prodPlugin as ProductWrite;
                return prodWrite.Name;
            }
        }
        public override string Problem { get { return string.Empty; } }
        public override List<RptKb> RptKbList { get { return new List<RptKb>(); } }
        protected override Boolean AddNameToSource { get { return true; } }
        public override string ShortName { get { return base.ForProduct; } }

        public override void InitReport()
        {
            // XP, 32-bit or 64-bit, marks the report as unable to run before base initialization;
            // Run repeats this test and also treats Win32O as not applicable.
            if (EPMPProductWrite.InstalledOS.OsType == Framework.SdOs.OsType.WXP64Bit
               || EPMPProductWrite.InstalledOS.OsType == Framework.SdOs.OsType.WXP32Bit)
            {
                this.CanRun = false;
            }
            
            base.InitReport();
        }

        protected override bool CanFixNow
        {
            // Ok, NotInstalled and NotApplicable results leave the autofix unavailable.
            get { return this.Status == Tables.SdRptTbl.StatusType.Error || this.Status == Tables.SdRptTbl.StatusType.Warning; }
        }

        // the fix is this product's (EPMP's LookupFix), found under the scanned product's short name
        public override string AutofixId { get { return ForProduct + "|RHC_NISProfileList";  } }


        /// <summary>
        /// Forms the database flag name "Autofix_NIS|RHC_NISProfileList" read by IsCompleted
        /// and set by DoFix, so changing it hides earlier completed fixes.
        /// </summary>
        private const string _AutofixId = "NIS|RHC_NISProfileList";

        public RHC_NISProfileList()
        {
            CheckForDuplicateCmd = false;
            this.RptTitleList.AddRange(new RptTitle[] {
               new RptTitle(Tables.SdRptTbl.StatusType.Ok, "RHC_NISProfileList_Title_Ok_LT"),
               new RptTitle(Tables.SdRptTbl.StatusType.Warning, "RHC_NISProfileList_Title_Warning_LT"),
               new RptTitle(Tables.SdRptTbl.StatusType.Error, "RHC_NISProfileList_Title_Error_LT"),
            });

        }

        public override Tables.SdCmdTbl.Status Run()
        {

            // The report name is rebuilt on every run, so ForProduct "NIS" gives
            // "PublicProfile_NIS".
            base.Name = "PublicProfile_" + this.ForProduct;

            if (EPMPProductWrite.InstalledOS.OsType == Framework.SdOs.OsType.WXP64Bit
                || EPMPProductWrite.InstalledOS.OsType == Framework.SdOs.OsType.WXP32Bit
                || EPMPProductWrite.InstalledOS.OsType == Framework.SdOs.OsType.Win32O)
            {
                // Returns Succeeded without adding any test, so NotApplicable is the whole result.
                base.Status = SdRptTbl.StatusType.NotApplicable;
                return SdCmdTbl.Status.Succeeded;
            }

            StRegValue valueX64 = null;
            StRegValue valueX86 = null;

         
            // Each view is looked up in its own try block, so an exception in one lookup is
            // reported to the database and leaves only that view's value null.
            try
            {
                valueX64 = StRegValue.LookupByPath(base.Db, KeyPath, ValueName, SystemView.X64);
            }
            catch (System.Exception e)
            {
                e.ReportToAlvovio(this.Db);
            }

            try
            {
                valueX86 = StRegValue.LookupByPath(base.Db, KeyPath, ValueName, SystemView.X86);
            }
            catch (System.Exception e)
            {
                e.ReportToAlvovio(this.Db);
            }
           
            // A null from either view, whether the lookup threw or found nothing, is reported as
            // NotInstalled (no data) rather than as an error.
            if (valueX64 == null || valueX86 == null)
            {
                AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.NotInstalled, "RHC_NISProfileList_NoData_LT"));
            }
            else if (valueX64.IsPresent() && valueX86.IsPresent())
            {
                // The type test is separate from the value chain below, so one run can add both a
                // type Error and an Error, Warning or Ok value test.
                if (IsIncorrectType(valueX64) || IsIncorrectType(valueX86))
                {
                    AddTest(new RptTestSingleCol("NisProfileListValueType", SdRptTbl.StatusType.Error, "RHC_NISProfileList_IncorrectValueType_LT"));
                }

                // An empty value in either view is an Error, and the comparisons below run only
                // when both values are non-empty.
                if (String.IsNullOrEmpty(valueX64.Value) || String.IsNullOrEmpty(valueX86.Value))
                {
                    AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Error, "RHC_NISProfileList_ValueEmpty_LT"));
                }
                else if (!valueX64.Value.Equals(ExpectedValue, StringComparison.OrdinalIgnoreCase))
                {
                    // The X64 view is compared first, so when both views differ only the X64 value
                    // appears in the Warning. Example: X64 holds C:\Users\Public, which is not the
                    // unexpanded %SystemDrive% text, so a Warning names that literal path.
                    AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Warning, Framework.LtString.Format("RHC_NISProfileList_ValueDifferent_LT", valueX64.Value)));
                }
                else if (!valueX86.Value.Equals(ExpectedValue, StringComparison.OrdinalIgnoreCase))
                {
                    AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Warning, Framework.LtString.Format("RHC_NISProfileList_ValueDifferent_LT", valueX86.Value)));
                }
                else
                {
                    // Reached only when both views equal ExpectedValue, ignoring case.
                    AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Ok, "RHC_NISProfileList_ValueFound_LT"));
                }
            }

            else
            {
                // Reached when both lookups returned objects but at least one reports the value as
                // not present.
                AddTest(new RptTestSingleCol("NisProfileList", SdRptTbl.StatusType.Error, "RHC_NISProfileList_ValueNotFound_LT"));
            }

            return SdCmdTbl.Status.Succeeded;
        }

        /// <summary>
        /// Accepts REG_EXPAND_SZ with any content, and REG_SZ only when it has no '%'. For example,
        /// REG_SZ "%SystemDrive%\Users\Public" is incorrect because Windows does not expand
        /// variables in a plain string, and any other kind, such as REG_DWORD, is also incorrect.
        /// </summary>
        private static bool IsIncorrectType(StRegValue value)
        {
            if (value.Type == RegValueKind.REG_EXPAND_SZ)
            {
                return false;
            }

            if (value.Type == RegValueKind.REG_SZ && !value.Value.Contains("%"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Uses only the outer class's constants and keeps no state from a report instance.
        /// </summary>
        public class Autofix : Alvovio.Help.IAutofixHandlerImmediate
        {
            public bool IsCompleted
            {
                get
                {
                    try
                    {
                        // A new database is opened on every read, and any exception while opening
                        // or reading counts as not completed.
                        using (var db = App.Current.Sdb.OpenDb())
                        {
                            return DbVar.Get(db, "Autofix_" + _AutofixId, false);
                        }
                    }
                    catch
                    {
                        return false;
                    }
                }
                
            }

            public Reporting.AutofixResult Fix(out string error_msg)
            {
                error_msg = null;

                // The key of the chosen button comes back as the answer; any other result,
                // including Cancel, falls to the default branch and cancels without touching the
                // registry.
                var answer = Ui.LtMessageBox.Show("AutofixProfileListRebootPrompt_LT", null, new string[] { "FixRebootNow_LT", "FixRebootLater_LT", "Cancel_LT" });

                switch(answer)
                {
                    case "FixRebootNow_LT":
                        if (!DoFix())
                        {
                            // Both reboot choices handle a failed DoFix the same way: an error
                            // box, then an Error result.
                            Ui.LtMessageBox.Show("FixError_LT", null);
                            return new AutofixResult().Error();
                        }
                        // The reboot-now path returns here and skips the success message shown on
                        // the reboot-later path.
                        return new AutofixResult().SucceededReboot(true);

                    case "FixRebootLater_LT":
                        if (!DoFix())
                        {
                            Ui.LtMessageBox.Show("FixError_LT", null);
                            return new AutofixResult().Error();
                        }
                        break;

                    default:
                        return new AutofixResult().Canceled();
                }

                // Only the reboot-later path reaches this point.
                Ui.LtMessageBox.Show("ProfileListAutofixSucceeded_LT", null);
                return new AutofixResult().Succeeded();
                
            }

            /// <summary>
            /// Returns true only when both views were written, and only then sets the database
            /// flag, so a partial write leaves IsCompleted false.
            /// </summary>
            private bool DoFix()
            {
                // Create registry key with expected values if it was not found
                var success = 0;

                try
                {

                    // The value is rewritten even if it already matches. An exception in either
                    // view is swallowed by the catch below, which leaves success below 2.
                    using (var x64Key = WritableRegKey.Open(KeyPath, SystemView.X64, WritableRegKey.DesiredAccess.KEY_ALL_ACCESS, false))
                    {
                        // A new expandable-string value with the same name and ExpectedValue is
                        // built for each view.
                        var value = new RegExpandString(ValueName, ExpectedValue);
                        if (x64Key.TrySetValue(value))
                        {
                            success++;
                        }
                    }

                    using (var x86Key = WritableRegKey.Open(KeyPath, SystemView.X86, WritableRegKey.DesiredAccess.KEY_ALL_ACCESS, false))
                    {
                        var value = new RegExpandString(ValueName, ExpectedValue);
                        if (x86Key.TrySetValue(value))
                        {
                            success++;
                        }
                    }


                    // Example: the X64 write succeeds and the X86 write fails, so success is 1, no
                    // flag is written, DoFix returns false, and Fix returns Error.
                    if (success == 2)
                    {
                        using (var db = App.Current.Sdb.OpenDb())
                        {
                            DbVar.Set(db, "Autofix_" + _AutofixId, true);
                        }
                    }


                }
                catch { }

                // Return true if value was set in both views
                return success == 2;
                
            }
        }
    }

   
}
