/*
 * Collects the AutoRun registry policy values for the local machine and the current user, and
 * turns them into readable drive letter and drive type lists. It stores the object through Write
 * and registers an embedded XAML flow document view for it. Save drives everything: ParseRegValue
 * finds a script item by name, follows its Uid to the stored registry value and applies the
 * supplied parser.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public class AutoRunSettings : DbVarClass<AutoRunSettings>
    {
        protected override String Dll { get { return "EpClient.dll"; } }

        public String DriveHKLM { get; set; }

        public String DriveHKCU { get; set; }

        public String DriveTypeHKLM { get; set; }

        public String DriveTypeHKCU { get; set; }

        // It appears that XML serialization needs a default parameterless constructor.
        public AutoRunSettings() { }

        internal void Save(Reporter reporter)
        {
            // These are keys into reporter.ScriptItemList, not registry paths; the HKCU entries
            // carry an HkCu prefix to keep them apart.
            String NoDriveAutoRunHKLM = "NoDriveAutoRun"; // HKLM [DWORD]:NoDriveAutoRun instead of this long path: "HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\NoDriveAutoRun"
            String NoDriveAutoRunHKCU = "HkCuNoDriveAutoRun"; //HKCU NoDriveAutoRun instead of this long path: "HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Policies\\Explorer\\NoDriveAutoRun"
            String NoDriveTypeAutoRunHKLM = "NoDriveTypeAutoRun"; // HKLM value name for NoDriveTypeAutorun
            String NoDriveTypeAutoRunHKCU = "HkCuNoDriveTypeAutoRun"; // HKCU value name for NoDriveTypeAutorun

            // HKLM Reg values
            DriveHKLM = ParseRegValue(reporter, NoDriveAutoRunHKLM, GetDrivesString);
            DriveTypeHKLM = ParseRegValue(reporter, NoDriveTypeAutoRunHKLM, GetDriveType);

            // HKCU Reg Values
            DriveHKCU = ParseRegValue(reporter, NoDriveAutoRunHKCU, GetDrivesString);
            DriveTypeHKCU = ParseRegValue(reporter, NoDriveTypeAutoRunHKCU, GetDriveType);

            Write(reporter.Db);

            // Flow Doc View
            WriteFlowDocView(reporter);
        }

        private delegate String Parse(Alvovio.Diag.Os.StRegValue entry);

        /// <summary>
        /// Returns "Not Present" when the item name is absent, its Uid is 0 or the stored value is
        /// not present. A present value of 0 gives an empty string from either parser, so the two
        /// cases stay distinguishable.
        /// </summary>
        private String ParseRegValue(Reporter reporter, String itemName, Parse parse)
        {
            ScriptItem scItem;
            if (reporter.ScriptItemList.TryGetValue(itemName, out scItem))
            {
                ScRegValue scRegVal = scItem as ScRegValue;
                if (scRegVal.Uid != 0)
                {
                    StRegValue regVal = StRegValue.Lookup(reporter.Db, scRegVal.Uid);
                    if (regVal.IsPresent())
                    {
                        return parse(regVal);
                    }
                }
            }
            return "Not Present";
        }

        private String GetDrivesString(StRegValue entry)
        {
            StringBuilder result = new StringBuilder();
            char currentDrive = 'A';
            uint currentValue = 0x1; // A
            // Bit i of the DWORD stands for the i-th letter from A, so 26 bits cover A to Z; for
            // example, 0x5 sets bits 0 and 2 and lists A and C.
            for (int i = 0; i < 26; i++)
            {
                if ((entry.DwordValue & currentValue) == currentValue)
                {
                    result.AppendDelimited(currentDrive.ToString(), ", ");
                }
                currentDrive++;
                currentValue *= 2; // 2^i
            }
            return result.ToString();
        }

        private String GetDriveType(StRegValue entry)
        {
            StringBuilder result = new StringBuilder();
            List<String> driveTypes = new List<String>() { "Removable", "Fixed", "Remote", "CD-ROM", "Ram" };
            // The first name maps to bit 0x4 and each next name to the next bit, up to 0x40. Bits
            // outside that range are ignored, so 0x0C lists Removable and Fixed while 0x3 lists
            // nothing.
            uint currentValue = 0x4; // Removable
            for (int i = 0; i < 5; i++)
            {
                if ((entry.DwordValue & currentValue) == currentValue)
                {
                    result.AppendDelimited(driveTypes[i], ", ");
                }
                currentValue *= 2; // 2^i
            }
            return result.ToString();
        }

        private void WriteFlowDocView(Reporter reporter)
        {
            ObjectName autorunObj = new ObjectName();
            // Loads the XAML template embedded in this assembly, writes it as a flow document and
            // uses the returned reference to link the view; the view's category path depends on
            // the runtime's major version.
            String dynamicContent = SdResource.GetString(Assembly.GetExecutingAssembly(), @"Alvovio.Diag.Products.Scripts.AutoRunSettings.xaml");
            long autorunObjRef = new FlowDoc("AutoRunSettings", dynamicContent, autorunObj, SdProd.ProductShortName.EPClient.ToString()).Write(reporter.Db);
            String securityRisk = @"ThreatAnalysis_LT\AutoRunSettings_LT";
            if (Environment.Version.Major == 2)
            {
                // .NET 2.0, which corresponds to 10.3, SEP(M) 2.2 or 3.0
                securityRisk = @"LoadPoint_LT\AutoRunSettings_LT";
            }
            new FlowDocView(autorunObj, securityRisk, autorunObjRef).Write(reporter.Db);
        }
    }
}
