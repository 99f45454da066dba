/*
 * Dispatches the IIS6 setting of Collect, the enum's only value, to the collector's GatherIIS6 and
 * ignores the status it returns.
 */
using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;


namespace Alvovio.Diag.Os
{
    public class ScIISData
    {
        public enum CollectType { IIS6 }

        #region Public Properties

        public CollectType Collect { get; set; }
        #endregion
        internal void CollectIIS(IISCollector Collector)
        {
            switch (Collect)
            {
                case CollectType.IIS6:
                    Collector.GatherIIS6();
                    return;
            }
        }
    }
}
