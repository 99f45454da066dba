/*
 * Run wraps the subclass's Services list in a Diag.Os.ScServices and calls its DirectCmd, labelled
 * with Name or, when that is null, the runtime type name; Run then returns Ok regardless of the
 * command's outcome.
 */
using System.Collections.Generic;

namespace Alvovio.Diag.Products
{
    public abstract class ScProductServices : Alvovio.Diag.Framework.Collector
    {
        protected abstract List<Alvovio.Diag.Os.ScService> Services { get; }

        protected override bool AddNameToSource { get { return true; } }

        public override Alvovio.Diag.Tables.SdCmdTbl.Status Run()
        {
            var scServices = new Diag.Os.ScServices(Services);

            scServices.DirectCmd(new Alvovio.Diag.Framework.ObjectName(this), Name ?? GetType().Name, null);

            return Diag.Tables.SdCmdTbl.Status.Ok;
        }
    }
}
