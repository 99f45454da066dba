using System;
using System.Collections.Generic;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using static Alvovio.Diag.Framework.SdOs;
using System.Linq;

namespace Alvovio.Diag.Products
{
    /// <summary>
    /// Implements a test which checks registry values related to protecting against
    /// the "Autorun" vulnerability with drives.
    /// Does not actually do any fixes or repairs, just collects data and analyzes it.
    /// </summary>
    class AutoRunRegistryConfig : TestResultEx
    {
        private const string _RegPath = @"\Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";
        private Reporter _Reporter;

        public override string ShortName
        {
            get
            {
                return "EPClient";
            }
        }

        /// <summary>
        /// WARNING counts as disabled here, so callers treat a user-only disable the same as a full
        /// pass.
        /// </summary>
        public bool IsAutoRunDisabled
        {
            get { return Status == SdRptTbl.StatusType.PASS || Status == SdRptTbl.StatusType.WARNING; }
        }
        private TestsSingleCol _Tests = new TestsSingleCol(TestsSingleCol.OptionTypes.NoHeader);

        // Tests to perform.  There are three of them:
        // NoDriveAutoRun
        // NoDriveTypeAutoRun
        // HonorAutoRunSetting (only on XP, 2003 or Vista)
        private AutoRunRegValue NoDriveAutoRun = new AutoRunRegValue
        {
            Path = _RegPath,
            ValueName = "NoDriveAutoRun",
            Mask = 0x3FFFFFF, /* low 26 bits - per unit */
            ExpectedValue = 0x3FFFFFF,
        };
        /// <summary>
        /// Bit i of the low 8 bits maps to DriveType[i]. 0xFF sets every type bit.
        /// </summary>
        private AutoRunRegValue NoDriveTypeAutoRun = new AutoRunRegValue
        {
            Path = _RegPath,
            ValueName = "NoDriveTypeAutoRun",
            Mask = 0xFF, /* low 8 bits - per unit */
            ExpectedValue = 0xFF,
        };
        /// <summary>
        /// Mask keeps its constructor default of 0xFFFFFFFF, so the whole DWORD must equal 1
        /// exactly.
        /// </summary>
        private AutoRunRegValue HonorAutorunSetting = new AutoRunRegValue
        {
            Path = _RegPath,
            ValueName = "HonorAutorunSetting",
            ExpectedValue = 1,
        };

        public AutoRunRegistryConfig(Reporter reporter)
        {
            _Reporter = reporter;
            Tests = _Tests;
        }

        public void CheckConfig()
        {
            // The order matters. SetOverallStatus reads the statuses that ReadValues sets, and
            // CreateSubtests depends on them too.
            ReadValues();
            SetOverallStatus();
            CreateSubtests();
        }
        
        public void WriteTest()
        {
            _Reporter.AddTest(Create());
        }
        
        /// <summary>
        /// The list of registry values that we are testing.
        /// </summary>
        private AutoRunRegValue[] ValuesToTest
        {
            get
            {
                // A new array is built on each call, but it holds the same three field instances,
                // so statuses written through it persist.
                return new AutoRunRegValue[] { NoDriveAutoRun, NoDriveTypeAutoRun, HonorAutorunSetting };
            }
        }

        /// <summary>
        /// Read the values for individual AutoRun reg values as dictated by our ExpectedValues table.
        /// </summary>
        private void ReadValues()
        {
            foreach (AutoRunRegValue rv in ValuesToTest)
            {
                rv.Read(_Reporter);
            }
            if (!IsWinXPOr2003())
            {
                // This runs after Read and overrides its result. HonorAutorunSetting then counts
                // as correct on other OSes, whatever the registry holds, and no fix is listed for
                // it.
                HonorAutorunSetting.Status = AutoRunRegValue.StatusType.NotNeeded;
            }
        }

