using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using static Alvovio.Diag.Framework.SdOs;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Extend AutoRunRegistryTest to account for Honor Autorun Setting
    /// reg val setting on XP & Vista. If disabled, autorun will only effect drives that IS has disabled.
    /// True Autorun disablement is not possible. There are other mechanisms but we are not going to check
    /// or alter those. If Honor Autorun is set to 1, autorun disable can be turned off and on and will reset.
    /// </summary>
    public class AutoRunHonorSetting : AutoRunRegistryTest
    {
        private const string _HKLMRegValueFullPath = @"HKEY_LOCAL_MACHINE\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer" +
                                                     @"\HonorAutorunSetting";
        private const string _HKCURegValueFullPath = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer" +
                                                     @"\HonorAutorunSetting";
        private const string _HKLMRegValueName = "HonorAutorunSetting";
        private const UInt32 _HighValue = 1;

        internal static List<OsType> OsList = new List<OsType>() { OsType.WindowsXP, OsType.Vista };
        private Reporter _Reporter;
        private TestsSingleCol _Tests = new TestsSingleCol(TestsSingleCol.OptionTypes.NoHeader);

        public int Query { get; private set; }
        private Alvovio.Diag.Os.SdSystem _SdSystem;

        public override string ShortName
        {
            get
            {
                return "EPClient";
            }
        }

        /// <summary>
        /// Passes 1u to the base constructor; the meaning of that argument is defined in
        /// AutoRunRegistryTest.
        /// </summary>
        public AutoRunHonorSetting(Reporter reporter) : base(reporter, 1u)
        {
            _Reporter = reporter;
            Tests = _Tests;

            RegState ret = RegState.NoData;

            // Only test if appropriate os
            _SdSystem = Alvovio.Diag.Tables.DbVarClass<Alvovio.Diag.Os.SdSystem>.Lookup(_Reporter.Db, App.Current.ExecutionDir);
            // Counts how many entries of OsList equal the detected OS type, so Query is 1 on XP or
            // Vista and 0 elsewhere. Other OS types, including the 64-bit XP variants, give 0.
            Query = OsList.Where(os => _SdSystem.OsType.Equals(os)).Count();
            // Both conditions must hold before the registry is examined. Otherwise ret stays
            // NoData, no switch case runs, and Result and Status are left at whatever the base
            // set.
            if ((Query > 0) && IsKbInstalled("KB971029"))
            {
                // The HKCU script item name is the HKLM value name with "HkCu" prepended, the same
                // naming that AutoRunRegValue.Read uses for its HKCU lookup.
                ret = ExamineRegistry(_HKLMRegValueName, "HkCuHonorAutorunSetting");
                switch (ret)
                {
                    // Honor Autorun to 1, and all autorun drives & types  are disabled in AutoRunRegistry class. No matter how high the other rts
                    // are set, since auto run is disabled, this can be reset and no problem.
                    case RegState.Correct:
                        Result = "AllAutoRunDriveTypesDisabled_LT";
                        Status = SdRptTbl.StatusType.PASS;
                        break;                    
                    // Honor Autorun to 1, and All autorun drives & types iare disabled in AutoRunRegistry class if hkcu are added
                    // Procedures continue to set Honor Autorun to 1 in hklm, but if higher priority hkcu are present, then nothing changes in IS
                    case RegState.CorrectWarn:
                        // Warning first, then two FIX lines. The HKLM value needs setting to 1
                        // even when HKCU already provides it.
                        _Tests.AddTest(SdRptTbl.StatusType.WARNING, LtString.Format("AutoRunRegistry_CurrentUserRegValue_LT", _HKLMRegValueName));
                        _Tests.AddTest(SdRptTbl.StatusType.FIX, LtString.Format("AutoRunRegistry_SetNewRegValueTo_LT", _HKLMRegValueName, _HighValue));
                        _Tests.AddTest(SdRptTbl.StatusType.FIX, LtString.Format("AutoRunRegistry_CreateRegValue_LT", _HKLMRegValueFullPath));
                        Result = "AutoRunRegistry_DriveTypesDisabledUserOnly_LT";
                        Status = SdRptTbl.StatusType.WARNING;
                        break;
                    // Honor Autorun to 1, and some are disabled in AutoRunRegistry. It is possible to turn on the higher priority ones
                    // and have the value reset. The lower priority ones could cease being updated.

                    // Honor Autorun to 1, and IS reports hkcu setting problem. Procedures befow remain the same, but when a problem is
                    // reported for hkcu and hklm combined, it is not possible to correct or verify.
                    // Both cases, if other IS rts are already counteracting the Autorun Settings, disabling Autorun
                    // will be less drastic. Autorun drives proc needs to be run first, and if necessary, autorun types proc
                    // and resets.
                    case RegState.Incorrect:
                        // relevantRegValue, hkcuFound, unincludedDriveTypes and includedDriveTypes
                        // come from the base class and are set by ExamineRegistry. This branch
                        // relies on that call having run first.
                        if (relevantRegValue == 0)
                        {
                            // no data in the hklm, this is system by default, check if drives types where un/included
                            if (hkcuFound)
                            {
                                // found 0
                                _Tests.AddTest(SdRptTbl.StatusType.AUDIT, LtString.Format("AutoRunRegistry_CurrentUserRegValue_LT", _HKLMRegValueName));
                                // The FIX lines give the value to set (_HighValue, 1) and the full
                                // HKLM path where it should be created.
                                _Tests.AddTest(SdRptTbl.StatusType.FIX, LtString.Format("AutoRunRegistry_SetNewRegValueTo_LT", _HKLMRegValueName, _HighValue));
                                _Tests.AddTest(SdRptTbl.StatusType.FIX, LtString.Format("AutoRunRegistry_CreateRegValue_LT", _HKLMRegValueFullPath));
                            }
                            else
                            {
                                // not found 0
                                _Tests.AddTest(SdRptTbl.StatusType.AUDIT, LtString.Format("SetRegValueTo_LT", _HKLMRegValueName, _HighValue, relevantRegValue));
                            }
                            // Both inner paths end with the same Result and AUDIT status. Only the
                            // sub-test lines differ.
                            Result = "NotAllAutoRunDriveTypesDisabled_LT";
                            Status = SdRptTbl.StatusType.AUDIT;
                        }
                        else
                        {
                            // hkcu found alone, unknown state
                            Result = "NotAllAutoRunDriveTypesDisabled_LT";
                            Status = SdRptTbl.StatusType.AUDIT;
                            // Adds informational drive-type lines derived from relevantRegValue.
                            // It is not counted as a separate pass or fail test.
                            AddDriveTypesInfo(relevantRegValue); // /info only no auto test
                            // "0xFF (255)" is the target shown to the user, and relevantRegValue
                            // is the value currently read.
                            _Tests.AddTest(SdRptTbl.StatusType.AUDIT, LtString.Format("SetRegValueTo_LT", _HKLMRegValueName, "0xFF (255)", relevantRegValue));
                            _Tests.AddTest(SdRptTbl.StatusType.FIX, LtString.Format("AutoRunDisableDriveTypes_LT", unincludedDriveTypes));
                            _Tests.AddTest(SdRptTbl.StatusType.FIX, LtString.Format("AutoRunDisabledDriveTypes_LT", includedDriveTypes));
                        }
                        break;
                    case RegState.NoData:
                        // NA marks the check as not determinable, not as failed.
                        Result = "UnableToDetermineAutoRunDrives_LT";
                        Status = SdRptTbl.StatusType.NA;
                        break;
                    case RegState.NotPresent:
                        // A missing value is reported as AUDIT with two FIX lines that create it
                        // with value 1.
                        Result = LtString.Format("RegValueNotPresent_LT", _HKLMRegValueName);
                        Status = SdRptTbl.StatusType.AUDIT;
                        _Tests.AddTest(SdRptTbl.StatusType.FIX, LtString.Format("AutoRunRegistry_SetNewRegValueTo_LT", _HKLMRegValueName, _HighValue));
                        _Tests.AddTest(SdRptTbl.StatusType.FIX, LtString.Format("AutoRunRegistry_CreateRegValue_LT", _HKLMRegValueFullPath));
                        break;
                }
            }
        }
    }
}
