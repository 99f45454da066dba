/*
 * Runs a fixed group of seven definition-check reports packaged as resources in Selsarex.dll. Add
 * queues the seven AddReport entries and hands every queued entry to the script file. Run then
 * triggers the inherited RunAdditionalReports and reports Completed. The queued entries live in an
 * instance field that is never cleared, so they persist between calls to Add.
 */
using System.Collections.Generic;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;
using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;

namespace Alvovio.Diag.Products
{
    public class RHC_N360DefinitionCorruption : Reporter, IAddReports
    {
        #region Properties

        public override string ShortName { get { return "N360"; } }

        public override CategoryType Category { get { return CategoryType.Troubleshooting; } }

        public override string Overview { get { return "RHC_N360DefinitionCorruption_Overview_LT"; } }

        /// <summary>
        /// No problem text; the titles and sub-reports carry the result.
        /// </summary>
        public override string Problem { get { return ""; } }

        public override List<RptKb> RptKbList
        {
            get
            {
                // The KB entry's source combines this reporter with its short name.
                ObjectName src = new ObjectName(this, ShortName);
                
                return new List<RptKb> { 
                    new RptKb("RHC_N360DefinitionCorruption_KBTitle_LT", src, 0, "RHC_360DefinitionCorruption_KBPurpose_LT", @"https://support.example/kb/kb20080520094501"),
                };
            }
        }

        #endregion

        #region AddReports
        
        public void Add(ScriptFileLoader seScriptFile, Script script, string scanGuid, string sourceFile)
        {
            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISVirusDefs.xaml"));

            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISAntispamDefs.xaml"));

            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISBASHDefs.xaml"));

            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISIPSDefs.xaml"));

            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISIronRevocationDefs.xaml"));

            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISIronWhitelistDefs.xaml"));

            AddReports.Add(new AddReport("Selsarex.dll", "Alvovio.Diag.Products.Scripts.DefinitionCorruption.RHC_NISSCDDefs.xaml"));

            // Loops over the whole field, not just the seven entries added above, so entries left
            // from earlier calls are passed again.
            foreach (AddReport addReport in AddReports)
            {
                addReport.AddToScriptFile(seScriptFile, script, scanGuid, sourceFile);
            }
        }

        /// <summary>
        /// Instance list filled by Add; nothing here removes entries.
        /// </summary>
        List<AddReport> AddReports = new List<AddReport>();

        #endregion
        
        #region Ctors

        public RHC_N360DefinitionCorruption()
        {
            // One title per outcome, with NotAssigned as the neutral title used before a status is
            // set.
            RptTitleList.AddRange(new RptTitle[] {
                new RptTitle(Diag.Tables.SdRptTbl.StatusType.Ok, "RHC_N360DefinitionCorruption_Title_Ok_LT"),
                new RptTitle(Diag.Tables.SdRptTbl.StatusType.Warning, "RHC_N360DefinitionCorruption_Title_Warning_LT"),
                new RptTitle(Diag.Tables.SdRptTbl.StatusType.Error, "RHC_N360DefinitionCorruption_Title_Error_LT"),
                new RptTitle(Diag.Tables.SdRptTbl.StatusType.NotAssigned, "RHC_N360DefinitionCorruption_Title_LT")
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Always returns Completed once RunAdditionalReports returns, whatever the sub-reports
        /// find.
        /// </summary>
        public override SdCmdTbl.Status Run()
        {
            RunAdditionalReports();

            return Diag.Tables.SdCmdTbl.Status.Completed;
        }
        #endregion
    }
}
