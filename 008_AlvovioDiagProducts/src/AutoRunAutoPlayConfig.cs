/*
 * Classifies the AutoPlay configuration and adds it to the reporter as a test. RunTest first
 * checks the system's OsType against a fixed list, and on any other OsType nothing is read or
 * reported. On a match it reads two registry values through the reporter's script items and
 * database. It then sets Status and Result from those values and from the given registry config,
 * whose IsAutoRunDisabled SetStatus reads first, and finally passes Create() to the reporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Reporting;
using static Alvovio.Diag.Framework.SdOs;
using SdOs = Alvovio.Diag.Framework.SdOs;

namespace Alvovio.Diag.Products
{
    internal class AutoRunAutoPlayConfig : TestResultEx
    {
        private Reporter                _Reporter;
        private StRegValue              DisableValue;
        private StRegValue              AutorunInfValue;
        private TestsSingleCol          _Tests = new TestsSingleCol(TestsSingleCol.OptionTypes.AppendRows);

        public override string ShortName { get { return "EPClient"; } }
        public AutoRunAutoPlayConfig(Reporter reporter)
        {
            this._Reporter = reporter;
            Tests = _Tests;
        }

        public void RunTest(AutoRunRegistryConfig reg)
        {
            if (IsWin7OrLater())
            {
                CheckConfig(reg);
                // Reporting comes after CheckConfig, so the added test carries the Status and
                // Result just set.
                WriteTest();
            }
        }

        private void CheckConfig(AutoRunRegistryConfig reg)
        {
            ReadValues();
            SetStatus(reg);
        }

        private void WriteTest()
        {
            _Reporter.AddTest(Create());
        }

        private void ReadValues()
        {
            DisableValue        = ReadValue("DisableAutoplay");
            AutorunInfValue     = ReadValue("AutorunINFLegacyArrival");
        }

        /// <summary>
        /// Returns null when the named script item is missing or is not an ScRegValue; otherwise
        /// the stored value is fetched from the reporter's database by the item's Uid.
        /// </summary>
        private StRegValue ReadValue(string script_item_name)
        {
            ScriptItem  item;

            if (_Reporter.ScriptItemList.TryGetValue(script_item_name, out item))
            {
                ScRegValue value = item as ScRegValue;

                if (value != null)
                {
                    return StRegValue.Lookup(_Reporter.Db, value.Uid);
                }
            }

            return null;
        }
        
        private void SetStatus(AutoRunRegistryConfig reg)
        {
            // A disabled autorun in the registry config takes precedence: the AutoPlay values are
            // not examined and the status is MyCmdDontChange.
            if (reg.IsAutoRunDisabled)
            {
                Status  = SdRptTbl.StatusType.MyCmdDontChange;
                Result  = "AutoPlayAutoRunDisabled_LT";
                
                return;            
            }
            
            // If either script item was missing, Status and Result are left as they were before
            // SetStatus.
            if (DisableValue == null || AutorunInfValue == null)
            {
                return;
            }

            string[] options    = new string[] { "MSOpenFolder", "MSPromptEachTime", "MSTakeNoAction" };
            // Counts as disabled only for a present DWORD equal to 1; a string "1" or a DWORD of 2
            // counts as enabled.
            bool is_disabled    = DisableValue.IsPresent() && DisableValue.Type == RegValueKind.DWord && DisableValue.DwordValue == 1;
            // An absent AutorunINFLegacyArrival, or one of the three listed handler names, counts
            // as the legacy setting.
            bool is_legacy      = AutorunInfValue.IsPresent() == false || options.Contains(AutorunInfValue.Value);

            // Only AutoPlay enabled together with a non-listed handler is an Error; e.g.
            // DisableAutoplay absent and AutorunINFLegacyArrival set to another value gives
            // AutoPlayConfiguredUnsafe_LT.
            if ((is_legacy == false) && (is_disabled == false))
            {
                Status = SdRptTbl.StatusType.Error;
                Result = "AutoPlayConfiguredUnsafe_LT";
            }
            else
            {
                // Both remaining cases are Warnings that differ only in Result: DisableAutoplay 1
                // gives AutoPlayDisabled_LT whatever the handler, otherwise the handler is legacy
                // and gives AutoPlayEnabled_LT.
                if (is_disabled == false)
                {
                    Status = SdRptTbl.StatusType.Warning;
                    Result = "AutoPlayEnabled_LT";
                }
                else
                {
                    Status = SdRptTbl.StatusType.Warning;
                    Result = "AutoPlayDisabled_LT";
                }
            }  
          
        }

        /// <summary>
        /// The return value is true only when the system's OsType matches one of the listed
        /// entries.
        /// </summary>
        private bool IsWin7OrLater()
        {
            List<SdOs.OsType> valid_options = new List<SdOs.OsType>()
            {
                OsType.Win7,
                OsType.Win7_64,
                OsType.Win8,
                OsType.Win8_64,
                OsType.Win7Server,
                OsType.Win8Server,
                OsType.Win8_1,
                OsType.Win8_1_64,
            };

            SdSystem    sd_sys      = DbVarClass<SdSystem>.Lookup(_Reporter.Db, App.Current.ExecutionDir);
            int         match       = valid_options.Where(os => sd_sys.OsType.Equals(os)).Count();

            return match > 0;
        }
    }
}
