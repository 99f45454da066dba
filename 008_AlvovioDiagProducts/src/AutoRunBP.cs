/*
 * Runs the AutoRun best-practice check and offers an immediate fix. Run builds three sub-tests,
 * each given this reporter, and runs them in turn: the hotfix check, the registry policy check,
 * then the AutoPlay check, which receives the registry check so it can read its outcome. The
 * nested AutoFix writes the two HKLM Explorer policy values that switch autorun off by drive and
 * by drive type. It records success both in its own field and in a database variable that
 * IsCompleted reads back.
 */
using System.Collections.Generic;
using System.Linq;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Database;
using Alvovio.Diag.Reporting;
using AutofixResult = Alvovio.Diag.Reporting.AutofixResult;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Ui;
using Alvovio.Diag.Framework.Win;


namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Best practice: Protect against threats using AutoRun
    /// </summary>
    public class AutoRunBP : ReporterWithAutofix
    {
        public override string          ShortName           {get {return "EPClient";}}
        public override ProdScan.CategoryType Category     {get {return ProdScan.CategoryType.SecurityBp;}}
        public override string          Overview            {get {return "AutoRunBPOverview_LT";}}
        public override string          Problem             {get {return string.Empty;}}
        public override string          TitleForReporting   {get {return "How to prevent viruses from using Autorun to spread.";}}
        public override string          AutofixId           {get {return "EPClient|DisableAutoRun";}}

        protected override bool CanFixNow
        {
            // A fix is offered only when the status is Warning or Error, not for Ok or NoData.
            get { return Status == SdRptTbl.StatusType.Warning || Status == SdRptTbl.StatusType.Error; }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                // A new list is built on each read, so every caller gets its own list.
                List<RptKb> ret_val = new List<RptKb>();

                ret_val.Add(NewKb("AutoRunBPKbTitle_LT", 0, "Disable AutoRuns Best Practice", "TECH104447"));

                return ret_val;
            }
        }
        public AutoRunBP()
        {
            RptTitleList.AddRange
                (
                new RptTitle[]
                    {
                    new RptTitle(SdRptTbl.StatusType.Ok,      "AutoRunBPTitle_Ok_LT"),
                    new RptTitle(SdRptTbl.StatusType.Error,   "AutoRunBPTitle_Error_LT"),
                    new RptTitle(SdRptTbl.StatusType.Warning, "AutoRunBPTitle_Warning_LT"),
                    new RptTitle(SdRptTbl.StatusType.NoData,  "AutoRunBPTitle_NoData_LT")
                    }
                );
        }
        
        public override string Title
        {
            // A Warning status is shown under the Error title; every other status falls back to
            // base.Title.
            get { return Status == SdRptTbl.StatusType.Warning ? "AutoRunBPTitle_Error_LT" : base.Title; }
        }


        public override SdCmdTbl.Status Run()
        {
            AutoRunHotFixes             patch       = new AutoRunHotFixes(this);
            AutoRunRegistryConfig       reg         = new AutoRunRegistryConfig(this);
            AutoRunAutoPlayConfig       autoplay    = new AutoRunAutoPlayConfig(this);

            patch.RunTest();
            // CheckConfig and WriteTest run before the AutoPlay check, because that check reads
            // reg.IsAutoRunDisabled.
            reg.CheckConfig();
            reg.WriteTest();
            autoplay.RunTest(reg);

            // Only the hotfix and registry sub-tests decide the scan result, so a NoData AutoPlay
            // status still lets the scan continue.
            if (patch.Status == SdRptTbl.StatusType.NoData || reg.Status == SdRptTbl.StatusType.NoData)
            {
                return SdCmdTbl.Status.ErrorScan;
            }
            else
            {
                return SdCmdTbl.Status.ContinueScan;
            }
        }

        public class AutoFix : IAutofixHandlerImmediate
        {
            /// <summary>
            /// Set once this instance has written a value; IsCompleted also checks the persisted
            /// flag, so a fix done through another instance counts too.
            /// </summary>
            private bool _Completed;
            private bool _SuppressConfirm;

            public AutoFix(bool suppressConfirmation = true)
            {
                // The default of true skips the confirmation box in DoFix.
                _SuppressConfirm = suppressConfirmation;
            }

            public bool IsCompleted
            {
                get
                {
                    try
                    {
                        using (Db db = App.Current.Sdb.OpenDb())
                        {
                            return _Completed || DbVar.Get(db, "Autofix_DisableAutoRun", false);
                        }
                    }
                    catch
                    {
                        // If the database cannot be opened or read, only this instance's flag
                        // decides.
                        return _Completed;
                    }
                }
            }
            public AutofixResult Fix(out string error_msg)
            {
                AutofixResult ret_val = DoFix(out error_msg);
                // Only the error paths set error_msg, so cancel and success show nothing here;
                // success shows its own box inside DoFix.
                if (error_msg != null)
                    LtMessageBox.Show(error_msg);
                return ret_val;
            }
            private AutofixResult DoFix(out string error_msg)
            {
                error_msg = null;
                if (_SuppressConfirm == false)
                {
                    string  response = LtMessageBox.Show("AutofixAutoRun_Confirm_LT", UiNames.ThisApp, "DisableAutoRun_LT", "Cancel_LT");

                    // Any answer other than the DisableAutoRun_LT button, such as Cancel or
                    // closing the box, cancels without touching the registry.
                    if (response != "DisableAutoRun_LT")
                        return new AutofixResult().Canceled();
                }
                //HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\Explorer
                WritableRegKey autorun;
                RegPath key_path = new RegPath(@"HKLM\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer");
                // The key is opened in the native registry view with set-value access only; if it
                // cannot be opened, the result is an error with CantOpenKey_LT.
                if (WritableRegKey.TryOpen(key_path, SystemView.Native, WritableRegKey.DesiredAccess.SetValue, out autorun))
                {
                    //NoDriveAutoRun    REG_DWORD; data: 0x3ffffff (67108863)
                    //NoDriveTypeAutoRun    REG_DWORD; data: ff (255)
                    bool    set_drives      = autorun.TrySetValue("NoDriveAutoRun", 0x3ffffffu);
                    // 0x3ffffff sets the low 26 bits, the same mask AutoRunDrives requires; 255
                    // sets all eight drive-type bits.
                    bool    set_drive_types = autorun.TrySetValue("NoDriveTypeAutoRun", 255u);

                    // One successful write is enough to count as success, mark completion and
                    // persist the flag.
                    if (set_drives || set_drive_types)
                    {
                        _Completed = true;
                        using (Db db = App.Current.Sdb.OpenDb())
                        {
                            // Persisting the flag lets IsCompleted report true for later AutoFix
                            // instances as well.
                            DbVar.Set(db, "Autofix_DisableAutoRun", true);
                        }
                        LtMessageBox.Show("AutofixAutoRun_Succeeded_LT");
                        return new AutofixResult().Succeeded();
                    }
                    else
                    {
                        // Reached only when neither value could be written.
                        error_msg = "AutofixAutoRun_CantSetValue_LT";
                        return new AutofixResult().Error();
                    }
                }
                else
                {
                    error_msg = "AutofixAutoRun_CantOpenKey_LT";
                    return new AutofixResult().Error();
                }
            }
        }
    }
}
