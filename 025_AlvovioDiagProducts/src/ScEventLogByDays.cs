/*
 * Collects Windows event logs for a number of hours derived from the EventLogDays product
 * variable. Run converts that day count to hours in ForHours and always collects the Enterprise
 * Vault log. When ForSupport is set, it also collects the converters, Application and System logs.
 * Each Collect method builds an ScEventLog with the shared ForHours limit and runs it directly
 * under this collector's name, so ForHours must be set before any of them is called.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
    {
    /// <summary>
    /// Scan event logs for a number of hours from the time of the execution of thsi command
    /// </summary>
    public class ScEventLogByDays : Collector
        {
        /// <summary>
        /// Run overwrites this from EventLogDays, so a value set beforehand does not survive Run.
        /// </summary>
        public uint ForHours { get; set; }
        public bool ForSupport { get; set; }
        protected override bool AddNameToSource
            {
            get
                {
                return true;
                }
            }

        public override SdCmdTbl.Status Run()
            {
            // Starts as Failed, but each path below replaces it: OK on success and AccessDenied on
            // any exception.
            SdCmdTbl.Status Retval = SdCmdTbl.Status.Failed;
            try
                {

                // The value is read as a string keyed by ShortName, then converted. For example,
                // "7" gives 7 * 24 = 168 hours. A null string converts to 0, a non-numeric value
                // throws FormatException, and a negative one throws OverflowException; both
                // exceptions end as AccessDenied.
                string EventLogDays = SdProdVar.Get<string>(this.Db, "EventLogDays", this.ShortName);
                ForHours = Convert.ToUInt32(EventLogDays) * 24;
                CollectEVLog();
                if(ForSupport)
                    {
                    CollectEVConvertersLog();
                    CollectApplicationLog();
                    CollectSystemLog();
                    }
                Retval = SdCmdTbl.Status.OK;
                }
            catch (Exception e)
                {
                Retval = SdCmdTbl.Status.AccessDenied;
                // The inner exception text is appended when there is one, so the warning keeps the
                // underlying cause.
                new CmdLogEntry(new ObjectName(this), SdCmdLogTbl.EntryType.Warnings, e.Message + " " + (e.InnerException != null ? e.InnerException.ToString() : string.Empty)).Write(this.Db);
                }
            return Retval;
            }

        /// <summary>
        /// Collect converter event log for last "N" hours
        /// </summary>
        private void CollectEVConvertersLog()
            {
            // Each log gets its own Name and its own DirectCmd label (ConverterLog,
            // ApplicationLog, SystemLog, EVLog), and all of them share the ForHours limit.
            ScEventLog EVConvertersLog = new ScEventLog();
            EVConvertersLog.LogName = "Alvovio Enterprise Vault Converters";
            EVConvertersLog.Name = "EVConverterErrorLog";
            EVConvertersLog.MaxHours = ForHours;
            EVConvertersLog.AddLogNameView = true;
            EVConvertersLog.DirectCmd(new ObjectName(this), "ConverterLog", null);
            }

        /// <summary>
        /// Collect application event log for last "N" hours
        /// </summary>
        private void CollectApplicationLog()
            {
            ScEventLog EVApplicationLog = new ScEventLog();
            EVApplicationLog.LogName = "Application";
            EVApplicationLog.Name = "ApplicationErrorLog";
            EVApplicationLog.MaxHours = ForHours;
            EVApplicationLog.AddLogNameView = true;
            EVApplicationLog.DirectCmd(new ObjectName(this), "ApplicationLog", null);
            }

        /// <summary>
        /// Collect syetem event log for last "N" hours
        /// </summary>
        private void CollectSystemLog()
            {
            ScEventLog EVSystemLog = new ScEventLog();
            EVSystemLog.LogName = "System";
            EVSystemLog.Name = "SystemErrorLog";
            EVSystemLog.MaxHours = ForHours;
            EVSystemLog.AddLogNameView = true;
            EVSystemLog.DirectCmd(new ObjectName(this), "SystemLog", null);
            }

        /// <summary>
        /// Collect Enterprise vault event log for last "N" hours
        /// </summary>
        private void CollectEVLog()
            {
            ScEventLog EVLog = new ScEventLog();
            EVLog.LogName = "Alvovio Enterprise Vault";
            EVLog.Name = "EVErrorLog";
            EVLog.MaxHours = ForHours;
            EVLog.AddLogNameView = true;
            EVLog.DirectCmd( new ObjectName(this), "EVLog", null);
            }
        }
    }
