namespace Alvovio.Diag.Os
{
	using System;
	using System.Collections.Generic;

	using System.Windows.Markup;

	using Alvovio.Diag.Framework;
	using Alvovio.Diag.Products;
	using Alvovio.Diag.Tables;
	using Alvovio.Help;

	using Int = System.Int64;

	#region Script Command

	///<summary> Wrapper class to contain multiple Exchange Command and to be used in xaml files for scanning information. </summary>
	[ContentProperty("CmdList")]
	public class ScExchangeCmds : Collector
	{
		public override string ProgressOperation
		{
			get { return "GetExchange_LT".Translate(); }
		}

		protected override bool AddNameToSource
		{
			get { return true; }
		}

		public List<ScExchangeCmd> CmdList { get; private set; }

		public ScExchangeCmds()
			: base()
		{
			CmdList = new List<ScExchangeCmd>();
		}

		public ScExchangeCmds(List<ScExchangeCmd> services)
		{
			CmdList = services;
		}

		/// <summary> Is it in the XAML file? If so its going to happen cause we need to do necessary inforamtion
		/// in running the script command.
		/// </summary>
		/// <returns></returns>
		public override SdCmdTbl.Status Run()
		{

			// BAIL OUT IF NO PRODUCTS ARE INSTALLED
			var isInstalled = SdProd.IsInstalled(Db, "MsftExchange");//Changed reporter to MsftExchange for displaying it in Information Scan and also SupportDiag need not to be updated.
			// Exchange must be installed and be version 2007 or later before any command runs.
			if (!isInstalled)
				return Tables.SdCmdTbl.Status.NA;

			// STOPPING IF NO EXCHANGE INSTALL IS PRESENT
			var exchType = Alvovio.Diag.Products.MsftExchange.GetExchangeType(Db);

			// IF ITS NOT 2007 OR LATER, THEN LEAVE -- WE DON'T DEAL WITH NON-EXCHANGE TYPE INSTALLS
			if (exchType < Alvovio.Diag.Products.MsftExchange.ExchangeVersionType.Exchange2007)
				return SdCmdTbl.Status.NA;

			// ITERATE THROUGH THE LIST OF CMDLETS **IF EXCHANGE IS INSTALLED, OTHERWISE THIS SCRIPT
			// WILL NOT PROCEED PAST THIS POINT**
			Tables.SdCmdTbl.Status status = Tables.SdCmdTbl.Status.Pass;
			Tables.SdCmdTbl.Status cmdStatus;

			foreach (ScExchangeCmd scriptCmd in CmdList)
			{
				// The short name must be set before Collect so that CollectFileToDB writes its
				// variable under this collector.
				scriptCmd.pShortName = ShortName;
				// COLLECT
				cmdStatus = scriptCmd.Collect(this);

				// Any status other than Pass overwrites the overall status, so the last non-Pass
				// result wins. For example, Warning then NotFound then Pass returns NotFound.
				if (cmdStatus != SdCmdTbl.Status.Pass)
					status = cmdStatus;

			}
			return status;
		}
	}
	#endregion  Script Command
}
