/*
 * Reports whether debugging or extra logging is switched on for PELVEZO by reading a fixed set of
 * registry values. Run first builds DebugRegInfo from the in-path version product variable.
 * TestDebugStatus then calls IsDebugEnabled, which looks up each value and returns true if any one
 * of them shows debugging on. The result becomes one test row, Error when debugging is on and Ok
 * otherwise. Title picks its key from the reporter Status.
 */
using System;
using System.Collections.Generic;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Help;

using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;
namespace Alvovio.Diag.Products
{
    public class RHC_PELVEZO_DebuggingStatus : Reporter
    {
        /// <summary>
        /// Run fills this before IsDebugEnabled reads it. Each entry names one registry value to
        /// look up.
        /// </summary>
        internal List<RegKeyAndValueType> DebugRegInfo;

        /// <summary>
        /// Groups the key path, value name and view needed for one StRegValue lookup, so an entry
        /// can be read through SystemView.Wow32 while the rest use SystemView.Native.
        /// </summary>
        internal struct RegKeyAndValueType
        {
            internal string RegistryKey;
            internal string RegistryValue;
            internal SystemView RegistryView;

            internal RegKeyAndValueType(string KeyName, string ValueName,
                                        SystemView RegView)
            {
                this.RegistryKey = KeyName;
                this.RegistryValue = ValueName;
                this.RegistryView = RegView;
            }
        }

        protected override bool AddNameToSource
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Returns ForProduct, the same value InitReport assigns to Name, so the KB entity and the
        /// reporter name agree.
        /// </summary>
        public override string ShortName
        {
            get { return ForProduct; }
        }

        public override CategoryType Category
        {
            get { return CategoryType.CategoryAccessPermission; }
        }

        public override string Overview
        {
            get { return "RHC_PELVEZO_DebuggingStatus_OV_LT"; }
        }

        public override string Problem
        {
            get { return string.Empty; }
        }

        public override string TitleForReporting
        {
            get
            {
                return "Check the debugging status";
            }
        }

        public override string Title
        {
            get
            {
                // Any status other than Ok, including Unknown or Warning, shows the error title.
                if (Status == RptTbl.StatusType.Ok)
                {
                    return ("RHC_PELVEZO_DebuggingStatusOk_LT");
                }
                else
                {
                    return ("RHC_PELVEZO_DebuggingStatusErr_LT");
                }
            }
        }

        public override List<RptKb> RptKbList
        {
            get
            {
                var entity = new ObjectName(this, ShortName);
                return new List<RptKb>() {
                            new RptKb("RHC_PELVEZO_DebuggingStatus_KBTitle_LT",
                                        entity, 0,"","TECH86063")};
            }
        }

        public override void InitReport()
        {
            base.InitReport();
            //Since If there are two product installed then product name for HUB should be PELVEZO
            Name = ForProduct;
        }

        public override Status Run()
        {
            // The list has to be built before TestDebugStatus, because IsDebugEnabled iterates
            // DebugRegInfo. The version is read once here and placed into the key paths.
            DebugRegInfo = SetRegKeyDebugList(GetInlineVersion());
            RptTbl.StatusType tempStatus = RptTbl.StatusType.Ok;
            tempStatus = TestDebugStatus();
            // TestDebugStatus returns Ok when debugging is off and Error when it is on. Both
            // differ from Unknown and give Completed, and the finding itself is carried by the
            // test row.
            if (tempStatus != RptTbl.StatusType.Unknown)
                return SdCmdTbl.Status.Completed;

            return SdCmdTbl.Status.Completed_FoundProblem;
        }

        private RptTbl.StatusType TestDebugStatus()
        {
            RptTbl.StatusType tempStatus = RptTbl.StatusType.Ok;

            if (IsDebugEnabled())
            {
                tempStatus = RptTbl.StatusType.Error;
                // Both messages use the same text key and differ only in the last pipe-separated
                // argument: empty here and "not" in the Ok branch.
                AddTest(new RptTestSingleCol("DebugLogStatus", RptTbl.StatusType.Error,
                            "| RHC_PELVEZO_DebuggingStatus_Debug_LT| "));
            }
            else
            {
                AddTest(new RptTestSingleCol("DebugLogStatus", RptTbl.StatusType.Ok,
                            "| RHC_PELVEZO_DebuggingStatus_Debug_LT|not "));
            }
            return tempStatus;
        }

