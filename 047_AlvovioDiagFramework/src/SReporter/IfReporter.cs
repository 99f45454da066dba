using System.Collections.Generic;
using System.Windows.Markup;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Framework.SReporter
{

    /// <summary>
    /// Reporter variant for use with multiple reporters of different script types
    /// </summary>
    [ContentProperty("Reporters")]
    public abstract class IfReporter : ReporterBase
    {
        /// <summary>
        /// Performs initializations stepsin the derived classes
        /// </summary>
        /// <returns>True, if success</returns>
        protected abstract bool AreReportersRun();

        /// <summary>
        /// Gets the title
        /// </summary>
        public override string Title
        {
            get { return string.Empty; }
        }


        /// <summary>
        /// Gets the category
        /// </summary>
        public override CategoryType Category
        {
            get { return CategoryType.Report; }
        }

        /// <summary>
        /// Gets the reporters
        /// </summary>
        public List<ReporterBase> Reporters { get; set; }

        /// <summary>
        /// Gets the test name - concatenate script name
        /// </summary>
        protected override bool AddNameToSource
        {
            get { return true; }
        }


        /// <summary>
        /// Initializes an instance of the <see cref="IfReporter"/> class
        /// with the specified key.
        /// </summary>
        protected IfReporter()
        {
            Reporters = new List<ReporterBase>();
        }


        /// <summary>
        /// Runs the reporter
        /// </summary>
        /// <returns>The success status or error.</returns>
        public override SdCmdTbl.Status Run()
        {
            // When the condition does not hold, the child reporters are skipped and the result is
            // still Success, so the parent is not marked as failed.
            if (!AreReportersRun())
            {
                return SdCmdTbl.Status.Success;
            }

            foreach (ReporterBase reporter in Reporters)
            {
                // transfer the parent collector
                reporter.SetParent(GetParent());
                reporter.Execute();
            }

            return SdCmdTbl.Status.Success;
        }

        /// <summary>
        /// No setup of its own is needed; the work happens in the child reporters.
        /// </summary>
        protected override SdCmdTbl.Status Init()
        {
            return SdCmdTbl.Status.Success;
        }
    }
}
