/*
 * Collects Enterprise Vault report files (.txt, .log, .XML, .CSV, .DAT, .HTM) from the Reports
 * folder under the EV install path, limited by the day count in the EventLogDays product variable.
 * Run stores that day count in Logdays first, because CreateScTextFile copies Logdays into each
 * item it builds. The twelve items are then grouped into one ScTextFiles command and run together.
 * Any exception is logged and reported as AccessDenied.
 */
using System;
using System.IO;

using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;




namespace Alvovio.Diag.Products
    {
    public class ScEVReporting : Collector
        {
        /// <summary>
        /// Run sets this before any item is built, and CreateScTextFile reads it into each item's
        /// LastDays.
        /// </summary>
        public int Logdays
            {
            get;
            set;
            }

        public override SdCmdTbl.Status Run()
            {
            try
                {
                this.Logdays = SdProdVar.Get<int>(this.Db, "EventLogDays");
                //EnterpriseVault\Reports
                ScTextFiles ScriptItem = new ScTextFiles();
                ScriptItem.Name = "EVReportFiles";
                ScriptItem.Groups.Add("EVReportFiles");
                // Each extension appears twice: once directly under Reports, and once more below
                // with a \**\ segment after Reports.
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\*.txt", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\*.log", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\*.XML", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\*.CSV", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\*.DAT", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\*.HTM", ExpandBy.Directory));

                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\**\\*.txt", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\**\\*.log", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\**\\*.XML", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\**\\*.CSV", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\**\\*.DAT", ExpandBy.Directory));
                ScriptItem.Items.Add(CreateScTextFile("%EV.InstallPath%\\Reports\\**\\*.HTM", ExpandBy.Directory));

                // Runs the whole group of file items as one command under this collector's object
                // name.
                ScriptItem.DirectCmd(new ObjectName(this));
                return SdCmdTbl.Status.OK;
                }

            //Something went wrong during execution - log the error and it is handled by higher level code
            catch (Exception e)
                {
                new CmdLogEntry(this.Source, SdCmdLogTbl.EntryType.Errors, e.Message).Write(this.Db);
                return SdCmdTbl.Status.AccessDenied;
                }
            }

        /// <summary>
        /// Each item is set up as Windows text in the groups view, refuses executables, reports
        /// errors as warnings, and takes its LastDays from Logdays.
        /// </summary>
        private ScTextFile CreateScTextFile(string Path, ExpandBy Expandby)
            {
            ScTextFile TextFile = new ScTextFile();
            TextFile.Path = Path;
            TextFile.Format = FormatType.WindowsText;
            TextFile.SystemView = SystemView.kGroups;
            TextFile.AllowExecutables = false;
            TextFile.AutoError = ScriptItem.ErrorHandling.Warning;
            TextFile.ExpandBy = Expandby;
            TextFile.LastDays = Logdays;
            return TextFile;
            }
        }
    }
