/*
 * Counts how many tray icon entries for Selsarex 360 in the recorded IconStreams value belong to
 * files referenced by running processes. It reports Error when there are two or more. The nested
 * Autofix asks the user, deletes the tray icon stream values, and records a flag in the database
 * that IsCompleted later reads. CanFixNow limits fixing to the Error status.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Ui;
using Alvovio.Help;
using DL = Alvovio.Diag.Framework.DebugLog;
using Win = Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Tables;
using LanguageString = Alvovio.Diag.Framework.LtString;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Diag.Products
{
    public class RHC_N360MultipleTrayIcons : ReporterWithAutofix
    {
        /// <summary>
        /// Per-user key whose IconStreams value holds the cached tray icon entries.
        /// </summary>
        const string KeyPath = @"HKCU\Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\TrayNotify";
        const string ValueName = "IconStreams";
        /// <summary>
        /// Path suffixes matched case-insensitively against the end of each icon entry's key.
        /// </summary>
        static List<string> ProgramNames = new List<string> { @"\N360.exe", @"\ccSvcHst.exe" };

        /// <summary>
        /// Also forms the database flag name "Autofix_N360|RHC_N360MultipleTrayIcons".
        /// </summary>
        const string _AutofixId = "N360|RHC_N360MultipleTrayIcons";

        #region Properties

        public override string ShortName { get { return "N360"; } }

        public override CategoryType Category { get { return CategoryType.Troubleshooting; } }

        public override string Overview { get { return "RHC_N360MultipleTrayIcons_Overview_LT"; } }

        public override string Problem { get { return ""; } }

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb> {
                    NewKb("RHC_N360MultipleTrayIcons_KBTitle_LT", 0, "Check for multiple Selsarex tray icons", @"https://support.example/kb/v73222391") };
            }
        }

        /// <summary>
        /// Error is set only when two or more matching icons are counted, so the fix is offered
        /// only for duplicates.
        /// </summary>
        protected override bool CanFixNow
        {
            get
            {
                // only can fix Error
                return Status == SdRptTbl.StatusType.Error;
            }
        }

        public override string AutofixId
        {
            get
            {
                return _AutofixId;
            }
        }

        #endregion

        #region Ctors

        public RHC_N360MultipleTrayIcons()
        {
            RptTitleList.AddRange(new RptTitle[] {
                                new RptTitle(SdRptTbl.StatusType.Ok, "RHC_N360MultipleTrayIcons_Title_Ok_LT"),
                                new RptTitle(SdRptTbl.StatusType.Error, "RHC_N360MultipleTrayIcons_Title_Error_LT"),
                                new RptTitle(SdRptTbl.StatusType.NotAssigned, "RHC_N360MultipleTrayIcons_Title_LT"),
            });
        }

        #endregion

        #region Methods

        public override SdCmdTbl.Status Run()
        {
            try
            {
                // Looks the value up through Db with the 32-bit view. Any exception is treated
                // like a missing record and reported as not collected.
                var ss = StRegValue.LookupByPath(Db, KeyPath, ValueName, SystemView.Version32);
                ParseValue(ss);
            }
            catch
            {
                ParseValue(null);
            }
            return SdCmdTbl.Status.Completed;
        }

        private void ParseValue(StRegValue value)
        {
            string TestName = "N360MultipleTrayIcons";

            // The checks run in order: no record, value absent, wrong kind, no data, and only then
            // parsing. Absent or non-binary values count as working; no record or no data are
            // milestones.
            if (value == null)
            {
                AddTest(new RptTestSingleCol(TestName, SdRptTbl.StatusType.Milestone, "RHC_N360MultipleTrayIcons_NotCollected_LT"));
            }
            else if (!value.Exists)
            {
                AddTest(new RptTestSingleCol(TestName, SdRptTbl.StatusType.WorkingAsExpected, "RHC_N360MultipleTrayIcons_ValueNotPresent_LT"));
            }
            else if (value.Type != Win.RegValueKind.Binary)
            {
                AddTest(new RptTestSingleCol(TestName, SdRptTbl.StatusType.WorkingAsExpected, "RHC_N360MultipleTrayIcons_ValueNotBinary_LT"));
            }
            else if (value.Data == null)
            {
                AddTest(new RptTestSingleCol(TestName, SdRptTbl.StatusType.Milestone, "RHC_N360MultipleTrayIcons_ValueNoData_LT"));
            }
            else
            {
                var icons = CommonMethods.ParseValueData(value.Data);
                // The cast gives null when the result is not a List.
                var procs = FileInfo.LookupReferenced(Db, ProcessTbl.FileIdFK) as List<FileInfo>;

                int numicons = 0;
                foreach (var icon in icons)
                {
                    // An entry counts only if its text starts with "Selsarex 360", its key ends
                    // with one of the program names, and CheckIconInProcess confirms it against
                    // the process files.
                    if (icon.Value.StartsWith("Selsarex 360"))
                        if (ProgramNames.TrueForAny(name => icon.Key.EndsWith(name, StringComparison.InvariantCultureIgnoreCase)))
                            if (CommonMethods.CheckIconInProcess(icon.Key, procs))
                                numicons++;
                }

                // For example, 0 icons gives WorkingAsExpected, 1 gives Ok, and 3 gives Error with
                // the count 3 formatted into the message.
                switch (numicons)
                {
                    case 0:
                        AddTest(new RptTestSingleCol(TestName, SdRptTbl.StatusType.WorkingAsExpected, "RHC_N360MultipleTrayIcons_0Icons_LT"));
                        break;
                    case 1:
                        AddTest(new RptTestSingleCol(TestName, SdRptTbl.StatusType.Ok, "RHC_N360MultipleTrayIcons_1Icon_LT"));
                        break;
                    default:
                        AddTest(new RptTestSingleCol(TestName, SdRptTbl.StatusType.Error, LanguageString.Format("RHC_N360MultipleTrayIcons_MultipleIcons_LT", numicons)));
                        break;
                }
            }
        }

        #endregion

        public class Autofix : IAutofixHandler
        {
            /// <summary>
            /// True only after DoFix has stored the flag. Any database failure reads as false.
            /// </summary>
            public bool IsCompleted
            {
                get
                {
                    try
                    {
                        using (Framework.Db adb = App.Current.Sdb.OpenDb())
                        {
                            return DbVar.Get<bool>(adb, "Autofix_" + _AutofixId, false);
                        }
                    }
                    catch { }
                    return false;
                }
            }

            /// <summary>
            /// "Fix and reboot now" reports RebootRequired without rebooting here. "Later" fixes,
            /// shows a success message and returns Success. Cancel or any other button returns
            /// Canceled. error_msg is always null.
            /// </summary>
            public AutofixResult Fix(out string error_msg)
            {
                error_msg = null;
                string prompt = LanguageString.Format("AutofixRebootPrompt_LT", "Selsarex 360");
                string btn = LtMessageBox.Show(prompt, null, new[] { "FixRebootNow_LT", "FixRebootLater_LT", "Cancel_LT" });
                switch (btn)
                {
                    case "FixRebootNow_LT":
                        DoFix();
                        return AutofixResult.RebootRequired;

                    case "FixRebootLater_LT":
                        DoFix();
                        LtMessageBox.Show("TrayIconAutofixSucceeded_LT", null, MessageBoxButtons.OK);
                        return AutofixResult.Success;

                    default:
                        break;
                }
                return AutofixResult.Canceled;
            }

            private void DoFix()
            {
                // Opens the same key and 32-bit view the scan reads from, with full permissions.
                using (var key = Win.WritableRegKey.Open(KeyPath, SystemView.Version32, Win.WritableRegKey.DesiredAccess.AllPermissions, false))
                {
                    // best to delete the whole value
                    key.TryDeleteValue(ValueName);
                    // The companion PastIconsStream value is removed too. TryDeleteValue is used
                    // so an already missing value does not stop the fix.
                    key.TryDeleteValue("PastIconsStream");
                }

                // record autofix
                try
                {
                    // Failures here are ignored, so the registry fix can succeed while IsCompleted
                    // still reads false.
                    using (Framework.Db adb = App.Current.Sdb.OpenDb())
                    {
                        DbVar.Set<bool>(adb, "Autofix_" + _AutofixId, true, new ObjectName());
                    }
                }
                catch { }
            }
        } // class Autofix
    }
}
