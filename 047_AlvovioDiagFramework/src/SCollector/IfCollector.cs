/*
 * Runs a nested list of collectors only when a condition holds. IfCollector.Run asks the
 * subclass's AreCollectorsRun and then executes each child. IfOs tests the current OS type, and
 * IfProduct tests whether a product is installed. The condition is evaluated from
 * ScriptCmd.OnExecute, so Db is open when the subclasses query it.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using System.Xml.Serialization;
using System;
using Alvovio.Help;
using Alvovio.Help.ScriptEngine;
using Alvovio.Diag.Os;

namespace Alvovio.Diag.Framework.SCollector
{
    [ContentProperty("Collectors")]
    public abstract class IfCollector : Collector
    {
        public List<Collector> Collectors { get; set; }
        /// <summary>
        /// Makes GetCmdId append the Name, or a name derived from the script root, to the command
        /// id used for duplicate checks and log rows.
        /// </summary>
        protected override bool AddNameToSource { get { return true; } }
        
        protected abstract bool AreCollectorsRun();

        public IfCollector() { Collectors = new List<Collector>(); }

        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            if (AreCollectorsRun())
            {
                foreach (var collector in Collectors)
                {
                    // Each child is reparented to this collector's parent, so its ancestor lookups
                    // skip the IfCollector and reach the same ScriptRoot; children run in list
                    // order, each through its own OnExecute.
                    collector.SetParent(this.GetParent());
                    collector.Execute();
                }
            }
            // Completed is returned whether or not the children ran.
            return Diag.Tables.SdCmdTbl.Status.Completed;
        }
    }

    public class IfOs : IfCollector
    {
        public enum StateType { RunningOn, NotRunningOn }
        public StateType State { get; set; }
        public List<string> Oses { get; set; }
        public IfOs() { Oses = new List<string>(); }

        protected override bool AreCollectorsRun()
        {
            SdSystem sd_sys = Diag.Tables.DbVarClass<SdSystem>.Lookup(this.Db, ScGlobal.ExecutionDir);
            // Counts exact, case-sensitive matches between the OsType text and the listed names;
            // for example, with the current OsType text listed once the count is 1, so RunningOn
            // runs the children and NotRunningOn skips them.
            int matched_count = Oses.Where(os=>sd_sys.OsType.ToString().Equals(os)).Count();

            return (State == StateType.NotRunningOn ? (matched_count == 0) : !(matched_count == 0));
        }
    }

    public class IfProduct : IfCollector
    {
        public enum StateType { Installed, NotInstalled }
        public StateType State { get; set; }
        public Diag.Tables.SdProd.ProductShortName Product { get; set; }

        protected override bool AreCollectorsRun()
        {
            bool SEPM_running = Diag.Tables.SdProd.IsInstalled(this.Db, Product.ToString());

            // Installed runs the children when the product is installed; NotInstalled runs them
            // when it isn't.
            return (State == StateType.Installed ? SEPM_running : !SEPM_running);
        }
    }
}
