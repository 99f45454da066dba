/*
 * Gathers one user's domain and local group memberships and stores each one as a row in
 * UserGroupsTbl. Collect normalizes the user name into a bare account, a domain name and a
 * Domain\Account form. It asks GroupFunctions first for domain groups, then for direct and
 * indirect local groups on this machine, and passes each non-empty list to WriteGroupsToDb. The
 * collector given to Collect supplies the database, so Collect must set it before any write.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using System.Collections.Generic;
using Alvovio.Help;

namespace Alvovio.Diag.Os {
	public class ScGroupUserName : Framework.ScriptItem {
		public string UserName { get; set; }

		public SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.Loading;

		private GroupFunctions GroupFuncs;

		public ScGroupUserName() {
			GroupFuncs = new GroupFunctions();
		}

		/// <summary>
		/// Inserts one row per group through a fresh Sql builder; a failed insert is reported and
		/// the remaining groups are still written.
		/// </summary>
		private void WriteGroupsToDb(string _UserName, string _DomainName, List<string> _GroupList, string _GroupType, string _LocalSystemName) {
			Sql<UserGroupsTbl> Ugt;
			foreach (string group in _GroupList) {
				try {
					Ugt = new Sql<UserGroupsTbl>(_scriptCmd.Db);
					Ugt.AddField(UserGroupsTbl.GroupName_LTH, group);
					Ugt.AddField(UserGroupsTbl.DomainName_LTH, _DomainName);
					Ugt.AddField(UserGroupsTbl.UserName_LTH, _UserName);
					Ugt.AddField(UserGroupsTbl.GroupType_LTHD, _GroupType);
					Ugt.AddField(UserGroupsTbl.LocalSystemName_LTH, _LocalSystemName);
					Ugt.Insert();
				}
				catch (Exception ex) {
					ex.ReportToAlvovio(_scriptCmd.Db);
					_CmdStatus = SdCmdTbl.Status.Error;
				}
			}
			_CmdStatus = SdCmdTbl.Status.OK;
		}

		private Collector _scriptCmd;
		[System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, UnmanagedCode = true)]
		public void Collect(Collector scriptCmd) {
			try {
				_scriptCmd = scriptCmd;
				//Check UserName
				if (string.IsNullOrEmpty(this.UserName))
					this.UserName = Environment.GetEnvironmentVariable("UserName");
				//Sometimes the Environment variable returns the user %User%
				if (this.UserName.StartsWith("%") && this.UserName.EndsWith("%"))
					this.UserName = Environment.GetEnvironmentVariable("UserName");

				string MachineName = Environment.GetEnvironmentVariable("ComputerName");

				//Parameters coherency!
				string localUserName = this.UserName;		//This is local and has no slashes
				string readyToGroupLibUserName = this.UserName;	//Has format Domain\Username
				string UserName = this.UserName;		//Original UserName
				string DomainName = Environment.GetEnvironmentVariable("USERDNSDOMAIN");
				if (string.IsNullOrEmpty(DomainName))
					DomainName = MachineName;

				readyToGroupLibUserName = DomainName + "\\" + this.UserName;
				//adjust for UPN
				if (this.UserName.Contains("@")) {
					string[] UN_DM = this.UserName.Split('@');
					DomainName = DomainUser.ResolveDomainFromUPN(this.UserName);
					readyToGroupLibUserName = DomainName + "\\" + UN_DM[0];
					localUserName = UN_DM[0];
				}
				// This check runs after the UPN branch, so a name holding both separators takes
				// its domain and account from the backslash form.
				if (this.UserName.Contains("\\")) {
					string[] UN_DM = this.UserName.Split('\\');
					DomainName = UN_DM[0];
					localUserName = UN_DM[1];
					readyToGroupLibUserName = this.UserName;
				}

				//Domain Groups
				List<string> DomainGroupList = new List<string>();
				// The local variable UserName still holds the name in its given form, and
				// GetDomainGroups does its own parsing of it.
				DomainGroupList = GroupFuncs.GetDomainGroups(UserName);
				if (DomainGroupList.Count > 0) {
					WriteGroupsToDb(localUserName, DomainName, DomainGroupList, "Domain_LT", MachineName);
				}

				//Local Groups, direct and indirect
				List<string> LocalGroupList = new List<string>();
				// NetUserGetLocalGroups receives the Domain\Account form and the indirect flag, so
				// memberships gained through nested groups are included.
				LocalGroupList = GroupFuncs.GetUserLocalGroups(MachineName, readyToGroupLibUserName, GroupFuncs.LG_INCLUDE_INDIRECT);
				if (LocalGroupList.Count > 0) {
					WriteGroupsToDb(localUserName, DomainName, LocalGroupList, "Local_LT", MachineName);
				}

				//Release Memory
				LocalGroupList.Clear();
				DomainGroupList.Clear();
			}
            catch (Exception ex)
            {
				ex.ReportTo(ReportException.To.Exception);
			}
		}
	}
}