        /// <summary>
        /// Set the full test output status, based on all the individual regvalue statuses.
        /// </summary>
        private void SetOverallStatus()
        {
            bool Collected = true;
            bool Correct = true;
            bool SomeExist = false;
            bool PresentOnlyInHKCU = false;

            foreach (AutoRunRegValue rv in ValuesToTest)
            {
                // One uncollected value is enough to make the whole check NA, which is handled
                // before any pass rule.
                Collected &= (rv.Status != AutoRunRegValue.StatusType.NotCollected);
                Correct &= ((rv.Status == AutoRunRegValue.StatusType.Correct) || (rv.Status == AutoRunRegValue.StatusType.NotNeeded));
                // SomeExist is computed here but never read afterwards in this method.
                SomeExist |= ((rv.Status == AutoRunRegValue.StatusType.Correct) ||
                              (rv.Status == AutoRunRegValue.StatusType.WrongType) ||
                              (rv.Status == AutoRunRegValue.StatusType.WrongValue));
                PresentOnlyInHKCU |= (rv.Status == AutoRunRegValue.StatusType.PresentOnlyInHKCU);
            }
            if (!Collected)
            {
                Status = SdRptTbl.StatusType.NA;
                Result = "AutoRunRegistry_NotCollected_LT";
                return;
            }
            if (Correct)
            {
                Status = SdRptTbl.StatusType.PASS;
                Result = "AutoRunRegistry_AllDrivesAndTypesDisabled_LT";
                return;
            }
            // A fully correct NoDriveAutoRun disables every drive letter on its own, so it passes
            // even when the other two values are wrong.
            if (NoDriveAutoRun.Status == AutoRunRegValue.StatusType.Correct)
            {
                // Effectively all the other stuff can be considered Correct
                Status = SdRptTbl.StatusType.PASS;
                Result = "AutoRunRegistry_AllDrivesDisabled_LT";
                return;
            }
            // NoDriveTypeAutoRun alone is enough only when HonorAutorunSetting is satisfied or not
            // needed on this OS.
            if ((NoDriveTypeAutoRun.Status == AutoRunRegValue.StatusType.Correct)
                && ((HonorAutorunSetting.Status == AutoRunRegValue.StatusType.Correct) ||
                    (HonorAutorunSetting.Status == AutoRunRegValue.StatusType.NotNeeded)))
            {
                // Effectively all the other stuff can be considered Correct
                Status = SdRptTbl.StatusType.PASS;
                Result = "AutoRunRegistry_AllDriveTypesDisabled_LT";
                return;
            }
            // Checked only after every HKLM-based pass has failed, so a current-user-only pass
            // never hides a machine-wide one.
            if ((NoDriveAutoRun.Status == AutoRunRegValue.StatusType.PresentOnlyInHKCU)
                && (NoDriveAutoRun.HKCUStatus == AutoRunRegValue.StatusType.Correct))
            {
                Status = SdRptTbl.StatusType.PASS;
                Result = "AutoRunRegistry_CurrentUserOnly_LT";
                return;
            }
            if ((NoDriveTypeAutoRun.Status == AutoRunRegValue.StatusType.PresentOnlyInHKCU)
                && (NoDriveTypeAutoRun.HKCUStatus == AutoRunRegValue.StatusType.Correct)
                && ((HonorAutorunSetting.Status == AutoRunRegValue.StatusType.Correct)
                    || (HonorAutorunSetting.Status == AutoRunRegValue.StatusType.NotNeeded)))
            {
                Status = SdRptTbl.StatusType.PASS;
                Result = "AutoRunRegistry_CurrentUserOnly_LT";
                return;
            }
            // If we got this far then Something is Wrong.
            UInt32 effNoDriveAutoRun = NoDriveAutoRun.EffectiveValue;
            UInt32 effNoDriveTypeAutoRun = NoDriveTypeAutoRun.EffectiveValue;
            switch (HonorAutorunSetting.Status)
            {
                case AutoRunRegValue.StatusType.Correct:
                case AutoRunRegValue.StatusType.NotNeeded:
                    break;
                default:
                    // When HonorAutorunSetting is not satisfied, the type mask is treated as
                    // having no effect, so every drive type is reported as enabled.
                    effNoDriveTypeAutoRun = 0;
                    break;
            }
            if (effNoDriveAutoRun == 0 && effNoDriveTypeAutoRun == 0)
            {
                Status = SdRptTbl.StatusType.AUDIT;
                Result = "AutoRunRegistry_AllDrivesAndTypesEnabled_LT";
                return;
            }
            // At this point at least one effective value is non-zero, thus some drive types and/or drives are Disabled.
            int driveEnableCount = 0;
            // Bits that are clear count as enabled. For example, effNoDriveAutoRun 0x3FFFFFB
            // leaves only bit 2 clear, giving "C" with count 1.
            string driveEnableList = BuildDriveList(effNoDriveAutoRun, out driveEnableCount);
            int typeEnableCount = 0;
            string typeEnableList = BuildDriveTypeList(effNoDriveTypeAutoRun, out typeEnableCount);

            Status = SdRptTbl.StatusType.AUDIT;
            // A count of 1 picks the singular wording. The drive count may be 0 while types are
            // enabled, and that case falls to the plural forms.
            if ((driveEnableCount == 1) && (typeEnableCount == 1))
                Result = "AutoRunRegistry_DriveAndTypeEnabled_LT";
            else if (driveEnableCount == 1)
                Result = "AutoRunRegistry_DriveAndTypesEnabled_LT";
            else if (typeEnableCount == 1)
                Result = "AutoRunRegistry_DrivesAndTypeEnabled_LT";
            else
                Result = "AutoRunRegistry_DrivesAndTypesEnabled_LT";
            // Result holds a format key up to this point and is replaced by the formatted text.
            Result = LtString.Format(Result, driveEnableList, typeEnableList);
        }
        /// <summary>
        /// Create the sub-tests for the logs, based on the statuses of the individual reg vals.
        /// We only want to give one set of correction instructions per 
        /// registry value.
        /// </summary>
        private void CreateSubtests()
        {
            List<string> infoFixes = new List<string>();

            foreach (AutoRunRegValue rv in ValuesToTest)
            {
                switch (rv.Status)
                {
                    case AutoRunRegValue.StatusType.NotCollected:
                        infoFixes.Add(LtString.Format("CheckRegistryValue_LT",
                                                       rv.ValueName, toHex(rv.ExpectedValue), rv.ExpectedValue));
                        break;
                    case AutoRunRegValue.StatusType.NotPresent:
                    // A value found only in HKCU still gets a create instruction, because fixes
                    // are always listed under HKEY_LOCAL_MACHINE.
                    case AutoRunRegValue.StatusType.PresentOnlyInHKCU:
                        // Note that the IS logs identify DWORD regval as a particular type
                        infoFixes.Add(LtString.Format("CreateRegistryValue_LT", "DWORD",
                                                        rv.ValueName, toHex(rv.ExpectedValue), rv.ExpectedValue));
                        break;
                    case AutoRunRegValue.StatusType.WrongType:
                        infoFixes.Add(LtString.Format("DeleteRegistryValueWrongType_LT", rv.ValueName));
                        // A value of the wrong type has to be deleted before it can be recreated
                        // as a DWORD.
                        infoFixes.Add(LtString.Format("CreateRegistryValue_LT", "DWORD",
                                                        rv.ValueName, toHex(rv.ExpectedValue), rv.ExpectedValue));
                        break;
                    case AutoRunRegValue.StatusType.WrongValue:
                        infoFixes.Add(LtString.Format("SetRegistryValue_LT",
                                                        rv.ValueName, toHex(rv.ExpectedValue), rv.ExpectedValue));
                        break;
                    default:
                        // Nothing needs to be done.  Don't even include it in the IS logs.
                        break;
                }
            }
            // The logout notice and the registry location are written only when at least one value
            // needs action, so all instructions appear under a single location line.
            if (infoFixes.Count > 0)
            {
                _Tests.AddTest(SdRptTbl.StatusType.FIX, "AutoRunRegistry_MustLogOut_LT");
                _Tests.AddTest(SdRptTbl.StatusType.FIX, LtString.Format("RegistryLocation_LT", "HKEY_LOCAL_MACHINE" + _RegPath),
                               infoFixes.ToArray()); 
            }
        }

