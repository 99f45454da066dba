/*
 * Builds the DLP Endpoint Agent status report from agent status events kept in the diagnostic
 * database. Run opens an EdpaStatusLog over the report's Db. For agent version 12.0 or later, each
 * check compares the newest time of a problem event with that of its recovery event, adding an
 * alert or warning test when the problem is more recent. The AD user-group check queries the agent
 * status table directly for each failed resolution instead. Afterwards the title is picked from
 * Status, and Run always returns Info.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Products.DLP;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	public class RptEDPAStatus : Reporter
	{
		public override string TitleForReporting
		{
			get { return "DLP Endpoint Agent Status."; }
		}
		public override CategoryType Category
		{
			get { return CategoryType.Product; }
		}

		public override string ShortName
		{
			get { return "EDPA"; }
		}

		public override string Overview
		{
			get { return String.Empty; }
		}
		public override string Problem
		{
			get { return String.Empty; }
		}

		public override string Title
		{
			get { return _Title; }
		}

		/// <summary>
		/// A new single-entry knowledge-base list is built on each read.
		/// </summary>
		public override List<RptKb> RptKbList
		{	
			get
			{
				var productName = new ObjectName(this, "EDPA");
				var agentStatusTroubleshootings = new List<RptKb>()
				                                  	{
				                                  		new RptKb("EDPAKBStatus_LT", productName, 0, "Agent Status Troubleshooting",
				                                  		          "http://support.example/business/support/index?page=content&id=TECH186331")
				                                  	};
				return agentStatusTroubleshootings;
			}
		}

		public override SdCmdTbl.Status Run()
		{
			// _StatusLog must be set before the checks run, since every check except
			// ChkADUserGroup reads from it.
			_StatusLog = new EdpaStatusLog(Db);

			var edpaVersion = new SdVersion(SdVersion.Type.Product, SdProd.GetVersion(Db, "EDPA"));

			// The comparison result is tested for greater or equal, so 12.0 itself qualifies;
			// older versions skip every check.
			if (SdVersion.IsResultGreaterThanOrEqual(edpaVersion.CompareTo("12.0")))
			{
				/* EDPA 11.6's OTU does not populate registry with DLP Agent Status events. So no need to process this report 
				 * for those OTUs.
				 * We will collect EDPA Status information only when we find EDPA version 12.0 
				 */
				ChkPluginStatus("Outlook", "outlook_plugin_status", "outlook_plugin_repaired", "outlook_plugin_installation_failed", "outlook_plugin_tampered" );
				ChkPluginStatus("Lotus Notes", "lotusnotes_plugin_status", "lotusnotes_plugin_repaired", "lotusnotes_plugin_installation_failed", "lotusnotes_plugin_tampered" );
				ChkPluginStatus("AIM", "aim_plugin_status", "aim_plugin_repaired", "aim_plugin_installation_failed", "aim_plugin_tampered" );				
				ChkADUserGroup();
				ChkAgentDisabled();
				ChkAgentVersionCompatibility();
				ChkAgentADGroupAttribute();
				ChkAgentADGroupConflict();
				ChkFileSystemDriverStatus();
			}

		
			// The title is reassigned on every run, choosing between the normal and the error
			// title key by Status.
			if (Status == SdRptTbl.StatusType.Pass)
				_Title = "EDPAStatus_LT";
			else
				_Title = "EDPAStatusErr_LT";

			return SdCmdTbl.Status.Info;
		}

		/// <summary>
		/// A time of DateTime.MinValue is treated as no such event in the comparisons below.
		/// </summary>
		private void ChkPluginStatus(string pluginname, string category, string repaired, string failed, string tampered)
		{
			string sText = "";
			DateTime TamperedTime = _StatusLog.LookupLogEventTime(category, tampered, out sText);
			string sTextFailed = "";
			DateTime FailedTime = _StatusLog.LookupLogEventTime(category, failed, out sTextFailed);
			string sTextRepaired = "";
			DateTime RepairedTime = _StatusLog.LookupLogEventTime(category, repaired, out sTextRepaired);

			// With neither a tampered nor a failed event there is nothing to report, whatever the
			// repaired time.
			if (TamperedTime == DateTime.MinValue && FailedTime == DateTime.MinValue) return;

			// Example: tampered at 10:00 and repaired at 09:00 alerts, while repaired at 11:00
			// does not; with no repaired event any tampered time beats MinValue and alerts. The
			// two checks are independent, so one plugin can get both tests under the same name.
			if(TamperedTime > RepairedTime)
			{
				AddTest(new RptTestSingleCol("DLPPluginStatus" + pluginname, SdRptTbl.StatusType.Alert, LtString.Format("PluginTampered_LT", pluginname )));
			}
			if( FailedTime > RepairedTime )
			{
				AddTest(new RptTestSingleCol("DLPPluginStatus" + pluginname, SdRptTbl.StatusType.Alert, LtString.Format("PluginInstallFailed_LT", pluginname)));
			}
		}
		/// <summary>
		/// For each failed AD user-group resolution, newest first, the description is taken as the
		/// user text and a successful resolution for it is sought. No success at all, or a success
		/// older than that failure, adds an alert. Several failures for one user can add several
		/// alerts, and an exception ends the loop but keeps tests already added.
		/// </summary>
		private void ChkADUserGroup()
		{
			try
			{
				var getADUserGroup = new Sql(Db, DLPAgentStatusTbl.ToString());
				getADUserGroup.AddField(DLPAgentStatusTbl.Time_LTH);
				getADUserGroup.AddField(DLPAgentStatusTbl.Description_LTH);
				getADUserGroup.AddOrderBy(DLPAgentStatusTbl.Time_LTH, Sql.OrderBy.Descending);

				getADUserGroup.Where = new SqlWhere(@"Category_LTH = 'ad_usergroupresolution' and Subcategory_LTH = 'ad_usergroupresolution_failed'");

				var rs = getADUserGroup.ExecuteRows();

				if (rs != null && rs.Rows.Count > 0)
				{
					foreach (DataRow row in rs.Rows)
					{
						// Columns follow AddField order: 0 is Time_LTH and 1 is Description_LTH.
						var user = row[1].ToString();
						var failtime = SdConvert.ChangeType<DateTime>(row[0]);

						var getADUserGroupSucces = new Sql(Db, DLPAgentStatusTbl.ToString());
						getADUserGroupSucces.AddField(DLPAgentStatusTbl.Time_LTH);
						getADUserGroupSucces.AddField(DLPAgentStatusTbl.Description_LTH);
						getADUserGroupSucces.AddOrderBy(DLPAgentStatusTbl.Time_LTH, Sql.OrderBy.Descending);

						// Single quotes in the user text are doubled so it stays inside the SQL
						// string literal; the match is a substring LIKE on the success
						// description.
						getADUserGroupSucces.Where = new SqlWhere(@"Category_LTH = 'ad_usergroupresolution' and Subcategory_LTH = 'ad_usergroupresolution_succeeded' and Description_LTH LIKE '%" + user.Replace("'", "''") + "%'");

						var rsSucces = getADUserGroupSucces.ExecuteRows();
						if (rsSucces == null || rsSucces.Rows.Count <= 0)
						{
							AddTest(new RptTestSingleCol("EDPAADUser", SdRptTbl.StatusType.Alert, LtString.Format("ADUserResolutionFailed_LT", user)));
							continue;
						}
						// Rows are ordered by time descending, so only the newest success is
						// compared. Example: a failure at 08:00 and latest success at 07:00 gives
						// an alert.
						DateTime succestime = SdConvert.ChangeType<DateTime>(rsSucces.Rows[0][0]);

						if (failtime > succestime)
						{
							AddTest(new RptTestSingleCol("EDPAADUser", SdRptTbl.StatusType.Alert, LtString.Format("ADUserResolutionFailed_LT", user)));
						}
					}
				}
			}
				// ReSharper disable once EmptyGeneralCatchClause
			catch { }
		}
		/// <summary>
		/// Alerts when the latest successful disable task is newer than the latest successful
		/// enable; with no disable event nothing is added.
		/// </summary>
		private void ChkAgentDisabled()
		{
			string sText = "";
			DateTime disableTime = _StatusLog.LookupLogEventTime("troubleshooting_task_status", "disable_task_succeeded", out sText);
			string sEnableText = "";
			DateTime enableTime = _StatusLog.LookupLogEventTime("troubleshooting_task_status", "enable_task_succeeded", out sEnableText);

			if (disableTime > DateTime.MinValue)
			{
				if (disableTime > enableTime)
				{
					AddTest(new RptTestSingleCol("DLPAgentDisabled", SdRptTbl.StatusType.Alert, "AgentDisabled_LT"));
				}
			}
		}
		/// <summary>
		/// Incompatible and old-agent events are each compared with the latest compatible event;
		/// incompatibility raises a Warning and an old agent an Alert, and both can be added under
		/// the same test name.
		/// </summary>
		private void ChkAgentVersionCompatibility()
		{
			string sAgentIncomapatibleText = "";
			DateTime AgentIbcompatible = _StatusLog.LookupLogEventTime("software_compatibility", "agent_is_incompatible ", out sAgentIncomapatibleText);
			string sAgentCompatibleText = "";
			DateTime AgentCompatible = _StatusLog.LookupLogEventTime("software_compatibility", "agent_is_compatible", out sAgentCompatibleText);
			string sAgentOldText = "";
			DateTime OldAgent = _StatusLog.LookupLogEventTime("software_compatibility", "agent_is_old", out sAgentOldText);

			if (AgentIbcompatible > DateTime.MinValue)
			{
				if (AgentIbcompatible > AgentCompatible)
				{
					AddTest(new RptTestSingleCol("DLPAgentVersionMismatch", SdRptTbl.StatusType.Warning, "AgentVersionIncompatible_LT"));
				}
			}

			if (OldAgent > DateTime.MinValue)
			{
				if (OldAgent > AgentCompatible)
				{
					AddTest(new RptTestSingleCol("DLPAgentVersionMismatch", SdRptTbl.StatusType.Alert, "AgentVersionOld_LT"));
				}
			}
		}
		/// <summary>
		/// Alerts when the latest group-attribute error event is newer than the latest OK event.
		/// </summary>
		private void ChkAgentADGroupAttribute()
		{
			string sText = "";
			DateTime adattributeprsentTime = _StatusLog.LookupLogEventTime("agent_group_attribute_status", "agent_group_attribute_status_error", out sText);
			string sTextAbsent = "";
			DateTime adattributeabsentTime = _StatusLog.LookupLogEventTime("agent_group_attribute_status", "agent_group_attribute_status_ok", out sTextAbsent);

			if (adattributeprsentTime > DateTime.MinValue)
			{
				if (adattributeprsentTime > adattributeabsentTime)
				{
					AddTest(new RptTestSingleCol("DLPAgentADAttribute", SdRptTbl.StatusType.Alert, "AgentGroupAttributeStatus_LT"));
				}
			}
		}
		/// <summary>
		/// Alerts when a group-conflict-present event is newer than the latest conflict-absent
		/// event.
		/// </summary>
		private void ChkAgentADGroupConflict()
		{
			string sText = "";
			DateTime adconflictprsentTime = _StatusLog.LookupLogEventTime("agent_group_conflict_status", "agent_group_conflict_status_present ", out sText);
			string sTextAbsent = "";
			DateTime adconflictabsentTime = _StatusLog.LookupLogEventTime("agent_group_conflict_status", "agent_group_conflict_status_absent", out sTextAbsent);

			if (adconflictprsentTime > DateTime.MinValue)
			{
				if (adconflictprsentTime > adconflictabsentTime)
				{
					AddTest(new RptTestSingleCol("DLPAgentADGroup", SdRptTbl.StatusType.Alert, "AgentGroupConflict_LT"));
				}
			}
		}
		/// <summary>
		/// Alerts when the driver's last down event is newer than its last up event.
		/// </summary>
		private void ChkFileSystemDriverStatus()
		{
			string sDriverDownText = "";
			DateTime driverDownTime = _StatusLog.LookupLogEventTime("file_system_driver", "driver_down", out sDriverDownText);
			string sDriverUpText = "";
			DateTime driverUpTime = _StatusLog.LookupLogEventTime("file_system_driver", "driver_up", out sDriverUpText);

			if (driverDownTime > DateTime.MinValue)
			{
				if (driverDownTime > driverUpTime)
				{
					AddTest(new RptTestSingleCol("DLPAgentFileDriver", SdRptTbl.StatusType.Alert, "AgentFileDriverDown_LT"));
				}
			}
		}

		/// <summary>
		/// Assigned by Run and shared by the event-based checks.
		/// </summary>
		private EdpaStatusLog _StatusLog;

		/// <summary>
		/// Starts as the passing title key; Run replaces it every time.
		/// </summary>
		private string _Title = "EDPAStatus_LT";
	}
}
