/*
 * These SharePoint collectors follow the same sequence as the others. They return Ok when the
 * SharePointArch bits are not all set in the stored archive type, return DbNotFound when
 * EVUtils.GetSqlDb yields null, and then copy fixed tables through a SqlTableCollector. ScSPScan
 * then writes a grid view over the copied server-entry table and a flow-document targets view,
 * ignoring any failure of the latter. ScSPExtendedScan only copies three task and service tables.
 */
using System;
using System.Linq;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Os;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
		#region SP
	/// <summary>
		/// Enterprise Vault Table collector for SharePoint
		///</summary>
	public class ScSPScan : Collector
	{
		public override String ProgressOperation
		{
			get
			{
				return SymRes.StAlvovioEVTasks.Get(SymRes.StAlvovioEVTasks.ScSPScan);
			}
		}
		public override SdCmdTbl.Status Run()
		{
			EVArchiveType archType = (EVArchiveType)SdProdVar.Get<Int32>(Db, EVAgent.EVARCHIVETYPE);
			if ((archType & EVArchiveType.SharePointArch) != EVArchiveType.SharePointArch)
			{
				// The arch is not installed, so skip
				return SdCmdTbl.Status.Ok;
			}

			CommonDb sqlDb = EVUtils.GetSqlDb(Db);
			if (sqlDb == null)
			{
				return SdCmdTbl.Status.DbNotFound;
			}
			// Collect SharePoint EV 9 VAUlt DB Table Scan
			SqlTableCollector dsCmd = new SqlTableCollector(sqlDb, Db, ForProduct);

			dsCmd.CollectTable("dbo.SharePointServerEntry");
			dsCmd.CollectTable("dbo.SpPrPolicySettingsEntry");
			dsCmd.CollectTable("dbo.SharePointPolicyEntry");
			dsCmd.CollectTable("dbo.SharePointTLSTarget");
			dsCmd.CollectTable("dbo.SharePointPathTarget");
			dsCmd.CollectTable("dbo.SpPolicyRulesEntry");
			dsCmd.CollectTable("dbo.SpPolicyRulesMetadataEntry");

			// Add a formatted view for dbo.SharePointServerEntry
			AddServerEntryView();
			AddTargetsView();
			return SdCmdTbl.Status.Ok;
		}
		private void AddServerEntryView()
		{
			// This is dbo.SharePointServerEntry with the dot replaced by an underscore, the name
			// queried in the local store.
			string tableName = "dbo_SharePointServerEntry";
			string baseSql =
												"select * from " + tableName;
			Sql sql = new Sql()
			{
				SelectStr = baseSql
			};
			ScGridView scGridView = new ScGridView(sql, new ObjectName(this),
				SymRes.DataByApplication.Get(SymRes.DataByApplication.Alvovio,
				SymRes.DataByApplication.EVAlvovio, "SPArchiving", "SvrEntry"));
			scGridView.Write(Db);
		}
		private void AddTargetsView()
		{
			// Any exception from adding the targets view is swallowed, so Run still returns Ok.
			try
			{
				EVUtils.AddFlowDocCreateClassView(Db, 
					"Alvovio.Diag.Framework.EVSPTargets", 
					"Alvovio.Diag.Framework.EVSPTargets", 
					SymRes.DbDailViews.Get(SymRes.DbDailViews.Docs.ExchMbxPolicy), 
					SymRes.DataByApplication.Get(SymRes.DataByApplication.Alvovio, 
						SymRes.DataByApplication.EVAlvovio, 
						SymRes.DataByApplication.SPArchiving, 
						SymRes.DataByApplication.SPTargets));
			}
			catch (Exception)
			{
				// Just ignore this
			}
		}
	}

	///<summary>
	///Enterprise Vault Extended Table collector for SharePoint
	///</summary>
	public class ScSPExtendedScan : Collector
	{
		public override String ProgressOperation
		{
			get
			{
				return SymRes.StAlvovioEVTasks.Get(SymRes.StAlvovioEVTasks.ScSPScan);
			}
		}
		public override SdCmdTbl.Status Run()
		{
			EVArchiveType archType = (EVArchiveType)SdProdVar.Get<Int32>(Db, EVAgent.EVARCHIVETYPE);
			if ((archType & EVArchiveType.SharePointArch) != EVArchiveType.SharePointArch)
			{
				// The arch is not installed, so skip
				return SdCmdTbl.Status.Ok;
			}
			CommonDb sqlDb = EVUtils.GetSqlDb(Db);
			if (sqlDb == null)
			{
				return SdCmdTbl.Status.DbNotFound;
			}
			SqlTableCollector dsCmd = new SqlTableCollector(sqlDb, Db, ForProduct);
			// Only these three tables are copied. No views are added.
			dsCmd.CollectTable("dbo.SharePointTask");
			dsCmd.CollectTable("dbo.SPSServiceEntry");
			dsCmd.CollectTable("dbo.SPSWorkspaceEntry");
			return SdCmdTbl.Status.Ok;
		}
	}						
						#endregion

}