        private string toHex(UInt32 value)
        {
            // Convert the value to hex.  Also need to chop leading zeros.
            // Hex strings for IS logs are upper-case
            return string.Format("0x{0:X}", value);
        }

        private bool IsWinXPOr2003()
        {
            // EPClient item specific
            List<OsType> OsList = new List<OsType>() { OsType.WindowsXP, OsType.WindowsXP_64bit, OsType.Server2003, OsType.Server2003_64bit, OsType.Vista };
            SdSystem _SdSystem = Alvovio.Diag.Tables.DbVarClass<Alvovio.Diag.Os.SdSystem>.Lookup(_Reporter.Db, App.Current.ExecutionDir);
            int Query = OsList.Where(os => _SdSystem.OsType.Equals(os)).Count();
            return (Query > 0);
        }

        private string BuildDriveList(UInt32 drives, out int count)
        {
            count = 0;
            int runSt = -1;
            StringBuilder rslt = new StringBuilder();
            // Vista - treat Network Drive as present
            drives |= 0x04000000;
            for (int i = 0; i < 27; ++i)
            {
                // Bits 0 to 25 map to the letters A to Z.
                if ((drives & (1 << i)) == 0)
                {
                    // Drive letter is Unchecked
                    ++count;
                    if (runSt == -1)
                        runSt = i;
                }
                else
                {
                    // Drive letter is Checked
                    if (runSt >= 0)
                    {
                        // A run of one or two letters is listed as separate letters, and three or
                        // more become a range. For example, clear bits 0 to 3 give "A-D", and
                        // clear bits 0 to 1 give "A, B".
                        if (runSt == i - 1)
                            rslt.AppendDelimited(DriveLetter(i - 1), ", ");
                        else if (runSt == i - 2)
                        {
                            rslt.AppendDelimited(DriveLetter(i - 2), ", ");
                            rslt.AppendDelimited(DriveLetter(i - 1), ", ");
                        }
                        else
                            rslt.AppendDelimited(DriveLetter(runSt) + "-" + DriveLetter(i - 1), ", ");
                    }
                    // Resets on every set bit, so the next clear bit starts a new run.
                    runSt = -1;
                }
            }
            return rslt.ToString();
        }

