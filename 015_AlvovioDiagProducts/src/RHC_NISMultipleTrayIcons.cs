/*
 * Detects when more than one matching tray icon belongs to a running process, and offers an
 * autofix that clears the current user's stored tray icon data. Run reads the IconStreams value
 * from the collected 64-bit registry view in Db and hands it to ParseValue, which records exactly
 * one test: NotCollected, NotApplicable, Ok or Error. An Error status enables CanFixNow. The
 * nested Autofix class prompts the user, deletes IconStreams and PastIconsStream from the live
 * registry, and writes a completion flag to a database variable that IsCompleted reads back.
 * KeyPath, ValueName and _AutofixId are shared by the reporter and the Autofix class.
 */
using System.Collections.Generic;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Database;
using Alvovio.Help;
using Alvovio.Diag.Ui;
using System.Windows.Forms;

namespace Alvovio.Diag.Products
{
    public class RHC_NISMultipleTrayIcons : ReporterWithAutofix
    {
        /// <summary>
        /// Run reads this path from the collected data in Db, while Autofix.DoFix opens the same
        /// path in the live registry.
        /// </summary>
        private const string KeyPath = @"HKCU\Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\TrayNotify";
        private const string ValueName = "IconStreams";
        /// <summary>
        /// Returned by AutofixId and also prefixed with "Autofix_" to name the database flag,
        /// giving "Autofix_NIS|RHC_NISMultipleTrayIcons".
        /// </summary>
        private const string _AutofixId = "NIS|RHC_NISMultipleTrayIcons";

