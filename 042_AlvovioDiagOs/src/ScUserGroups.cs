/*
 * Runs each contained ScGroupUserName against this collector's database and folds their results
 * into one status.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Os {
	[System.Windows.Markup.ContentProperty("UserNames")]
	public class ScUserGroups : Framework.Collector {
		public List<ScGroupUserName> UserNames { get; private set; }

		private SdCmdTbl.Status _CmdStatus = SdCmdTbl.Status.Loading;

		public ScUserGroups() {
			UserNames = new List<ScGroupUserName>();
		}

		~ScUserGroups()
		{
			UserNames.Clear();
		}

        public override SdCmdTbl.Status Run() {
			foreach (ScGroupUserName gun in UserNames) {
				try {
					gun.Collect(this);
					// Each child overwrites the status, so the last user's result is returned. A
					// child exception sets Error, and a status still at Loading, as with an empty
					// list, becomes OK.
					_CmdStatus = gun._CmdStatus;
				}
				catch (Exception ex) {
					ex.ReportToAlvovio(Db);
					_CmdStatus = SdCmdTbl.Status.Error;
				}
			}
			if (_CmdStatus == SdCmdTbl.Status.Loading)
				_CmdStatus = SdCmdTbl.Status.OK;

			return _CmdStatus;
        }

		protected override bool AddNameToSource
		{
			get
			{
				return true;
			}
		}
	}
}