        private string DriveLetter(int index)
        {
            return "" + (char)('A' + index);
        }

        private string BuildDriveTypeList(UInt32 types, out int count)
        {
            count = 0;
            StringBuilder rslt = new StringBuilder(); 
            for (int i = 0; i < 8; ++i)
            {
                // A clear bit means that drive type is still enabled. For example, 0x91 leaves
                // bits 1, 2, 3, 5 and 6 clear, which gives a count of 5.
                if ((types & (1 << i)) == 0)
                {
                    ++count;
                    rslt.AppendDelimited(DriveType[i], ", ");
                }
            }
            return rslt.ToString();
        }

        // Here are the Drive Type values (for NoDriveTypeAutoRun)
        // Unknown(1)
        // Unknown(2)
        // Removable - drives with removable media (other than floppies)
        // Fixed
        // Network
        // CD-ROM
        // RAM Drive
        // Unknown(0x80)

        private static string[] DriveType =
        {
            "Unknown(1)",
            "Unknown(2)",
            "Removable",
            "Fixed",
            "Network",
            "CD-ROM",
            "RAM",
            "Unknown(0x80)",
        };
        
        /// <summary>
        /// Structure to read and analyze a single AutoRun-related registry value.
        /// </summary>
        private class AutoRunRegValue
        {
            public enum StatusType 
            { 
                NotCollected, 
                NotPresent, 
                WrongType, 
                WrongValue, 
                Correct, 
                PresentOnlyInHKCU,
                NotNeeded,
            };

            /// <summary>
            /// /// Regkey path to things
            /// </summary>
            public string Path { get; set; }

            /// <summary>
            /// /// Value name
            /// </summary>
            public string ValueName { get; set; }

            /// <summary>
            /// /// The significant "bits" of the value to pay attention to.
            /// </summary>
            public UInt32 Mask { get; set; }

            /// <summary>
            /// Value we would expect to see in ActualValue.
            /// </summary>
             public UInt32 ExpectedValue { get; set; }

            /// <summary>
            /// ActualValue of the registry value.
            /// </summary>
             public UInt32? ActualValue { get; set; }
             
            /// <summary>
            /// HKCU value.
            /// </summary>
            public UInt32? HKCUValue { get; set; }

