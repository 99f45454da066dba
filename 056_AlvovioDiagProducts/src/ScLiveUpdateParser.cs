/*
 * Collects the LiveUpdate log into the diagnostics database inside one transaction: it finds the
 * common application data folder through OsVarTbl, parses the log file there if it exists, then
 * writes selected LiveupdateLogTbl columns out as a grid view.
 */
using System ;
using System.IO ;
using Alvovio.Diag.Framework ;
using Alvovio.Diag.Tables ;
using Alvovio.Help ;
namespace Alvovio.Diag.Products {
public class ScLiveUpdateParser : Collector {
    public override SdCmdTbl.Status Run() {
    SdCmdTbl.Status cmdStatus = SdCmdTbl.Status.Invalid;
    try {
        Sql.TransactionBegin(Db);

        // SELECT A.Value FROM OsVarTbl AS A WHERE A.Name_LTH = 'CommonApplicationData'
        OsVar vars = OsVar.Lookup(Db, new SqlWhere("Name_LTH='CommonApplicationData'"));
        // If the lookup returns no row, or a null Value, this line throws and the catch block
        // returns FailedToRun.
        string liveupdatePath = System.IO.Path.Combine(vars.Value, "Alvovio\\LiveUpdate\\log.liveupdate");

        // A missing log file is not treated as an error: the transaction is still ended and
        // Invalid is returned.
        if (!System.IO.File.Exists(liveupdatePath))
        {
            cmdStatus = SdCmdTbl.Status.Invalid;
        }
        else
        {
            // The parser runs first, with the same Db inside the open transaction, before the grid
            // view over LiveupdateLogTbl is built.
            LiveUpdateLogParser lup = new LiveUpdateLogParser(Db, liveupdatePath);
            lup.Execute();
            Sql liveupdatelog = new Sql(Db, LiveupdateLogTbl.ToString());
            liveupdatelog.AddFields(new string[] {LiveupdateLogTbl.StartTime_LTH.ToString(), LiveupdateLogTbl.EndTime_LTH.ToString(), 
                LiveupdateLogTbl.ErrorCode_LTH.ToString(), LiveupdateLogTbl.ErrorDetails_LTH.ToString(), LiveupdateLogTbl.AvailableUpdates_LTH.ToString(), 
                LiveupdateLogTbl.SuccessfulUpdates_LTH.ToString(), LiveupdateLogTbl.FailesUpdates_LTH.ToString()});

            ScGridView liveupdateGridView = new ScGridView(liveupdatelog, new ObjectName(this), @"DataByApplication_LT\Alvovio_LT\AlvovioShared_LT\LiveUpdate_LT\SessionInfo_LT");
            liveupdateGridView.Write(Db);
            cmdStatus = SdCmdTbl.Status.Success;
        }

        Sql.TransactionEnd(Db);
        return (cmdStatus);
    }
    catch (Exception e) {
        Sql.TransactionReset(Db);
        e.ReportTo(ReportException.To.Db, Db);
        return (SdCmdTbl.Status.FailedToRun);
    }

}
        }

}
