using System;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

//The UAC software settings
//Note: the names are NOT localized
//HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies
//DWORD: EnableLUA
//       0 - disabled, 1 - enabled
//DWORD: LocalAccountTokenFilterPolicy
//       0 - disabled, 1 - enabled
//DWORD: ConsentPromptBehaviorAdmin
//       0 - Elevate without Prompting
//       1 - Prompt for credentials on the secure desktop
//       2 - Prompt for consent on the secure desktop
//       3 - Prompt for credentials
//       4 - Prompt for consent
//       5 - Prompt for consent for non-Microsoft Windows programs //comment: This is the Default
//       can also be found as part of the registry:
//       HKLM, Software\Microsoft\Windows\CurrentVersion\Policies\System

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Walks the UAC policy values under the Policies\System key and reports whether UAC may block
    /// a remote install.
    /// </summary>
    public class RPI_EPClientUACStatus : Alvovio.Diag.Framework.GenericReporter
    {
        public override CategoryType Category
        {
            get { return CategoryType.Problem; }
        }

        public override string Overview
        {
            get { return "RPI_EPClientUACStatus_Overview_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        protected override string ReportName
        {
            get { return "RPI_EPClientUACStatus"; }
        }

        public override string TitleForReporting
        {
            get
            {
                return "Check if User Account Control (UAC) may impact installation";
            }
        }

        //Title will provide appropriate findings for report
        public override string Title
        {
            get
            {
                // Title follows the overall status set by the tests; any status not listed falls
                // back to the plain title key.
                switch (Status)
                {
                    case SdRptTbl.StatusType.BadStatus:
                        return "RPI_EPClientUACStatus_TitleError_LT";

                    case SdRptTbl.StatusType.Warning:
                        return "RPI_EPClientUACStatus_TitleWarning_LT";

                    case SdRptTbl.StatusType.NoData:
                        return "RPI_EPClientUACStatus_TitleNoData_LT";

                    case SdRptTbl.StatusType.GoodStatus:
                        return "RPI_EPClientUACStatus_TitleOk_LT";
                }
                return "RPI_EPClientUACStatus_Title_LT";
            }
        }

        public override SdCmdTbl.Status Run()
        {
            // This local never changes from NotApplicable, so Run() always returns NoData.
            SdRptTbl.StatusType sTileStatus = SdRptTbl.StatusType.NotApplicable;

            this.AddKb("MsftOs_RPI_UACStatus_KBTitle_LT", RptKb.RptType.Custom, "MsftOs_RPI_UACStatus_KBPurpose_LT", "MsftOs_RPI_UACStatus_KBURL_LT");

            // Look for UAC Registry
            bool bIsPresent = IsUACRegistryPresent();

            // Look for UAC OS Present
            bool bIsOSPresent = IsUACOS();

            // Check Remote LAT and VP local group policy
            if (bIsOSPresent)
            {
                // Check Remote LAT and VP local group policy
                DWordAsBoolType oReturn = CheckLATVPConfiguration();

                // LocalAccountTokenFilterPolicy set to 0 or 1, or invalid, decides the outcome;
                // EnableLUA is read only when it is absent.
                if (oReturn == DWordAsBoolType.NotPresent)
                {
                    // Only if LAT is not present check EnableLUA
                    DWordAsBoolType lureturn = CheckEnableLUAConfiguration();

                    // Check EnableLUA und Consent Prompt Behaviour
                    if (lureturn == DWordAsBoolType.One)
                    {
                        IsConsentPromptBehaviorAdminDefault();
                    }
                    //else is already covered in CheckEnableLUAConfiguration()
                }
                //else is already covered in CheckLATVPConfiguration();
            }

            // Check the status of the test to determine what status should be displayed
            if (sTileStatus != SdRptTbl.StatusType.NoData)
            {
                return SdCmdTbl.Status.NoData;
            }
            else
            {
                return SdCmdTbl.Status.Error;
            }
        }

        //Test if UAC Registry Node is present heurestic test of MS machines with UAC and Vista or newer
        private bool IsUACRegistryPresent()
        {
            var regkey = StRegKey.LookupByPath(this.Db, HKLMPolicySystemKey);
            if (regkey != null)
            {
                AddTest(new RptTestSingleCol("IsUACRegistryPresent", SdRptTbl.StatusType.Information, LtString.Format("RPI_EPClientUACStatus_IsUACRegistryPresent_Info_LT", HKLMPolicySystemKey)));
                return true;
            }
            else
            {
                AddTest(new RptTestSingleCol("IsUACRegistryPresent", SdRptTbl.StatusType.NoData, LtString.Format("RPI_EPClientUACStatus_IsUACRegistryPresent_NoData_LT", HKLMPolicySystemKey)));
                return false;
            }
        }

        //Cheks if the OS is Vista or newer
        private bool IsUACOS()
        {
            bool isUACOS = false;
            SdOs.OsType sOS = SdSystem.Lookup(Db, App.Current.ExecutionDir).OsType;

            // Relies on the order of OsType members: every value from Winnt_Vista_SP1 up to
            // Winnt_8_X86_SP1 counts as a UAC OS.
            if (sOS >= SdOs.OsType.Winnt_Vista_SP1 && sOS <= SdOs.OsType.Winnt_8_X86_SP1)
            {
                AddTest(new RptTestSingleCol("IsUACOS", SdRptTbl.StatusType.GoodStatus, "RPI_EPClientUACStatus_IsUACOS_Ok_LT"));
                isUACOS = true;
            }
            return isUACOS;
        }

        //const registry node to evaluate the UAC settings
        private const string HKLMPolicySystemKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        // Return type for the DWord type
        private enum DWordAsBoolType
        {
            Invalid,
            NotPresent,
            Zero,
            One
        }

        //Check if for the current type 
        private DWordAsBoolType GetDWordAsBoolType(string registryValueName)
        {
            // Maps a dword to four states: absent, 0, 1, or any other value or read failure as
            // Invalid, e.g. 2 gives Invalid.
            DWordAsBoolType boolVar = DWordAsBoolType.NotPresent;

            try
            {
                var registryValue = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, registryValueName);
                if (registryValue == null) // Doesn't exist
                {
                    boolVar = DWordAsBoolType.NotPresent;
                }
                else if (registryValue.IntValue == 1)
                {
                    boolVar = DWordAsBoolType.One;
                }
                else if (registryValue.IntValue == 0)
                {
                    boolVar = DWordAsBoolType.Zero;
                }
                else
                {
                    boolVar = DWordAsBoolType.Invalid;
                }
            }
            catch (Exception ex)
            {
                boolVar = DWordAsBoolType.Invalid;
                // Read failures are reported through the diagnostic channel and still yield
                // Invalid rather than propagating.
                ex.ReportToAlvovio(this.Db);
            }
            return boolVar;
        }

        //Check the Configuration for if LAT and VP is available, in this case the UAC not blocks the installation
        private DWordAsBoolType CheckLATVPConfiguration()
        {
            var oLATConfig = GetDWordAsBoolType("LocalAccountTokenFilterPolicy");

            if (oLATConfig == DWordAsBoolType.Zero)
            {
                AddTest(new RptTestSingleCol("CheckLATVPConfiguration", SdRptTbl.StatusType.BadStatus, "RPI_EPClientUACStatus_CheckLATVPConfiguration_Error_LT"));
            }
            else if (oLATConfig == DWordAsBoolType.One)
            {
                AddTest(new RptTestSingleCol("CheckLATVPConfiguration", SdRptTbl.StatusType.GoodStatus, "RPI_EPClientUACStatus_CheckLATVPConfiguration_Ok_LT"));
            }
            else if (oLATConfig == DWordAsBoolType.NotPresent)
            {
                AddTest(new RptTestSingleCol("CheckLATVPConfiguration", SdRptTbl.StatusType.Information, "RPI_EPClientUACStatus_CheckLATVPConfiguration_Information_LT"));
            }
            else if (oLATConfig == DWordAsBoolType.Invalid)
            {
                AddTest(new RptTestSingleCol("CheckLATVPConfiguration", SdRptTbl.StatusType.NoData, "RPI_EPClientUACStatus_CheckLATVPConfiguration_NoData_LT"));
            }

            return oLATConfig;
        }

        //Only if LAT is not present, check for EnableLUA type, if 1 check for Consent Prompt Behaviour
        private DWordAsBoolType CheckEnableLUAConfiguration()
        {
            DWordAsBoolType oElua = GetDWordAsBoolType("EnableLUA");

            //Extract the information form EnableLUA type
            if (oElua == DWordAsBoolType.Zero)  // 0 - disabled
            {
                AddTest(new RptTestSingleCol("CheckEnableLUAConfiguration", SdRptTbl.StatusType.GoodStatus, "RPI_EPClientUACStatus_CheckEnableLUAConfiguration_Ok_LT"));
            }
            else if (oElua == DWordAsBoolType.One) // 1 - enabled
            {
                AddTest(new RptTestSingleCol("CheckEnableLUAConfiguration", SdRptTbl.StatusType.Information, "RPI_EPClientUACStatus_CheckEnableLUAConfiguration_Information_LT"));
            }
            else //NoData - eg: invalid, not present
            {
                AddTest(new RptTestSingleCol("CheckEnableLUAConfiguration", SdRptTbl.StatusType.NoData, "RPI_EPClientUACStatus_CheckEnableLUAConfiguration_NoData_LT"));
            }

            return oElua;
        }

        //For EnableLUA enabled, try to identify the ConsentPromptBehaviorAdmin-Type
        void IsConsentPromptBehaviorAdminDefault()
        {
            //its a number and should only if   HKLM, Software\Microsoft\Windows\CurrentVersion\Policies\System\ConsentPromptBehaviorAdmin is only JUST number
            var ConsentPromptBehaviorAdmin = StRegValue.LookupByPath(Db, HKLMPolicySystemKey, "ConsentPromptBehaviorAdmin");
            try
            {
                // 5 is the default prompt behaviour and counts as good; every other value,
                // including ones above 5, gives a warning showing the number.
                if (ConsentPromptBehaviorAdmin.IntValue == 5)
                {
                    AddTest(new RptTestSingleCol("IsConsentPromptBehaviorAdminDefault", SdRptTbl.StatusType.GoodStatus, "RPI_EPClientUACStatus_IsConsentPromptBehaviorAdminDefault_Ok_LT"));
                }
                else //type will be between 0..4
                {
                    AddTest(new RptTestSingleCol("IsConsentPromptBehaviorAdminDefault", SdRptTbl.StatusType.Warning, LtString.Format("RPI_EPClientUACStatus_IsConsentPromptBehaviorAdminDefault_Warning_LT", ConsentPromptBehaviorAdmin.IntValue)));
                }
            }
            catch (Exception) //type not available
            {
                // This catch does not read IntValue again, so the failure in the try is reported
                // as NoData.
                AddTest(new RptTestSingleCol("IsConsentPromptBehaviorAdminDefault", SdRptTbl.StatusType.NoData, LtString.Format("RPI_EPClientUACStatus_IsConsentPromptBehaviorAdminDefault_NoData_LT", "ConsentPromptBehaviorAdmin")));
            }
        }
    } //end rpi_EPClientUACStatus
}