             /// <summary>
             /// Status of the registry value.
             /// </summary>
             public StatusType Status { get; set; }

            /// <summary>
            /// HKCU Status
            /// </summary>
            public StatusType HKCUStatus { get; set; }

            /// <summary>
            /// Fully resolved value if at least one was present.
            /// </summary>
            public UInt32 EffectiveValue
            {
                get
                {
                    // HKLM takes precedence. HKCU is used only when HKLM holds no DWORD, and 0 is
                    // returned when neither does, which reads as everything enabled.
                    if (ActualValue != null)
                        return ActualValue.Value & Mask;
                    else if (HKCUValue != null)
                        return HKCUValue.Value & Mask;
                    else
                        return 0;
                }
            }

            public AutoRunRegValue()
            {
                // The default mask compares all 32 bits. Fields set their own Mask to compare only
                // the low bits.
                Mask = 0xFFFFFFFF;
            }

            /// <summary>
            /// Read the actual registry values and create the appropriate objects.
            /// </summary>
            /// <param name="reporter"></param>
            public void Read(Reporter reporter)
            {
                // Status stays NotCollected unless an HKLM script item exists and is an
                // ScRegValue.
                Status = StatusType.NotCollected;
                ActualValue = null;
                // Check HKLM value
                ScriptItem si;
                ScRegValue sc;
                StRegValue st;
                if (reporter.ScriptItemList.TryGetValue(ValueName, out si))
                {
                    sc = si as ScRegValue;
                    if (sc != null)
                    {
                        // A missing record leaves the value as not collected.
                        StRegValue.TryLookup(reporter.Db, sc.Uid, out st);
                        if (st == null)
                        {
                            Status = StatusType.NotCollected;
                        }
                        else if (!st.IsPresent())
                        {
                            Status = StatusType.NotPresent;
                        }
                        else if (st.Type != RegValueKind.Dword)
                        {
                            Status = StatusType.WrongType;
                        }
                        else
                        {
                            ActualValue = st.DwordValue;
                            // Only the masked bits are compared, so extra high bits in
                            // NoDriveAutoRun still count as correct.
                            if ((ActualValue.Value & Mask) != ExpectedValue)
                            {
                                Status = StatusType.WrongValue;
                            }
                            else
                            {
                                Status = StatusType.Correct;
                            }
                        }
                    }

               }
                // Check HKCU value
                HKCUStatus = StatusType.NotCollected;
                HKCUValue = null;
                // The HKCU script item name is "HkCu" followed by the value name.
                if (reporter.ScriptItemList.TryGetValue("HkCu" + ValueName, out si))
                {
                    ScRegValue hc = si as ScRegValue;
                    if (hc != null)
                    {
                        StRegValue hst;
                        StRegValue.TryLookup(reporter.Db, hc.Uid, out hst);
                        if (hst == null)
                        {
                            HKCUStatus = StatusType.NotCollected;
                        }
                        else if (!hst.IsPresent())
                        {
                            HKCUStatus = StatusType.NotPresent;
                        }
                        else if (hst.Type != RegValueKind.Dword)
                        {
                            HKCUStatus = StatusType.WrongType;
                        }
                        else
                        {
                            HKCUValue = hst.DwordValue;
                            if ((HKCUValue.Value & Mask) != ExpectedValue)
                            {
                                HKCUStatus = StatusType.WrongValue;
                            }
                            else
                            {
                                HKCUStatus = StatusType.Correct;
                            }
                        }
                    }
                } 
                // Without HKCU data the value counts as not collected
                if (HKCUStatus == StatusType.NotCollected)
                {
                    // Missing HKCU data overrides any HKLM result, so the value is NotCollected
                    // even when HKLM is correct.
                    Status = StatusType.NotCollected;
                }
                // Not present in HKLM but present in HKCU
                else if (Status == StatusType.NotPresent && HKCUStatus != StatusType.NotPresent)
                {
                    // This applies only when HKLM is absent. If HKCU has the value with any type
                    // or content, the status becomes PresentOnlyInHKCU, and its correctness lives
                    // in HKCUStatus.
                    Status = StatusType.PresentOnlyInHKCU;
                }
            }
        }
    }
}