        private bool IsDebugEnabled()
        {
            bool isEnabled = false;
            string inLineValue = SdProdVar.Get<string>(Db, "PELVEZO.InPathVersion");

            // There is no early exit. Every value is looked up, and once one of them sets
            // isEnabled it stays true. Values that are not present are skipped.
            foreach (RegKeyAndValueType _RegInfo in DebugRegInfo)
            {
                StRegValue RegInfo = StRegValue.LookupByPath(Db,
                                        new RegPath(_RegInfo.RegistryKey),
                                            _RegInfo.RegistryValue,
                                                _RegInfo.RegistryView);

                if (RegInfo.IsPresent())
                {
                    // A value whose name contains "Parameters" is read as a string and tested
                    // case-insensitively for "debuglevel 1". Every other value counts as enabled
                    // only when its integer value is exactly 1, so 0 or 2 leave it off.
                    if (RegInfo.Name.ToLower().Contains("Parameters".ToLower()))
                    {
                        if (RegInfo.Value.ToLower().Contains("debuglevel 1".ToLower()))
                        {
                            isEnabled = true;
                        }
                    }
                    else if (RegInfo.IntValue == 1)
                    {
                        isEnabled = true;
                    }
                }
            }
            return isEnabled;
        }

        /// <summary>
        /// Returns the in-path version product variable as a key-path segment. Whatever SdProdVar
        /// returns goes into the paths unchanged.
        /// </summary>
        internal string GetInlineVersion()
        {
            string InlineVersion = string.Empty;
            InlineVersion = SdProdVar.Get<string>(Db, "PELVEZO.InPathVersion");
            return InlineVersion;
        }

        /// <summary>
        /// Builds the key list with the in-path version inserted. For a version "7.0" the first key
        /// would be HKEY_LOCAL_MACHINE\SOFTWARE\Alvovio\PELVEZO\7.0\Server. An empty version yields
        /// paths with an empty segment.
        /// </summary>
        internal List<RegKeyAndValueType> SetRegKeyDebugList(string InLineVersion)
        {
            // Entry 3 is the only path without the version segment, and entry 4 is the only one
            // read through SystemView.Wow32. The others are native-view values under the versioned
            // Server key or its Components\SMTP subkey. Only entry 3, named Parameters, gets the
            // string test in IsDebugEnabled.
            return new List<RegKeyAndValueType>
                                {            /*1*/ new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server", "CMDDebugEnabled", SystemView.Native),
                                             /*2*/ new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server", "LogAllFailures", SystemView.Native),
                                             /*3*/ new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SYSTEM\\CurrentControlSet\\Services\\MSExchangeIS\\VirusScan",
                                                            "Parameters", SystemView.Native),
                                             /*4*/ new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server\\Components\\SMTP", "TransportAgentDebugOutput", 
                                                            SystemView.Wow32),
                                             /*5*/ new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server", "LogAllSerialScanData", SystemView.Native),
                                             /*6*/ new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server", "LogEWSFailures", SystemView.Native),
                                             /*7*/ new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server", "EWSTraceEnabled", SystemView.Native),
                                             /*8*/ new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server\\Components\\SMTP", "DumpSmtpStreamPreProcessing", 
                                                            SystemView.Native),
                                             /*9*/ new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server\\Components\\SMTP", "DumpSmtpEnvelopeProperties", 
                                                            SystemView.Native),
                                            /*10*/  new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server\\Components\\SMTP", "DumpSmtpStreamPostProcessing", 
                                                            SystemView.Native),
                                            /*11*/  new RegKeyAndValueType("HKEY_LOCAL_MACHINE\\SOFTWARE\\Alvovio\\PELVEZO\\" 
                                                            + InLineVersion + "\\Server\\Components\\SMTP", "DumpMsgOnEOD", SystemView.Native) 
                                            };
        }
    }
}
