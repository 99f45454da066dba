/*
 * Records the installed RPM packages. Run logs a Started entry to the user database and queries
 * rpm for each package's name, version, release, size and install date. It inserts one
 * NixInstalledPkg row per package, writes a grid view over those columns and logs Completed.
 * OnPreCollect does nothing, so all the work, including the external command, happens inside Run.
 */
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

using System;

namespace Alvovio.Help.DC
{
    public class ScInstalledPackages : MultiThreadCollector
    {
        #region Constructors
        public ScInstalledPackages() : base()
        {

        }
        #endregion Constructors

        #region Methods
        public override void OnPreCollect()
        {

        }

        public override SdCmdTbl.Status Run()
        {            
            System.Console.WriteLine("Collecting information about Installed Packages...");

            using (var sdb = Globals.UserSdb.Current.OpenDb())
            {
                var logStart = new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.Started, "ScInstalledPackages::Run()");
                logStart.Write(sdb);
            }                    

            // The query format puts '#' between fields and a newline after each package, so each
            // output line is one package with five '#'-separated fields in this order.
            string[] output = NixCmd.StringsOut("rpm", "-qa --queryformat '%{NAME}#%{VERSION}#%{RELEASE}#%{SIZE}#%{INSTALLTIME:date}\n'", StringSplitOptions.RemoveEmptyEntries);

            if (null != output && output.Length > 0)
            {
                using (var tbl = new Sql<NixInstalledPkg>(Db))
                {
                    foreach (var line in output)
                    {
                        // Lines with fewer than five fields are skipped; because empty entries are
                        // removed, an empty field such as a blank release leaves four pieces and
                        // drops the whole line.
                        var columns = line.Split(new char[] { '#' }, StringSplitOptions.RemoveEmptyEntries);
                        if (columns.Length < 5)
                        {
                            continue;
                        }

                        tbl.AddField(NixInstalledPkg.PkgName_LTH, columns[0]);
                        tbl.AddField(NixInstalledPkg.PkgVersion_LTH, columns[1]);
                        tbl.AddField(NixInstalledPkg.PkgRelease_LTH, columns[2]);
                        tbl.AddField(NixInstalledPkg.PkgSize_LTH, Int32.Parse(columns[3]));
                        tbl.AddField(NixInstalledPkg.PkgInstallTime_LTH, columns[4]);

                        tbl.Insert(DbException.Throw.Yes);
                        // Clearing after each insert makes the next package start from an empty
                        // row on the same reused Sql object.
                        tbl.ClearFields();
                    }
                }
            }

            WriteInstallPkgView();

            using (var sdb = Globals.UserSdb.Current.OpenDb())
            {
                var logCompleted = new SdCmdLog(new ObjectName(this), SdCmdLogTbl.EntryType.Completed, "ScInstalledPackages::Run()");
                logCompleted.Write(sdb);
            }

            return SdCmdTbl.Status.OK;
        }

        private void WriteInstallPkgView()
        {
            var sql = new Sql(Db, NixInstalledPkg.ToString());
            sql.AddFields(NixInstalledPkg.PkgName_LTH, NixInstalledPkg.PkgVersion_LTH, NixInstalledPkg.PkgSize_LTH, NixInstalledPkg.PkgRelease_LTH, NixInstalledPkg.PkgInstallTime_LTH);

            var scGrid = new ScGridView(sql, new ObjectName(this), "Os_LT\\Packages_LT\\Installed_LT");
            scGrid.Write(Db);
        }
        #endregion Methods
    }
}
