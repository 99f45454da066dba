/*
 * Registers a set of extra report scripts with a scan and reports completion. Add appends seven
 * AddReport entries to the AddReports list, then passes the caller's script loader, script, scan
 * guid and source file to AddToScriptFile on every entry in that list. Run does no checking of its
 * own: it calls RunAdditionalReports and always returns Completed. The constructor supplies one
 * title per status, and RptKbList builds a single Kb entry keyed to this reporter and its
 * ShortName.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database;
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    public class RHC_NISDefinitionCorruption : Reporter, IAddReports
    {
        public override string ShortName
        {
            get { return "NIS"; }
        }

        public override ProdScan.CategoryType Category
        {
            get { return ProdScan.CategoryType.Installation; }
        }
        public override string Overview
        {
            get { return "RHC_NISDefinitionCorruption_Overview_LT"; }
        }
        public override string Problem
        {
            get { return ""; }
        }
        /// <summary>
        /// A new list is built on every read, and its one entry gets an ObjectName made from this
        /// reporter and ShortName.
        /// </summary>
        public override List<RptKb> RptKbList
        {
            get
            {
                ObjectName rptName = new ObjectName(this, ShortName);
                return new List<RptKb>()
                {    
                   new RptKb("RHC_NISDefinitionCorruption_KBTitle_LT", rptName, 0, "RHC_NISDefinitionCorruption_KBPurpose_LT", "https://support.example/sp/en/us/core/current/solutions/kb20080520094501EN_EndUserProfile_en_us?filter=&q=run+liveupdate"),
                    
                };
            }
        }

        /// <summary>
        /// Titles cover Ok, Warning and Error, and Unknown falls back to the general title.
        /// </summary>
        public RHC_NISDefinitionCorruption()
        {
            RptTitleList.AddRange(new RptTitle[]
            {
                new RptTitle(SdRptTbl.StatusType.Ok,             "RHC_NISDefinitionCorruption_Title_Ok_LT"),
                new RptTitle(SdRptTbl.StatusType.Warning,        "RHC_NISDefinitionCorruption_Title_Warning_LT"),
                new RptTitle(SdRptTbl.StatusType.Error,          "RHC_NISDefinitionCorruption_Title_Error_LT"),
                new RptTitle(SdRptTbl.StatusType.Unknown,        "RHC_NISDefinitionCorruption_Title_LT")

            });
        }
        /// <summary>
        /// Add fills this list, and nothing in this class clears it. A second call to Add leaves 14
        /// entries, and its loop hands the first seven to AddToScriptFile again.
        /// </summary>
        List<AddReport> AddReports = new List<AddReport>();

        public override SdCmdTbl.Status Run()
        {
            RunAdditionalReports();
            return SdCmdTbl.Status.Completed;
        }

        /// <summary>
        /// Gets the list of additional reports to run
        /// </summary>
        /// <param name="scanGuid">string containing a guid completely identifying this scan</param>
        public void Add(ScriptFileLoader seScriptFile, Script script, string scanGuid, string sourceFile)
        {
            // All seven entries name the same dll and differ only in the script resource they
            // load.
            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISVirusDefs.xaml"));
            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISAntispamDefs.xaml"));
            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISBASHDefs.xaml"));
            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISIPSDefs.xaml"));
            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISIronRevocationDefs.xaml"));
            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISIronWhitelistDefs.xaml"));
            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISSCDDefs.xaml"));

            // Each entry is added to the same script, loader, scan guid and source file that the
            // caller passed in.
            foreach(AddReport addreport in AddReports)
            {
                addreport.AddToScriptFile(seScriptFile, script, scanGuid, sourceFile);
            }
        }

    }
}
