/*
 * Checks the NoDriveAutoRun policy, which needs all 26 drive bits set for autorun to be off on
 * every drive letter. The whole test runs in the constructor. The base's ExamineRegistry reads the
 * HKLM value and, only if that is absent, the per-user value. The resulting state picks Status,
 * Result and any advice rows appended to the test collection. For a partly set value, the base's
 * AddDrivesInfo turns the masked value into lists of drive letters that are and are not disabled.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;

namespace Alvovio.Diag.Products
{
    public class AutoRunDrives : AutoRunRegistryTest
    {
        /// <summary>
        /// Full HKLM path quoted in the advice rows that ask for the value to be created.
        /// </summary>
        private const string                        _RegValueName           = "HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\NoDriveAutoRun";
        private const string                        _HKCURegValueFullPath   = "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\NoDriveAutoRun";
        /// <summary>
        /// The low 26 bits, one per drive letter from A (bit 0) to Z (bit 25), as decoded by
        /// AddDrivesInfo.
        /// </summary>
        private const uint                          _HighValue              = 0x3FFFFFF ;

        private Reporter                            _Reporter;
        private TestsSingleCol                      _Tests                  = new TestsSingleCol(TestsSingleCol.OptionTypes.AppendRows);
        public override string                      ShortName               { get { return "EPClient"; } }
        public AutoRunDrives(Reporter reporter) : base (reporter, _HighValue)
        {
            _Reporter   = reporter;
            Tests       = _Tests;

            // The two arguments are script item names, not registry paths; the HKCU item is
            // consulted only when the HKLM value is absent.
            AutoRunRegistryTest.RegState    configState     = ExamineRegistry("NoDriveAutoRun", "HkCuNoDriveAutoRun");
            switch (configState)
            {
            case RegState.Correct:
                            Result                  = "AutoRunAllDrivesDisabled_LT";
                            Status = global::Alvovio.Diag.Tables.SdRptTbl.StatusType.Ok;

                break;
            // Only the per-user value disables all drives, which is reported as a Warning with
            // advice to create the machine-wide value.
            case RegState.CorrectWarn:
                            _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.Warning, LtString.Format("AutoRunRegistry_CurrentUserRegValue_LT", "NoDriveAutoRun"), TextCell.WrapType.Normal);
                            _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.MyCmdDontChange, LtString.Format("AutoRunRegistry_SetNewRegValueTo_LT", "NoDriveAutoRun", _HighValue), TextCell.WrapType.Normal);
                            _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.MyCmdDontChange, LtString.Format("AutoRunRegistry_CreateRegValue_LT", _RegValueName), TextCell.WrapType.Normal);
                
                Result      = "AutoRunRegistry_DrivesDisabledUserOnly_LT";
                Status      = global::Alvovio.Diag.Tables.SdRptTbl.StatusType.Warning;

                break;
            case RegState.Incorrect:
                // A masked value of 0 means autorun is disabled on no drive, so there are no drive
                // letter lists to show.
                if (relevantRegValue == 0)
                {
                    // hkcuFound means the value came from the per-user key, so the advice is to
                    // create the HKLM value instead of showing the current number.
                    if (hkcuFound)
                    {
                        _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.Error, LtString.Format("AutoRunRegistry_CurrentUserRegValue_LT", "NoDriveAutoRun"), TextCell.WrapType.Normal);
                        _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.MyCmdDontChange, LtString.Format("AutoRunRegistry_SetNewRegValueTo_LT", "NoDriveAutoRun", _HighValue), TextCell.WrapType.Normal);
                        _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.MyCmdDontChange, LtString.Format("AutoRunRegistry_CreateRegValue_LT", _RegValueName), TextCell.WrapType.Normal);
                    }
                    else
                    {
                        _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.Error, LtString.Format("SetRegValueTo_LT", "NoDriveAutoRun", "0x3FFFFFF (67108863)", relevantRegValue), TextCell.WrapType.Normal);
                    }
                    Result      = "AutoRunDisableAllDrives_LT";
                    Status      = global::Alvovio.Diag.Tables.SdRptTbl.StatusType.Error;
                }
                else
                {
                    Result      = "AutoRunDisableAllDrives_LT";
                    Status      = global::Alvovio.Diag.Tables.SdRptTbl.StatusType.Error;

                    // Example: 0x3FFFFFB clears bit 2, so unincludedDrives is "C" and
                    // includedDrives lists the other 25 letters.
                    AddDrivesInfo(relevantRegValue);
                    _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.Error, LtString.Format("SetRegValueTo_LT", "NoDriveAutoRun", "0x3FFFFFF (67108863)", relevantRegValue), TextCell.WrapType.Normal);
                    _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.MyCmdDontChange, LtString.Format("AutoRunDisableDrives_LT", unincludedDrives), TextCell.WrapType.Normal);
                    _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.MyCmdDontChange, LtString.Format("AutoRunDisabledDrives_LT", includedDrives), TextCell.WrapType.Normal);
                }
                break;
            // NoData arises when a script item exists but is not a registry value item.
            case RegState.NoData:
                            Result            = "UnableToDetermineAutoRunDrives_LT";
                            Status      = global::Alvovio.Diag.Tables.SdRptTbl.StatusType.NoData;
                break;
            case RegState.NotPresent:
                // Reached when neither key holds the value or their script items are missing; this
                // counts as an Error, with advice to create the value.
                Result      = LtString.Format("RegValueNotPresent_LT", "NoDriveAutoRun");
                Status      = global::Alvovio.Diag.Tables.SdRptTbl.StatusType.Error;
                 _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.MyCmdDontChange, LtString.Format("AutoRunRegistry_SetNewRegValueTo_LT", "NoDriveAutoRun", _HighValue), TextCell.WrapType.Normal);
                _Tests.AddTest(global::Alvovio.Diag.Tables.SdRptTbl.StatusType.MyCmdDontChange, LtString.Format("AutoRunRegistry_CreateRegValue_LT", _RegValueName), TextCell.WrapType.Normal);
                break;
            }
        }
    }

}
