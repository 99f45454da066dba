/*
 * Collector that finds the installed product's settings and runs a service command over that
 * product's services, returning ERROR after reporting any exception to the database.
 */
using Alvovio.Help;
using Os = Alvovio.Diag.Os;

namespace Alvovio.Diag.Products
{
    public class SelsarexServices : Framework.Collector
    {
        public override Tables.SdCmdTbl.Status Run()
        {
            try
            {
                // With no installed settings found, it runs nothing and still reports INFO.
                if (!(new ProductSettingsFactory().Installed(out var settings)))             //  Should never happen
                    return Tables.SdCmdTbl.Status.INFO;

                var scservices = new Os.ScServices(settings.Services);
                // Because + binds tighter than ??, a non-null Name is used unchanged; otherwise
                // short name "X" gives "XServices".
                scservices.DirectCmd(new Framework.ObjectName(this), Name ?? settings.Prod_ShortName + "Services", null);
                return Tables.SdCmdTbl.Status.INFO;
            }
            catch (System.Exception ex)
            {
                ex.ReportTo(ReportException.To.Db, Db);
                return Tables.SdCmdTbl.Status.ERROR;
            }
        }
    }
}
