/*
 * Builds the autofix for corrupt definitions. When the database flag allows it, the autofix
 * assembles an ordered action list. The UI application and the external command are stopped, and
 * the master service is waited on until it stops. Each definitions reporter's own autofix actions
 * run next. The command and service are then restarted, definitions are awaited in every affected
 * folder and rechecked, and the UI application is started again. Reporters are found by walking
 * the script root's test-section reporters. GetDefsToFix keeps the ones that have work, and
 * GetDefFolders turns each into one wait trigger per product.
 */
using System.Collections.Generic;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework.Win;
using Alvovio.Help;
using Alvovio.Help.AutoFix;
using Alvovio.Help.DC;
using Alvovio.Diag.Products;

namespace Alvovio.Diag.Products
{
    public class AutofixCorruptDefs : Autofix2<RHC_DefinitionCorruptionAll>
    {
        /// <summary>
        /// Returns a key ending in _LT, like Title and Items; keys with that suffix are what
        /// LtString.Format takes elsewhere in this code.
        /// </summary>
        public override string AcceptButton
        { 
            get 
            {
                return "FixDefsAcceptButton_LT"; 
            } 
        }

        public override ICollection<IDebugActionItem> Actions
        { 
            get
            {
                // The database is opened only to read the EnableAutofix flag, with true passed as
                // the fallback, and the using block closes it before any action is built.
                using (Db db = App.Current.Sdb.OpenDb())
                {
                    // A stored false gives null rather than an empty collection.
                    if (DbVar.Get<bool>(db, "EnableAutofix", true) == false)
                        return null;
                }

                // Builds a new list on every read, so each access yields fresh action objects.
                return CreateActions();
            }
        }

        public override string Title
        { 
            get 
            { 
                return "FixDefsTitle_LT";
            }
        }

        public override List<string> Items
        {
            get 
            {
                // A new list is built on every read, holding five item keys in fixed order.
                var items = new List<string>();
                items.Add("FixDefsItem1_LT");
                items.Add("FixDefsItem2_LT");
                items.Add("FixDefsItem3_LT");
                items.Add("FixDefsItem4_LT");
                items.Add("FixDefsItem5_LT");
                return items; 
            }
        }

        /// <summary>
        /// Order is the point here: stop, reporter actions, start, wait, recheck, relaunch. The
        /// reporter actions are placed between the stop and start phases so they run while the
        /// service and UI are down.
        /// </summary>
        private ICollection<IDebugActionItem> CreateActions()
        {
            // This one StartApp instance is passed to StopApp and is also appended as the very
            // last action.
            var startApps = new StartApp("SymCorpUI", false);

            var actionItems = new List<IDebugActionItem>()     
            { 
                new StopApp("SymCorpUI", startApps) { StopOnFailure = true },
                new DebugExecCommand(new ScExternalCmd() {Name = "Stop SMC", ExeName="smc.exe", ExePath = EpSyLinkModel2.GetSMCPath(), ExeOptions = "-stop", RunUnrestricted = true}, DebugActionRebootType.Not_Specified, false) {StopOnFailure = true },
                new DebugWaitForStoppingService("SepMasterService", DebugActionRebootType.Not_Specified) { StopOnFailure = true }
            };

            // Reporters that are not RptDefs, or whose AutofixActions is null, contribute nothing;
            // an empty list adds nothing either.
            foreach (Reporter rptReporter in this.Reporter.GetScriptRoot().RptTestSectionReporters)
            {
                IReporterWithAutofixActions rptWithAutofixActions = rptReporter as IReporterWithAutofixActions;
                RptDefs defsReporter = rptWithAutofixActions as RptDefs;

                if (defsReporter != null && defsReporter.AutofixActions != null)
                {
                    actionItems.AddRange(defsReporter.AutofixActions);
                }
            }

            // The wait step gets triggers computed at build time from GetDefFolders, so it covers
            // only reporters that had actions when the list was made.
            actionItems.AddRange(
                new List<IDebugActionItem>()
                {
                    new DebugExecCommand(new ScExternalCmd() {Name = "Start SMC", ExeName="smc.exe", ExePath = EpSyLinkModel2.GetSMCPath(), ExeOptions = "-start", RunUnrestricted = true}, DebugActionRebootType.Not_Specified, false) {StopOnFailure = true },
                    new DebugWaitForStartingService("SepMasterService", DebugActionRebootType.Not_Specified) { StopOnFailure = true },
                    new WaitForDefs(GetDefFolders()) {StopOnFailure = true},
                    new RecheckDefs(DebugActionRebootType.Not_Specified) { StopOnFailure = true },
                    startApps
                });
                                                                        
            return actionItems;
        }

        /// <summary>
        /// Produces one trigger per product of every reporter from GetDefsToFix, each carrying the
        /// definition directory's native path and the reporter's registry path. A reporter with a
        /// null Def, Def.Dir or product list adds nothing. Example: a reporter listing three
        /// products adds three triggers sharing one path.
        /// </summary>
        private List<WaitForDefTrigger> GetDefFolders()
        {
            var waitForDefTriggerList = new List<WaitForDefTrigger>();

            foreach (RptDefs defsReporter in GetDefsToFix())
            {
                if (defsReporter.Def != null && defsReporter.Def.Dir != null && defsReporter.DefProductList != null)
                {
                    // Both branches add one trigger per product, and a count of zero adds none.
                    if (defsReporter.DefProductList.Count > 1)
                    {
                        foreach (DefProduct defProduct in defsReporter.DefProductList)
                        {
                            waitForDefTriggerList.Add(new WaitForDefTrigger(defsReporter.Def.Dir.NativePath, defsReporter.RegistryPath, defProduct.Product));
                        }
                    }
                    else if (defsReporter.DefProductList.Count == 1)
                    {
                        waitForDefTriggerList.Add(new WaitForDefTrigger(defsReporter.Def.Dir.NativePath, defsReporter.RegistryPath, defsReporter.DefProductList[0].Product));
                    }
                }
            }
            return waitForDefTriggerList;
        }

        /// <summary>
        /// Keeps, in script order, each test-section reporter that has at least one autofix action
        /// and is an RptDefs; a reporter of another type is dropped even when it has actions.
        /// </summary>
        private List<RptDefs> GetDefsToFix()
        {
            var defsToFix = new List<RptDefs>();

            foreach (Reporter rptReporter in this.Reporter.GetScriptRoot().RptTestSectionReporters)
            {
                IReporterWithAutofixActions rptWithAutofixActions = rptReporter as IReporterWithAutofixActions;

                if (rptWithAutofixActions != null && rptWithAutofixActions.AutofixActions != null && rptWithAutofixActions.AutofixActions.Count > 0)
                {
                    RptDefs defsReporter = rptWithAutofixActions as RptDefs;
                    if (defsReporter != null)
                    {
                        defsToFix.Add(defsReporter);
                    }
                }
            }
            return defsToFix;
        }
    }
}
