/*
 * Finds the distinct accounts that configured services log on as and collects group memberships
 * for each. Run looks up each listed ScService in the stored service table and keeps its LogonAs
 * value. It then builds one ScUserGroups command with a ScGroupUserName per account and runs it
 * directly under this collector's name.
 */
using System;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.WinApi;
using Alvovio.Diag.Tables;
using Service = Alvovio.Diag.Tables.Service;
using System.Collections.Generic;
using Alvovio.Help;
using System.Runtime.InteropServices;

namespace Alvovio.Diag.Os {
	[System.Windows.Markup.ContentProperty("Services")]
	public class ScServiceUserGroups : Framework.Collector {
		public List<ScService> Services { get; private set; }

		private List<String> UserList { get; set; }
		public const string WIN_LSA = "localsystem";
        public const string WIN_NSA = "networkservice";
        public const string WIN_LSS = "localservice";

		public ScServiceUserGroups() {
			// Each instance is named with a new GUID, which the child command reuses as its own
			// name.
			this.Name = Guid.NewGuid().ToString();
			UserList = new List<string>();
			Services = new List<ScService>();
		}

		~ScServiceUserGroups() {
			Services.Clear();
			UserList.Clear();
		}

		public override SdCmdTbl.Status Run() {
			Service ServiceList;
			string SrvcLogonAs;
			ScUserGroups GroupCmd;
			ScGroupUserName GroupUserName;
            try
            {
				//Get all users
				//only if they are not null or empty
				foreach (ScService Srvc in Services)
				{
					ServiceList = null;
					ServiceList = Service.Lookup(Db, Srvc.ServiceName);
					if (ServiceList != null)
					{
						SrvcLogonAs = ServiceList.LogonAs;
						// Empty logons, built-in service accounts and repeats are skipped.
						// Comparison uses the lower-cased name, so "NT AUTHORITY\LocalService" is
						// dropped by the localservice check.
						if (!(string.IsNullOrEmpty(SrvcLogonAs) 
                            || SrvcLogonAs.ToLower().Contains(WIN_LSA)
                            || SrvcLogonAs.ToLower().Contains(WIN_NSA)
                            || SrvcLogonAs.ToLower().Contains(WIN_LSS) 
                            || UserList.Contains(SrvcLogonAs.ToLower())))
						{
							UserList.Add(SrvcLogonAs.ToLower());
						}
					}
				}

				//And Collect
				GroupCmd = new ScUserGroups();
				if (UserList.Count > 0)
				{
					GroupUserName = null;
					foreach (string UN in UserList)
					{
						GroupUserName = new ScGroupUserName();
						GroupUserName.UserName = UN;
						GroupCmd.UserNames.Add(GroupUserName);
					}
					GroupCmd.Name = this.Name;
					GroupCmd.DirectCmd(new ObjectName(this), this.Name, null);
				}

				return SdCmdTbl.Status.OK;
			}
			catch (Exception ex) {
				ex.ReportToAlvovio(Db);
				// After a failure, the transaction on Db is rolled back before Error is returned.
				Alvovio.Diag.Framework.Sql.TransactionRollBack(Db);
				return SdCmdTbl.Status.Error;
			}
		}
	}
}
