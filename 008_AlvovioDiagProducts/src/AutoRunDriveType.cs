using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Checks NoDriveTypeAutoRun in both HKLM and HKCU. The base class receives 0xFF as the value
    /// that means every drive type is disabled.
    /// </summary>
    public class AutoRunDriveType : AutoRunRegistryTest
    {
        // 32-bit HKLM value name for NoDriveTypeAutoRun
        private const string _HKLMRegValueName = "NoDriveTypeAutoRun";

        // Full path for HKLM value
        private const string _HKLMRegValueFullPath = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\NoDriveTypeAutoRun";

        // Full path for the current user
        private const string _HKCURegValueFullPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\NoDriveTypeAutoRun";

        // We disable all drive types checking if this is the result of our HKLM read.
        private const uint _HighValue = 0xFF;

        public override string ShortName { get { return "EPClient"; } }

        private Reporter _Reporter;
        private TestsSingleCol _Tests;

        /// <summary>
        /// The sepADCStatus parameter is accepted but not used in this constructor.
        /// </summary>
        public AutoRunDriveType(Reporter reporter, SdRptTbl.StatusType sepADCStatus = SdRptTbl.StatusType.Undefined_LT) :
            base(reporter, _HighValue)
        {
            _Tests = new TestsSingleCol(TestsSingleCol.OptionTypes.AddMergeRow);
            _Reporter = reporter;
            // The table is assigned before any rows are added, so every case below fills the same
            // set.
            Tests = _Tests;  // There will be only one TestSet per row in each test. Make sure each row is in the same TestSet, so rows line up perfectly.

            // Now read and analyze the system's registry entries and set our results accordingly.
            RegState regState = ExamineRegistry(_HKLMRegValueName, "HkCuNoDriveTypeAutoRun");

            // now examine what we found and set result data according to state
            switch (regState)
            {
                // Correct adds no rows, and only the result text is reported.
                case RegState.Correct:
                    Result = "AllAutoRunDriveTypesDisabled_LT";
                    Status = SdRptTbl.StatusType.Correct_LT;
                    break;

                // CorrectWarn means the value is good only for the current user, so the
                // machine-wide HKLM value is still advised.
                case RegState.CorrectWarn:
                    {
                        _Tests.AddTest(SdRptTbl.StatusType.Warning_LT, LtString.Format("AutoRunRegistry_CurrentUserRegValue_LT", _HKLMRegValueName));
                        _Tests.AddTest(SdRptTbl.StatusType.UpdateFailed_LT, LtString.Format("AutoRunRegistry_SetNewRegValueTo_LT", _HKLMRegValueName, _HighValue));
                        _Tests.AddTest(SdRptTbl.StatusType.UpdateFailed_LT, LtString.Format("AutoRunRegistry_CreateRegValue_LT", _HKLMRegValueFullPath));

                        Result = "AutoRunRegistry_DriveTypesDisabledUserOnly_LT";
                        Status = SdRptTbl.StatusType.Warning_LT;
                        break;
                    }

                case RegState.Incorrect:
                    // Zero is handled separately because it disables no types. A per-drive-type
                    // breakdown would list nothing as disabled.
                    if (relevantRegValue == 0)
                    {
                        // A value of zero in the HKLM or HKCU corresponds to a key not being present in the registry. Set to 0xFF
                        if (hkcuFound)
                        {
                            _Tests.AddTest(SdRptTbl.StatusType.Incorrect_LT, LtString.Format("AutoRunRegistry_CurrentUserRegValue_LT", _HKLMRegValueName));
                            _Tests.AddTest(SdRptTbl.StatusType.UpdateFailed_LT, LtString.Format("AutoRunRegistry_SetNewRegValueTo_LT", _HKLMRegValueName, _HighValue));
                            _Tests.AddTest(SdRptTbl.StatusType.UpdateFailed_LT, LtString.Format("AutoRunRegistry_CreateRegValue_LT", _HKLMRegValueFullPath));
                        }
                        else
                        {
                            _Tests.AddTest(SdRptTbl.StatusType.Incorrect_LT, LtString.Format("SetRegValueTo_LT", _HKLMRegValueName, "0xFF (255)", relevantRegValue));
                        }
                        Result = "NotAllAutoRunDriveTypesDisabled_LT";
                        Status = SdRptTbl.StatusType.Incorrect_LT;
                        break;
                    }

                    // at least one AutoRun entry is *not* disabled; serch for illegal drive types
                    Result = "NotAllAutoRunDriveTypesDisabled_LT";
                    Status = SdRptTbl.StatusType.Incorrect_LT;

                    // This must run first, because it fills unincludedDriveTypes and
                    // includedDriveTypes used in the rows below.
                    AddDriveTypesInfo(relevantRegValue);
                    // set the current value in any case
                    _Tests.AddTest(SdRptTbl.StatusType.Incorrect_LT, LtString.Format("SetRegValueTo_LT", _HKLMRegValueName, "0xFF (255)", relevantRegValue));

                    // list the drive types still to disable and those already disabled
                    _Tests.AddTest(SdRptTbl.StatusType.UpdateFailed_LT, LtString.Format("AutoRunDisableDriveTypes_LT", unincludedDriveTypes));
                    _Tests.AddTest(SdRptTbl.StatusType.UpdateFailed_LT, LtString.Format("AutoRunDisabledDriveTypes_LT", includedDriveTypes));
                    break;

                case RegState.NoData:
                    Result = "UnableToDetermineAutoRunDrives_LT";
                    Status = SdRptTbl.StatusType.NoData_LT;
                    break;

                // An absent value is reported as Incorrect, not NoData, together with advice to
                // create it as 0xFF.
                case RegState.NotPresent:
                    Result = LtString.Format("RegValueNotPresent_LT", _HKLMRegValueName);
                    Status = SdRptTbl.StatusType.Incorrect_LT;
                    _Tests.AddTest(SdRptTbl.StatusType.UpdateFailed_LT, LtString.Format("AutoRunRegistry_SetNewRegValueTo_LT", _HKLMRegValueName, _HighValue));
                    _Tests.AddTest(SdRptTbl.StatusType.UpdateFailed_LT, LtString.Format("AutoRunRegistry_CreateRegValue_LT", _HKLMRegValueFullPath));
                    break;
            }
        }
    }
}
