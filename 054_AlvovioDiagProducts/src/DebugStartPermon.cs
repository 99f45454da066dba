/*
 * A debug action that turns on a product's PELVEZO performance monitor collection. OnTakeAction
 * builds a command group with an import step followed by a start step, runs the group directly
 * under a name unique to this run, and returns the group's resulting status. StatusText turns the
 * inherited RunStatus into a resource key for display. The base class is told this action needs a
 * reboot, and the run counter is static, so every instance of this class shares it.
 */
using System.ComponentModel;

using SdTableStatus = Alvovio.Diag.Tables.SdCmdTbl.Status;
using ScPELVEZOPerfMons=Alvovio.Diag.Products.PELVEZOPerfMon.ScPELVEZOPerfMons;
using ScPELVEZOPerfMon=Alvovio.Diag.Products.PELVEZOPerfMon.ScPELVEZOPerfMon;
using ExpandBy=Alvovio.Diag.Framework.ExpandBy;
using ScExternalCmd=Alvovio.Diag.Os.ScExternalCmd;

namespace Alvovio.Diag.Products
{
	public class DebugStartPermon: Alvovio.Help.DebugActionItem
	{
		/// <summary>
		/// The action runs without asking the user to confirm.
		/// </summary>
		public override bool ConfirmationRequired	{ get { return false; } }
        /// <summary>
        /// Shared by all instances of this class, so numbering continues across actions for
        /// different products.
        /// </summary>
        private static int serial = 0;
        /// <summary>
        /// Increments before returning, so the first call returns 1, the second 2.
        /// </summary>
        private static int NextSerial()             { return serial = serial + 1; }

		private string _product = "";
		/// <summary>
		/// The product string is only kept as the action's Name; it does not change which commands
		/// are built.
		/// </summary>
		public DebugStartPermon(string product)
            : base(Alvovio.Help.DebugActionRebootType.REBOOT_REQUIRED)
		{
			_product = product;
			}
		protected override SdTableStatus OnTakeAction(BackgroundWorker bw)
		{
			var cmd = new ScPELVEZOPerfMons();
            cmd.Name = "PELVEZOPerfmon_On";
            // The import step is added before the start step because StartCmd's output file name
            // is the one the imported definition creates.
            cmd.Commands.Add( ImportCmd() );
            cmd.Commands.Add( StartCmd() );
            // The suffix makes each run's command name unique, e.g. the second run uses
            // "PELVEZO_PerfMonOn.2".
            cmd.DirectCmd( new Framework.ObjectName(this), "PELVEZO_PerfMonOn." + NextSerial() );
			// Reports the status the group holds after DirectCmd has run it.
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
				// Any status other than INITED, RUNNING or COMPLETE maps to the failed key.
				switch (RunStatus)
				{
					case SdTableStatus.INITED:		return "DebugPerfmonStartAction_LT";
					case SdTableStatus.RUNNING:		return "DebugPerfmonStartingAction_LT";
					case SdTableStatus.COMPLETE:	return "DebugPerfmonStartedAction_LT";
					default:						return "DebugPerfmonStartFailedAction_LT";
				}
			}
		}
        /// <summary>
        /// Builds the import step from an embedded XML resource; the import file path uses
        /// %App.Current.ExecutionDir%, which is expanded as an environment variable.
        /// </summary>
        private ScPELVEZOPerfMon ImportCmd()
        {
            return new ScPELVEZOPerfMon
            {
                Name = "On_Import",
                EmbeddedXMLFile = "Alvovio.Diag.Products.ScriptCommands.pelvezo2008Ex.xml",
                XMLImportFileName = "%App.Current.ExecutionDir%\\pelvezo2008.xml",
                ImportFileExpandBy = ExpandBy.ENVIRONMENT_VARIABLE,
                LogManCommand = ScPELVEZOPerfMon.LogManCommands.IMPORT,
                FileDestination = ScExternalCmd.CollectionDestType.COLLECTION_FILENAME_DIRECT
            };
        }
        private ScPELVEZOPerfMon StartCmd()
        {
            return new ScPELVEZOPerfMon
            {
                Name = "On_Start",
                LogManCommand = ScPELVEZOPerfMon.LogManCommands.START,
                FileDestination = ScExternalCmd.CollectionDestType.COLLECTION_FILENAME_DIRECT,
                OutputFilename = "PELVEZO_PerfMon.etl"
                //this is the default name that is created by importing pelvezo2008.xml
            };
        }
    }
}
