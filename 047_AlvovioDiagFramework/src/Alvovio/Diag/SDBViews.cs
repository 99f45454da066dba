/*
 * Registers saved views in the user's database inside one transaction. It writes folder-style
 * views over collected data, adds registry views only when the code platform is Windows, and adds
 * four grid views built from SQL over the command, command-log and view tables. Create opens the
 * database and begins the transaction. It then writes every view and ends the transaction before
 * the using block disposes the connection. The four private helpers write into that same open Db,
 * between TransactionBegin and TransactionEnd.
 */
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Help;
using Alvovio.Help.Globals;
using Alvovio.Diag.Tables;
using Alvovio.Help.Startup;

namespace Alvovio.Diag
{
    public class SdbViews : ICreateSdbViews
    {
        public void Create()
        {
            using (Db db = UserSdb.Current.OpenDb())
            {
                // TransactionEnd at the end of this block closes what this opens, so every view
                // row below is written between the two calls.
                Sql.TransactionBegin(db);
                // This one ObjectName built from the instance is the source for most views below;
                // the helpers and the first two registry views build their own.
                ObjectName objectName = new ObjectName(this);

                new ScView("SdvData.CollectedFiles", objectName, "\\\\\\CollectedFiles_LT\\All_LT").Write(db);
                // The same view name can be written under more than one path, so FileExp and
                // FilePermissions each appear in two places in the view tree.
                new ScView("SdvData.FileExp", objectName, "\\FileExplorer_LT").Write(db);
                new ScView("SdvData.FileExp", objectName, "\\FileExplorer_LT\\AllExaminedFiles_LT").Write(db);
                new ScView("SdvData.MissingFiles", objectName, "\\FileExplorer_LT\\FilesNotFound_LT").Write(db);
                new ScView("SdvData.FilePermissions", objectName, "\\FileExplorer_LT\\FilesWithPermissions_LT").Write(db);
                new ScView("SdvData.FilePermissions", objectName, "Permissions_LT\\FilePermissions_LT").Write(db);

                // Registry views are written only when the running code platform is Windows; other
                // platforms get no registry view paths.
                if (OsProperties.Current.CodePlatform == PlatformId.Windows)
                {
                    new ScView("SdvData.RegExp", new ObjectName(this), "\\RegExplorer_LT").Write(db);
                    new ScView("SdvData.RegExp", new ObjectName(this), "\\RegExplorer_LT\\AllExaminedRegistry_LT").Write(db);
                    new ScView("SdvData.MissingRegistry", objectName, "\\RegExplorer_LT\\MissingRegistry_LT").Write(db);
                    new ScView("SdvData.RegistryPermissions", objectName, "\\RegExplorer_LT\\RegistryWithPermissions_LT").Write(db);
                    new ScView("SdvData.RegistryPermissions", objectName, "Permissions_LT\\RegistryPermissions_LT").Write(db);
                }

                this.BrileRoCmds(db);
                this.BrileRoCmdsLog(db);
                this.BrileRoViews(db);
                this.BrileRoTopCmds(db);
                Sql.TransactionEnd(db);
            }
        }

        private void BrileRoCmds(Db db)
        {
            // Sorted by start time, then by end time, so commands that start together are ordered
            // by when they finished.
            Sql sql = new Sql(db, SdCmdTbl.ToString());
            sql.AddFields(SdCmdTbl.StartTime_LTH, SdCmdTbl.EndTime_LTH, SdCmdTbl.RunStatus_LTH, SdCmdTbl.Source_LTH);
            sql.AddOrderBy(SdCmdTbl.StartTime_LTH, Sql.OrderBy.Ascending);
            sql.AddOrderBy(SdCmdTbl.EndTime_LTH, Sql.OrderBy.Ascending);
            new ScGridView(sql, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\Alvovio Diagnostic Tool\\Cmds_LT").Write(db);
        }

        private void BrileRoTopCmds(Db db)
        {
            var sql = new Sql(db);
            // SQLite strftime('%s', ...) gives Unix seconds, so Secs is the run time: a start of
            // 10:00:00 and an end of 10:00:42 give 42. Sorting descending with limit 50 keeps the
            // 50 longest commands.
            sql.SelectStr = "SELECT (strftime('%s',EndTime_LTH) - strftime('%s',StartTime_LTH)) as Secs, source_lth from sdcmdtbl order by Secs desc limit 50";
            new ScGridView(sql, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\Alvovio Diagnostic Tool\\TopCmdsBySecs_LT").Write(db);
        }

        private void BrileRoCmdsLog(Db db)
        {
            // Log entries are listed oldest first by their time column.
            Sql sql = new Sql(db, SdCmdLogTbl.ToString());
            sql.AddFields(SdCmdLogTbl.Time_LTH, SdCmdLogTbl.Source_LTH, SdCmdLogTbl.EntryType_LTH, SdCmdLogTbl.Entry_LTH);
            sql.AddOrderBy(SdCmdLogTbl.Time_LTH, Sql.OrderBy.Ascending);
            new ScGridView(sql, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\Alvovio Diagnostic Tool\\CmdsLog_LT").Write(db);
        }

        private void BrileRoViews(Db db)
        {
            Sql sql = new Sql(db, SdViewPathTbl.ToString());
            // Fields come from both the path table and the view table, so the join below is needed
            // for the view columns to resolve.
            sql.AddFields(SdViewPathTbl.Path, SdViewTbl.DisplayedBy, SdViewTbl.XmlType, SdViewTbl.XmlAssembly, SdViewTbl.Source, SdViewTbl.XmlObject);
            // Joins each path row to its view through the view row id held in the path table's
            // foreign key.
            sql.Join(Sql.JoinType.DataOnly, SdViewTbl.RowId, SdViewPathTbl.ViewRowIdFK);
            sql.AddOrderBy(SdViewPathTbl.Path, Sql.OrderBy.Ascending);
            new ScGridView(sql, new ObjectName(this), "DataByApplication_LT\\Alvovio_LT\\Alvovio Diagnostic Tool\\Views_LT").Write(db);
        }
    }
}
