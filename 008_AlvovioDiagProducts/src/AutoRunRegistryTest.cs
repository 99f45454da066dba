/*
 * Shared logic for registry policy tests that expect certain bits of a DWORD to be set.
 * ExamineRegistry finds the named script item, loads its stored value from the reporter's database
 * and classifies it by masking with the high value given to the constructor. It falls back to a
 * per-user item only when the machine value is absent. A subclass then reads the protected fields
 * filled here, relevantRegValue and hkcuFound, and can call AddDrivesInfo or AddDriveTypesInfo to
 * turn the masked value into text lists. IsKbInstalled checks the database's update list for one
 * patch ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.Grid;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Framework.Win;
using Alvovio.Diag.Reporting;

namespace Alvovio.Diag.Products
{
    public class AutoRunRegistryTest : TestResultEx
    {
        /// <summary>
        /// VerifyPresenceAndSetting yields only NotPresent, Incorrect or Correct; NoData and
        /// CorrectWarn come from ExamineRegistry.
        /// </summary>
        public enum RegState {NoData, NotPresent, Incorrect, Correct, CorrectWarn};

        private Reporter        _Reporter;
        private uint            _HighValue;

        /// <summary>
        /// Masked value of the reading classed Incorrect; it stays 0 until such a reading occurs.
        /// </summary>
        protected uint          relevantRegValue;
        protected string        includedDrives;
        protected string        unincludedDrives;
        /// <summary>
        /// True only when the HKLM value was absent and the HKCU value was present but Incorrect.
        /// </summary>
        protected bool          hkcuFound;
        protected string        includedDriveTypes;
        protected string        unincludedDriveTypes;

        public AutoRunRegistryTest(Reporter reporter, uint highValue)
        {
            _Reporter           = reporter;
            _HighValue          = highValue;

            includedDrives      = string.Empty;
            unincludedDrives    = string.Empty;
            hkcuFound           = false;
            includedDriveTypes  = string.Empty;
            unincludedDriveTypes= string.Empty;
        }

        protected RegState ExamineRegistry(string hklmValue, string hkcuValue)
        {
            // A missing HKLM script item returns NotPresent without trying the HKCU item.
            RegState    ret_val = RegState.NotPresent;
            ScriptItem  item;
            if (_Reporter.ScriptItemList.TryGetValue(hklmValue, out item))
            {
                ScRegValue value = item as ScRegValue;

                if (value != null)
                {
                    StRegValue   regValue    = StRegValue.Lookup(_Reporter.Db, value.Uid);
                    ret_val = VerifyPresenceAndSetting(regValue);
                    // HKCU is read only when the HKLM value is absent; an HKLM result of Correct
                    // or Incorrect is final.
                    if (ret_val == RegState.NotPresent && _Reporter.ScriptItemList.TryGetValue(hkcuValue, out item))
                    {
                        value = item as ScRegValue;
                        if (value != null)
                        {
                            regValue = StRegValue.Lookup(_Reporter.Db, value.Uid);
                            ret_val = VerifyPresenceAndSetting(regValue);
                            if (ret_val == RegState.Correct)
                            {
                                // A correct setting found only for the current user is downgraded
                                // to CorrectWarn.
                                ret_val = RegState.CorrectWarn;
                            }
                            else
                                if ((ret_val != RegState.NotPresent) && (ret_val != RegState.NoData))
                            {
                                hkcuFound   = true;
                            }
                        }
                        else
                        {
                            // A script item of the wrong type yields NoData, for either key.
                            ret_val = RegState.NoData;
                        }
                    }
                }
                else
                {
                    ret_val = RegState.NoData;
                }
            }
            return ret_val; 
        }

        protected RegState VerifyPresenceAndSetting(StRegValue regValue)
        {
            RegState    ret_val = RegState.NotPresent;
            if (regValue.IsPresent())
            {
                // Bits outside the mask are ignored. With mask 0x3FFFFFF, 0xFFFFFFFF masks to
                // 0x3FFFFFF and is Correct, while 0x3FFFFFB masks to itself and is Incorrect, with
                // that value kept.
                uint        rmv     = regValue.DwordValue & _HighValue;

                if (rmv == _HighValue)
                {
                    ret_val = RegState.Correct;
                }
                else
                {
                    ret_val             = RegState.Incorrect;
                    relevantRegValue    = rmv;
                }
            }

            return ret_val;
        }

        protected void AddDrivesInfo(uint autoRunValue)
        {
            StringBuilder   included    = new StringBuilder();
            StringBuilder   unincluded  = new StringBuilder();
            char            letter      = 'A';
            uint            eachBit     = 1;
            // Bit i maps to letter 'A' + i across 26 bits; e.g. 0x5 gives included "A, C" and puts
            // every other letter in unincluded.
            for (int ii = 0; ii < 26; ii++)
            {
                if ((autoRunValue & eachBit) == eachBit)
                {
                    included.AppendDelimited(letter.ToString(), ", ");
                }
                else
                {
                    unincluded.AppendDelimited(letter.ToString(), ", ");
                }
                eachBit *= 2;
                letter ++;
            }
            includedDrives      = included.ToString();
            unincludedDrives    = unincluded.ToString();
        }

        protected void AddDriveTypesInfo(uint driveTypeValue)
        {
            // Index ii names bit 1 << ii; index 1 has no label and is skipped, so bit 0x2 appears
            // in neither list.
            List<string>    driveTypeStrings    = new List<string> {"DriveTypeUnknown(1)", "", "Removable", "Fixed", "Network", "CDRom", "Ram", "DriveTypeUnknown(80)"};
            StringBuilder   included    = new StringBuilder();
            StringBuilder   unincluded  = new StringBuilder();
            uint            eachBit     = 1;
            for (int ii = 0; ii < 8; ii ++)
            {
                if (ii != 1)
                {
                    if (ii == 7)
                    {   // The documentation says it's 80 hex but doesn't mention 40.  Assume it's a mistake.
                        eachBit = 128;
                    }
                    // Example: 0x95 includes DriveTypeUnknown(1), Removable, Network and
                    // DriveTypeUnknown(80), and leaves Fixed, CDRom and Ram unincluded.
                    if ((driveTypeValue & eachBit) != eachBit)
                    {
                        unincluded.AppendDelimited(driveTypeStrings[ii], " ");
                    }
                    else
                    {
                        included.AppendDelimited(driveTypeStrings[ii], ", ");
                    }
                }
                // Doubling also happens on the skipped index, which keeps eachBit equal to 1 <<
                // ii.
                eachBit *= 2;
            }
            includedDriveTypes      = included.ToString();
            unincludedDriveTypes    = unincluded.ToString();
        }

        protected bool IsKbInstalled(string kb)
        {
            // True only when exactly one update has this patch ID; none or duplicates give false.
            return (from update in MSIOsUpdates.LookupList(_Reporter.Db)
                    where update.PatchID.Equals(kb)
                    select update).Count() == 1;
        }
    }
}
