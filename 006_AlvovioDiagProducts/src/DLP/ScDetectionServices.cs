/*
 * Collects the state of the detection services. The sealed subclass supplies the service list, and
 * the abstract base runs a ScServices command over it when Run is called.
 */
namespace Alvovio.Diag.Products.DLP
{
    using System;
    using System.Collections.Generic;
    using Alvovio.Diag.Framework;
    using Alvovio.Diag.Os;
    using Alvovio.Diag.Tables;
    using Alvovio.Help;

    public sealed class ScDetectionServices : ScDlpServices
    {
        /// <summary>
        /// Builds a new DetectionServices on each access, but the list it returns is the shared
        /// static one.
        /// </summary>
        protected override List<ScService> Services { get { return new DetectionServices().List; }}
    }

    public abstract class ScDlpServices : Collector
    {
        public enum ServicesType
        {
            ForThisSystem
        }

        protected abstract List<ScService> Services { get; }
        protected override bool AddNameToSource { get { return true; } }

        public ServicesType Type { get; set; }

        protected ScDlpServices()
        {
            Type = ServicesType.ForThisSystem;
        }

        public override SdCmdTbl.Status Run()
        {
            ScServices svcCmd = null;

            switch (Type)
            {
                case ServicesType.ForThisSystem:
                    svcCmd = new ScServices(Services);
                    break;
            }

            // This is reached only if Type holds a value other than ForThisSystem; the collector
            // then reports success without checking any service.
            if (svcCmd == null)
                return SdCmdTbl.Status.ReportSuccess;

            // Without a Name, the source falls back to the type and mode, e.g.
            // "ScDetectionServices.ForThisSystem".
            svcCmd.DirectCmd(new ObjectName(this), Name ?? string.Format("{0}.{1}", GetType().Name, Type), null);
            return SdCmdTbl.Status.ReportSuccess;
        }
    }


}
