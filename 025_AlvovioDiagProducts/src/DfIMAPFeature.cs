/*
 * Records whether IMAP is provisioned and enabled as an EV.IMAP product variable, using one
 * yes-or-no query against the database from EVUtils.GetSqlDb. Run reports Failed only when no
 * connection can be obtained; otherwise it reports NotApplicable whatever the query found.
 */
using System;
using System.Data;

using Alvovio.Diag;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
    public class DfIMAPFeature : DataFormatter
    {
        public override SdCmdTbl.Status Run()
        {
            bool bResultDetected = false;
            DataTable dtResult = null;
            try
            {
                // Both branches of the IF select a single row, so a successful run always yields
                // one row whose Result text becomes the variable's value.
                string query = @"IF EXISTS(select top 1 * from dbo.MailConnectUserEntry where PolicyIdentity is not null)
                                and EXISTS (select top 1 * from dbo.ComputerEntry where EnabledForIMAP = 1 and IMAPEndPointEntryId is not null)
                                       select 'Provisioned and enabled' as Result
                                ELSE
                                      select 'Not provisioned and enabled' as Result";

                CommonDb sql = EVUtils.GetSqlDb(Db);
                if (sql == null)
                {
                    new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Error, "Not able to connect to database").Write(Db);
                    new SdProdVar("EV", "EV.IMAP", SdProdVarTbl.ValueType.Series, "Unable to determine").Write(Db);
                    return SdCmdTbl.Status.Failed;
                }

                dtResult = Sql.ExecuteRows(sql, query, DbException.Throw.Exception);
                if (dtResult != null && dtResult.Rows.Count > 0)
                {
                    bResultDetected = true;
                }
            }
            catch { }

            // bResultDetected stays false after any exception caught above, so a query error is
            // recorded as Not Applicable rather than failing the command.
            if (bResultDetected)
            {
                new SdProdVar("EV", "EV.IMAP", SdProdVarTbl.ValueType.Series, dtResult.Rows[0]["Result"].ToString()).Write(Db);
            }
            else
            {
                new SdProdVar("EV", "EV.IMAP", SdProdVarTbl.ValueType.Series, "Not Applicable").Write(Db);
            }

            return SdCmdTbl.Status.NotApplicable;
        }
    }
}
