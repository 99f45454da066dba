/*
 * A debug action that turns the PELVEZO performance monitor collection off and leaves no reboot
 * behind (REBOOT_DISABLED). OnTakeAction builds a four-step group: a query, a stop, a delete, then
 * a second query. It runs the group directly under a name unique to this run and returns its
 * status. The factory methods build one configured command each, and QueryCmd is called twice with
 * different names so the before and after query results can be told apart. This class's run
 * counter is static and separate from the start action's, so the "On" and "Off" sequences are
 * numbered independently.
 */
using System.ComponentModel;
using SdTableStatus = Alvovio.Diag.Tables.SdCmdTbl.Status;
using ScPELVEZOPerfMon=Alvovio.Diag.Products.PELVEZOPerfMon.ScPELVEZOPerfMon;
using ScExternalCmd=Alvovio.Diag.Os.ScExternalCmd;
using ProcPriority=System.Diagnostics.ProcessPriorityClass;
using ScPELVEZOPerfMons=Alvovio.Diag.Products.PELVEZOPerfMon.ScPELVEZOPerfMons;

namespace Alvovio.Diag.Products
{
	public class DebugStopPermon: Alvovio.Help.DebugActionItem
	{
		public override bool ConfirmationRequired	{ get { return false; } }
        /// <summary>
        /// Shared by every instance of this class and never reset, so numbering keeps rising across
        /// runs.
        /// </summary>
        private static int serial = 0;
        private static int NextSerial()             { return serial = serial + 1; }

		private string _product = "";
		public DebugStopPermon(string product)
            : base(Alvovio.Help.DebugActionRebootType.REBOOT_DISABLED)
		{
			_product = product;
			}
		/// <summary>
		/// The steps run in the order they are added: query, stop, delete, query.
		/// </summary>
		protected override SdTableStatus OnTakeAction(BackgroundWorker bw)
		{
            var cmd = new ScPELVEZOPerfMons();
            cmd.Name = "PELVEZOPerfmon_Off";
            cmd.Commands.Add(QueryCmd("Pre_OFF_Query"));
            cmd.Commands.Add(StopCmd());
            cmd.Commands.Add(DeleteCmd());
            cmd.Commands.Add(QueryCmd("Post_OFF_Query"));
            // The suffix gives each run a distinct command name, e.g. "PELVEZO_PerfMonOff.1" on the
            // first run.
            cmd.DirectCmd(new Framework.ObjectName(this), "PELVEZO_PerfMonOff." + NextSerial());
			return cmd.CmdStatus;
		}
		public override string Name
		{
			get { return _product; }
		}
		public override string StatusText
		{
			get
			{
				// Statuses other than the three listed fall through to the failed key.
				switch (RunStatus)
				{
					case SdTableStatus.INITED:		return "DebugPerfmonStopAction_LT";
					case SdTableStatus.RUNNING:		return "DebugPerfmonStoppingAction_LT";
					case SdTableStatus.COMPLETE:	return "DebugPerfmonStoppedAction_LT";
					default:						return "DebugPerfmonStopFailedAction_LT";
				}
			}
		}
        /// <summary>
        /// The caller supplies the step name, which is how the pre-stop and post-stop queries
        /// differ.
        /// </summary>
        internal ScPELVEZOPerfMon QueryCmd(string QueryName)
        {
            return new ScPELVEZOPerfMon
            {
                Name = QueryName,
                LogManCommand = ScPELVEZOPerfMon.LogManCommands.QUERY,
                FileDestination = ScExternalCmd.CollectionDestType.COLLECTION_FILENAME_DIRECT
            };
        }

        internal ScPELVEZOPerfMon StopCmd()
        {
            return new ScPELVEZOPerfMon
            {
                Name = "OFF_Stop",
                LogManCommand = ScPELVEZOPerfMon.LogManCommands.STOP,
                FileDestination = ScExternalCmd.CollectionDestType.COLLECTION_FILENAME_DIRECT
            };
        }

        /// <summary>
        /// Runs after the stop step in OnTakeAction.
        /// </summary>
        internal ScPELVEZOPerfMon DeleteCmd()
        {
            return new ScPELVEZOPerfMon
            {
                Name = "OFF_Delete",
                LogManCommand = ScPELVEZOPerfMon.LogManCommands.DELETE,
                FileDestination = ScExternalCmd.CollectionDestType.COLLECTION_FILENAME_DIRECT
            };
        }
    }
}