        public override string ShortName
        {
            get { return "NIS"; }
        }

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Installation; }
        }

        public override string Overview
        {
            get { return "RHC_NISMultipleTrayIcons_Overview_LT"; }
        }

        public override string Problem
        {
            get { return ""; }
        }

        /// <summary>
        /// An icon's key must end with one of these names, compared case-insensitively. For
        /// example, a key ending in "\nis.exe" matches "\NIS.exe".
        /// </summary>
        static List<string> ProgramNames = new List<string>()
        {
            @"\NIS.exe",
            @"\ccSvcHst.exe"
        };

        public override List<RptKb> RptKbList
        {
            get
            {
                return new List<RptKb>()
                {
                   NewKb("RHC_NISMultipleTrayIcons_KBTitle_LT", 0, "Check for multiple Selsarex tray icons","https://support.example/sp/en/us/home/current/solutions/v73222391_EndUserProfile_en_us")
                };
            }
        }

        /// <summary>
        /// ParseValue adds an Error test only when two or more active icons are counted, so the fix
        /// is offered only in that case.
        /// </summary>
        protected override bool CanFixNow
        {
            get { return (Status == SdRptTbl.StatusType.Error); }
        }
        public override string AutofixId
        {
            get { return _AutofixId; }
        }

        /// <summary>
        /// No Warning title is registered because ParseValue never records a Warning test.
        /// </summary>
        public RHC_NISMultipleTrayIcons()
        {
            RptTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.Ok,       "RHC_NISMultipleTrayIcons_Title_Ok_LT"),
                new RptTitle(SdRptTbl.StatusType.Error,    "RHC_NISMultipleTrayIcons_Title_Error_LT"),
                new RptTitle(SdRptTbl.StatusType.Unknown,  "RHC_NISMultipleTrayIcons_Title_LT")
            });
        }

        /// <summary>
        /// An exception from the lookup is handled like a missing result: ParseValue(null) records
        /// NotCollected.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            try
            {
                var value = StRegValue.LookupByPath(Db, KeyPath, ValueName, Framework.SystemView.SystemDrive64);
                ParseValue(value);
            }
            catch
            {
                ParseValue(null);
            }

            return SdCmdTbl.Status.Completed;
        }
        /// <summary>
        /// The guards run in a fixed order and each one returns after adding its test. A null
        /// lookup gives NotCollected, a missing value or a non-binary value gives NotApplicable,
        /// and missing data gives NotCollected. Only binary data reaches the counting step.
        /// </summary>
        private void ParseValue(StRegValue value)
        {
            string name = "NISMultipleTrayIcons";
            if (value == null)
            {
                AddTest(new RptTestSingleCol(name, SdRptTbl.StatusType.NotCollected, "RHC_NISMultipleTrayIcons_NotCollected_LT"));
                return;
            }
            if (!value.Exists)
            {
                AddTest(new RptTestSingleCol(name, SdRptTbl.StatusType.NotApplicable, "RHC_NISMultipleTrayIcons_ValueNotPresent_LT"));
                return;
            }
            if (value.Type != RegValueKind.Binary)
            {
                AddTest(new RptTestSingleCol(name, SdRptTbl.StatusType.NotApplicable, "RHC_NISMultipleTrayIcons_ValueNotBinary_LT"));
                return;
            }
            if (value.Data == null)
            {
                AddTest(new RptTestSingleCol(name, SdRptTbl.StatusType.NotCollected, "RHC_NISMultipleTrayIcons_ValueNoData_LT"));
                return;
            }

            // Each parsed pair is matched on both sides: the key against ProgramNames and the
            // value against the text prefix below. processList supplies the files referenced from
            // the process table, for the running check.
            var iconList = CommonMethods.ParseValueData(value.Data);
            var processList = FileInfo.LookupReferenced(Db, ProcessTbl.FileIdFK, null) as List<FileInfo>;

            int activeIcons = 0;
            // An icon counts only when all three conditions hold: its value starts with the fixed
            // prefix (a case-sensitive StartsWith), its key ends with a listed program name, and
            // CheckIconInProcess finds it in processList. For example, two matching NIS.exe
            // entries that are both found running give a count of 2.
            foreach (KeyValuePair<string, string> icon in iconList)
            {
                if (icon.Value.StartsWith("Selsarex Internet Security") && ProgramNames.TrueForAny((programName) => { return icon.Key.EndsWith(programName, System.StringComparison.InvariantCultureIgnoreCase); }))
                {
                    if (CommonMethods.CheckIconInProcess(icon.Key, processList))
                    {
                        activeIcons++;
                    }
                }
            }

            // A count of 0 means nothing applies, 1 is the expected state, and 2 or more is an
            // Error whose message includes the count.
            switch (activeIcons)
            {
                case 0:
                    AddTest(new RptTestSingleCol(name, SdRptTbl.StatusType.NotApplicable, "RHC_NISMultipleTrayIcons_0Icons_LT"));
                    break;

                case 1:
                    AddTest(new RptTestSingleCol(name, SdRptTbl.StatusType.Ok, "RHC_NISMultipleTrayIcons_1Icon_LT"));
                    break;

                default:
                    AddTest(new RptTestSingleCol(name, SdRptTbl.StatusType.Error, LtString.Format("RHC_NISMultipleTrayIcons_MultipleIcons_LT", activeIcons)));
                    break;
            }
        }
        public class Autofix : IAutofixHandler
        {
            /// <summary>
            /// Any failure opening the database or reading the flag yields false, so the fix is
            /// then treated as not done.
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
            /// The three-button prompt drives the result. "Reboot now" runs DoFix and returns
            /// SuccessRebootRequired. "Reboot later" runs DoFix, shows a confirmation and returns
            /// Success. Any other answer returns Cancel without touching the registry. error_msg is
            /// always null here.
            /// </summary>
            public AutofixResult Fix(out string error_msg)
            {
                error_msg = null;

                string msg = LtString.Format("AutofixRebootPrompt_LT", "Selsarex Internet Security");

                string rsp = LtMessageBox.Show(msg, null, new string[] { "FixRebootNow_LT", "FixRebootLater_LT", "Cancel_LT" });

                switch (rsp)
                {
                    case "FixRebootNow_LT":
                        DoFix();
                        return AutofixResult.SuccessRebootRequired;

                    case "FixRebootLater_LT":
                        DoFix();
                        LtMessageBox.Show("TrayIconAutofixSucceeded_LT",  null, MessageBoxButtons.OK);
                        return AutofixResult.Success;

                    default:
                        break;
                }

                return AutofixResult.Cancel;
            }
            /// <summary>
            /// Both values are removed with TryDeleteValue. An exception from opening the key is
            /// not caught here, so it leaves Fix before the flag is written.
            /// </summary>
            private void DoFix()
            {
                using (WritableRegKey key = WritableRegKey.Open(KeyPath, Framework.SystemView.SystemDrive64, WritableRegKey.DesiredAccess.AllAccess, false))
                {
                    key.TryDeleteValue(ValueName);
                    key.TryDeleteValue("PastIconsStream");
                }

                // Errors while writing the flag are swallowed. In that case IsCompleted keeps
                // returning false even though the values were deleted.
                try
                {
                    using (Db db = App.Current.Sdb.OpenDb())
                    {
                        DbVar.Set(db, "Autofix_" + _AutofixId, true, new ObjectName());
                    }
                }
                catch
                {
                }
            }
        }
    }
}
