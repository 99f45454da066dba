/*
 * Looks up the UAC-related values under the machine Policies\System registry key through Db and
 * turns each one into a report row for an installation-readiness report. Run is the entry point.
 * On Windows 2000 it adds a single not-available row and stops. Otherwise it calls ten private
 * checks in a fixed order. Each check reads one value, adds its own row through the inherited
 * AddTest, and returns a status. Run combines those statuses into the command status and adds
 * extra titles to the inherited RptTitleList. Every row shares the RptGuid identifier.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Products {
    /// <summary>
    /// Reporter whose overridden properties supply fixed metadata: category IS, an Overview
    /// resource key, an empty Problem, and a TitleForReporting that is literal English text rather
    /// than a resource key.
    /// </summary>
    public class RPI_UACStatus : GenericReporter {
        /// <summary>
        /// Every row this reporter adds, from whichever check, uses this same identifier.
        /// </summary>
        private string RptGuid = "IsUACEnabled";
        /// <summary>
        /// Resource key for the row that a check's catch block adds after an exception.
        /// </summary>
        private const string RptInternalError = "RHC_UACEnabled_InternalError_LT";
        /// <summary>
        /// Resource key for the row added when a value lookup returns null, or when the value
        /// exists but is not present.
        /// </summary>
        private const string RPI_UACStatus_NoData = "MsftOs_RPI_UACStatus_NoData_LT";

        /// <summary>
        /// The path includes the hive prefix. All ten lookups use this one key and
        /// SystemView.Default, and differ only in the value name.
        /// </summary>
        private const string HKLMPolicySystemKey = "HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Policies\\System";
        /// <summary>
        /// Each value name below is read by exactly one check method.
        /// </summary>
        private const string RV_EnableLUA = "EnableLUA";
        private const string RV_EnableInstallerDetection = "EnableInstallerDetection";
        private const string RV_PromptBehaviorAdmin = "ConsentPromptBehaviorAdmin";
        private const string RV_PromptBehaviorUser = "ConsentPromptBehaviorUser";
        private const string RV_FilterAdminToken = "FilterAdministratorToken";
        private const string RV_EnableUIADesktopToggle = "EnableUIADesktopToggle";
        private const string RV_ValidateAdminCodeSignatures = "ValidateAdminCodeSignatures";
        private const string RV_EnableSecureUIAPaths = "EnableSecureUIAPaths";
        private const string RV_PromptOnSecureDesktop = "PromptOnSecureDesktop";
        private const string RV_EnableVirtualization = "EnableVirtualization";


        //Abstract properties
        public override Alvovio.Diag.Database.ProdScan.CategoryType Category {
            get { return Alvovio.Diag.Database.ProdScan.CategoryType.IS; }
        }

        public override string Overview {
            get { return "MsftOs_RPI_UACStatus_Overview_LT"; }
        }

        public override string Problem {
            get { return string.Empty; }
        }

        protected override string ReportName {
            get { return "RPI_UACStatus"; }
        }

        public override string TitleForReporting {
            get { return "Check if User Account Control (UAC) may impact installation"; }
        }


        public RPI_UACStatus()
            : base() {
            // Titles are chosen by report status. The info and ok statuses share the TitleOk key,
            // and the all entry holds the general title. Run may append warning titles to this
            // list later.
            RptTitleList.AddRange(new RptTitle[] 
			{
				new RptTitle(SdRptTbl.StatusType.info, "MsftOs_RPI_UACStatus_TitleOk_LT"),
				new RptTitle(SdRptTbl.StatusType.unknown, "MsftOs_RPI_UACStatus_TitleUnknown_LT"),
				new RptTitle(SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_TitleOk_LT"),
				new RptTitle(SdRptTbl.StatusType.all, "MsftOs_RPI_UACStatus_Title_LT")
			});
        }

        public override SdCmdTbl.Status Run() {
            // The KB entry is added before the Windows 2000 test, so it is in the report on both
            // paths.
            AddKb("MsftOs_RPI_UACStatus_KBTitle_LT", 0, "MsftOs_RPI_UACStatus_KBPurpose_LT", "MsftOs_RPI_UACStatus_KBURL_LT");
            //If the OS type is Windows 2000, terminate the report.  
            if (DbVarClass<SdSystem>.Lookup(Db, App.Current.ExecutionDir).OsType == SdOs.OsType.windows2000_x86) {
                // Windows 2000 path: Status is set to ok, a single NotAvailable row is added, and
                // normal is returned without reading any registry value.
                Status = SdRptTbl.StatusType.ok;
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_IsUACEnabled_NotAvailable_LT"));
                return SdCmdTbl.Status.normal;
            }

            // result starts at info and can only move to unknown. Any non-info status from any
            // check flips it, including unknown, error, or IsUACEnabled's warning. There is no
            // early exit, so every check still runs and adds its row after an earlier one fails.
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;
            SdRptTbl.StatusType uacState = SdRptTbl.StatusType.info;
            // The EnableLUA outcome is kept apart from result because the two title decisions
            // below depend on that check alone.
            uacState = IsUACEnabled();
            if (uacState != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            // The nine checks after IsUACEnabled return info whenever they find a value, even when
            // the row they add is a warning. So only a missing value or an exception reaches these
            // tests as non-info.
            if (UACInstallDetection() != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            if (ConsentPromptBehaviorAdmin() != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            if (ConsentPromptBehaviorUser() != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            if (FilterAdminToken() != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            if (EnableUIADesktopToggle() != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            if (EnableSecureUIAPaths() != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            if (PromptOnSecureDesktop() != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            if (EnableVirtualization() != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            if (ValidateAdminCodeSig() != SdRptTbl.StatusType.info) {
                result = SdRptTbl.StatusType.unknown;
            }

            // Status is the inherited report status. The FalseWarn title is added when that status
            // is anything other than info while EnableLUA was found and was not 1.
            if (Status != SdRptTbl.StatusType.info && uacState == SdRptTbl.StatusType.info) {
                RptTitleList.Add(new RptTitle(SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_IsUACEnabled_FalseWarn_LT"));
            }

            // uacState is warning only when EnableLUA is 1, so this title marks UAC as enabled.
            if (uacState == SdRptTbl.StatusType.warning) {
                RptTitleList.Add(new RptTitle(SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_TitleWarning_LT"));
            }

            // Example: EnableLUA is 1 and every other value is found. uacState is warning, so
            // result becomes unknown, the TitleWarning title is added, and warning is returned. If
            // EnableLUA is 0 and only ConsentPromptBehaviorUser is missing, that check's unknown
            // status also leads to warning.
            if (result != SdRptTbl.StatusType.unknown)
                return SdCmdTbl.Status.normal;
            else
                return SdCmdTbl.Status.warning;
        }

        /// <summary>
        /// Unlike the other checks, this one returns warning rather than info when the value is 1.
        /// Any other integer, such as 0 or 2, gives info. The single AddTest sits after the
        /// try/catch, so every path adds exactly one row with the matching status and key.
        /// </summary>
        private SdRptTbl.StatusType IsUACEnabled() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;
            string resultGuid = string.Empty;

            try {
                // A null lookup result is how an absent value shows up here; there is no IsPresent
                // test in this check.
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_EnableLUA, SystemView.Default);
                if (regValue == null) {
                    result = SdRptTbl.StatusType.unknown;
                    resultGuid = RPI_UACStatus_NoData;
                }
                else if (regValue.IntValue == 1) {
                    result = SdRptTbl.StatusType.warning;
                    resultGuid = "MsftOs_RPI_UACStatus_IsUACEnabled_True_LT";
                }
                else {
                    result = SdRptTbl.StatusType.info;
                    resultGuid = "MsftOs_RPI_UACStatus_IsUACEnabled_False_LT";
                }
            }
            catch (Exception ex) {
                result = SdRptTbl.StatusType.error;
                resultGuid = RptInternalError;
                // The exception is passed to ReportToAlvovio and the check still returns error, so
                // Run carries on with the remaining checks.
                ex.ReportToAlvovio(Db);
            }
            AddTest(new RptTestSingleCol(RptGuid, result, resultGuid));

            return result;
        }

        /// <summary>
        /// Three outcomes: a null lookup, a present value, or a value that exists but is not
        /// present. A present value gives an ok row that reads On for 1 and Off for anything else,
        /// and the check returns info. Both absent cases return unknown and get the NoData row
        /// below.
        /// </summary>
        private SdRptTbl.StatusType UACInstallDetection() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;

            try {
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_EnableInstallerDetection, SystemView.Default);
                if (regValue == null) {
                    result = SdRptTbl.StatusType.unknown; //no reg value set. Return unknown
                }
                else if (regValue.IsPresent()) {
                    if (regValue.IntValue == 1)
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_InstallDetection_On_LT"));
                    else
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_InstallDetection_Off_LT"));
                }
                else {
                    result = SdRptTbl.StatusType.unknown;
                }
            }
            catch (Exception ex) {
                // In the catch, the status is error and the internal-error row is added here. The
                // trailing NoData test then does not fire, so an exception still yields one row.
                result = SdRptTbl.StatusType.error;
                ex.ReportToAlvovio(Db);
                AddTest(new RptTestSingleCol(RptGuid, result, RptInternalError));
            }

            // Both the null and not-present branches rely on this shared step to add their row,
            // since they add nothing themselves.
            if (result == SdRptTbl.StatusType.unknown)
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.unknown, RPI_UACStatus_NoData));

            return result;
        }

        /// <summary>
        /// Values 0 through 4 add a warning row and 5 adds an ok row; the check returns info in all
        /// these cases. A value outside 0–5, for example 6, matches no test, so it adds no row and
        /// still returns info.
        /// </summary>
        private SdRptTbl.StatusType ConsentPromptBehaviorAdmin() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;
            try {
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_PromptBehaviorAdmin, SystemView.Default);
                if (regValue == null) {
                    result = SdRptTbl.StatusType.unknown; //no reg value set. Return unknown
                }
                else if (regValue.IsPresent()) {
                    // These are separate if statements, not else-if. Each compares the same
                    // IntValue against a different constant, so at most one of them adds a row.
                    if (regValue.IntValue == 0) // elevate without prompting
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_ElevateNoPrompt_LT"));
                    if (regValue.IntValue == 1) // promot for cred on secure desktop
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_PromptCredsOnSecureDesktop_LT"));
                    if (regValue.IntValue == 2) // prompt for consent on secure desktop
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_PromptConsentOnSecureDesktop_LT"));
                    if (regValue.IntValue == 3) // prompt for cred
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_PromptForCreds_LT"));
                    if (regValue.IntValue == 4) // prompt for consent
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_PromptForConsent_LT"));
                    if (regValue.IntValue == 5) // Prompt for consent for non-windows binaries
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_PromptForConsent_NonWindowsBin_LT"));
                }
                else {
                    result = SdRptTbl.StatusType.unknown;
                }
            }
            catch (Exception ex) {
                result = SdRptTbl.StatusType.error;
                ex.ReportToAlvovio(Db);
                AddTest(new RptTestSingleCol(RptGuid, result, RptInternalError));
            }

            if (result == SdRptTbl.StatusType.unknown)
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.unknown, RPI_UACStatus_NoData));

            return result;
        }

        /// <summary>
        /// Values 0 and 1 add a warning row and 3 adds an ok row. Value 2, or any value outside
        /// these, adds no row and returns info, so nothing in the report reflects it.
        /// </summary>
        private SdRptTbl.StatusType ConsentPromptBehaviorUser() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;
            try {
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_PromptBehaviorUser, SystemView.Default);

                if (regValue == null) {
                    result = SdRptTbl.StatusType.unknown; //no reg value set. Return unknown
                }
                else if (regValue.IsPresent()) {
                    if (regValue.IntValue == 0) // automatically deny elevation requests
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_AutoDeny_LT"));
                    if (regValue.IntValue == 1) // promot for cred on secure desktop
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_UserPromptCredsOnSecureDesktop_LT"));
                    if (regValue.IntValue == 3) // prompt for cred
                        AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_UserPromptForCreds_LT"));
                }
                else {
                    result = SdRptTbl.StatusType.unknown;
                }
            }
            catch (Exception ex) {
                result = SdRptTbl.StatusType.error;
                ex.ReportToAlvovio(Db);
                AddTest(new RptTestSingleCol(RptGuid, result, RptInternalError));
            }

            if (result == SdRptTbl.StatusType.unknown)
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.unknown, RPI_UACStatus_NoData));

            return result;
        }

        /// <summary>
        /// Unlike the install-detection and consent checks, there is no IsPresent test here. Any
        /// non-null lookup result is judged by IntValue alone: 1 gives a warning row, and any other
        /// value, such as 0, gives an ok row.
        /// </summary>
        private SdRptTbl.StatusType FilterAdminToken() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;
            try {
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_FilterAdminToken, SystemView.Default);

                // Only a null lookup leads to unknown and the NoData row. An exception gives error
                // and the internal-error row instead.
                if (regValue == null) {
                    result = SdRptTbl.StatusType.unknown; //no reg value set. Return unknown
                }
                else if (regValue.IntValue == 1)
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_FilterAdminToken_True_LT"));
                else
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_FilterAdminToken_False_LT"));
            }
            catch (Exception ex) {
                result = SdRptTbl.StatusType.error;
                ex.ReportToAlvovio(Db);
                AddTest(new RptTestSingleCol(RptGuid, result, RptInternalError));
            }

            if (result == SdRptTbl.StatusType.unknown)
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.unknown, RPI_UACStatus_NoData));

            return result;
        }

        /// <summary>
        /// Same pattern as FilterAdminToken: 1 gives a warning row and anything else gives an ok
        /// row. The check returns info in both cases.
        /// </summary>
        private SdRptTbl.StatusType EnableUIADesktopToggle() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;
            try {
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_EnableUIADesktopToggle, SystemView.Default);

                if (regValue == null) {
                    result = SdRptTbl.StatusType.unknown; //no reg value set. Return unknown
                }
                else if (regValue.IntValue == 1)
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_UIADesktopToggle_On_LT"));
                else
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_UIADesktopToggle_Off_LT"));

            }
            catch (Exception ex) {
                result = SdRptTbl.StatusType.error;
                ex.ReportToAlvovio(Db);
                AddTest(new RptTestSingleCol(RptGuid, result, RptInternalError));
            }

            if (result == SdRptTbl.StatusType.unknown)
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.unknown, RPI_UACStatus_NoData));

            return result;
        }

        /// <summary>
        /// Same polarity as the two checks before it: 1 gives a warning row, anything else gives
        /// ok. Run calls this check last, after EnableVirtualization.
        /// </summary>
        private SdRptTbl.StatusType ValidateAdminCodeSig() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;

            try {
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_ValidateAdminCodeSignatures, SystemView.Default);

                if (regValue == null)
                    result = SdRptTbl.StatusType.unknown; //no reg value set. Return unknown
                else if (regValue.IntValue == 1)
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_ValidateAdminCodeSig_On_LT"));
                else
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_ValidateAdminCodeSig_Off_LT"));

            }
            catch (Exception ex) {
                result = SdRptTbl.StatusType.error;
                ex.ReportToAlvovio(Db);
                AddTest(new RptTestSingleCol(RptGuid, result, RptInternalError));
            }

            if (result == SdRptTbl.StatusType.unknown)
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.unknown, RPI_UACStatus_NoData));

            return result;
        }

        /// <summary>
        /// The polarity is reversed here: 1 gives an ok row and any other value gives a warning
        /// row. Either way the check returns info, so the warning never affects Run's result.
        /// </summary>
        private SdRptTbl.StatusType EnableSecureUIAPaths() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;
            try {
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_EnableSecureUIAPaths, SystemView.Default);

                if (regValue == null) {
                    result = SdRptTbl.StatusType.unknown; //no reg value set. Return unknown
                }
                else if (regValue.IntValue == 1)
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_EnableSecureUIAPaths_On_LT"));
                else
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_EnableSecureUIAPaths_Off_LT"));
            }
            catch (Exception ex) {
                result = SdRptTbl.StatusType.error;
                ex.ReportToAlvovio(Db);
                AddTest(new RptTestSingleCol(RptGuid, result, RptInternalError));
            }

            if (result == SdRptTbl.StatusType.unknown)
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.unknown, RPI_UACStatus_NoData));

            return result;
        }

        /// <summary>
        /// Reversed polarity like EnableSecureUIAPaths: 1 gives an ok row and any other value gives
        /// a warning row.
        /// </summary>
        private SdRptTbl.StatusType PromptOnSecureDesktop() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;
            try {
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_PromptOnSecureDesktop, SystemView.Default);

                if (regValue == null) {
                    result = SdRptTbl.StatusType.unknown; //no reg value set. Return unknown
                }
                else if (regValue.IntValue == 1)
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_PromptOnSecureDesktop_On_LT"));
                else
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_PromptOnSecureDesktop_Off_LT"));
            }
            catch (Exception ex) {
                result = SdRptTbl.StatusType.error;
                ex.ReportToAlvovio(Db);
                AddTest(new RptTestSingleCol(RptGuid, result, RptInternalError));
            }

            if (result == SdRptTbl.StatusType.unknown)
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.unknown, RPI_UACStatus_NoData));

            return result;
        }

        /// <summary>
        /// Reversed polarity like the two before it. For example, an IntValue of 0 adds a warning
        /// row but the method still returns info.
        /// </summary>
        private SdRptTbl.StatusType EnableVirtualization() {
            SdRptTbl.StatusType result = SdRptTbl.StatusType.info;
            try {
                StRegValue regValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, RV_EnableVirtualization, SystemView.Default);

                if (regValue == null) {
                    result = SdRptTbl.StatusType.unknown; //no reg value set. Return unknown
                }
                else if (regValue.IntValue == 1)
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.ok, "MsftOs_RPI_UACStatus_EnableVirtualization_On_LT"));
                else
                    AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.warning, "MsftOs_RPI_UACStatus_EnableVirtualization_Off_LT"));
            }
            catch (Exception ex) {
                result = SdRptTbl.StatusType.error;
                ex.ReportToAlvovio(Db);
                AddTest(new RptTestSingleCol(RptGuid, result, RptInternalError));
            }

            if (result == SdRptTbl.StatusType.unknown)
                AddTest(new RptTestSingleCol(RptGuid, SdRptTbl.StatusType.unknown, RPI_UACStatus_NoData));

            return result;
        }
    }
}
