using System.Windows.Markup;
using Alvovio.Help;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.DC;

namespace Alvovio.Diag.Os
{
    public class ScFiles : FileCollectorBase<ScFile, ViewFiles, ViewFiles>
    {
        /// <summary> Only collect "executables", if supported</summary>
        public bool CollectExecutableOnly { get; set; }

        // Child implementation specifics
        protected override void SetCollectorProperties(IFileInfoCollector collector)
        {
            base.SetCollectorProperties(collector);

            // This only ever turns the flag on; it never sets it to false.
            if (CollectExecutableOnly)
                collector.CollectOnlyExecutables = true;
        }
    }
}
