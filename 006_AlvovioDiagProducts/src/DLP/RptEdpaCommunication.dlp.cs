/*
 * Checks whether the EDPA agent is talking to its server, using the process and network tables in
 * the report database. Run first looks up the agent's process ID, then lists that process's TCP
 * connections as one test. A connection counts as established when its state reads Established_LT,
 * and its remote endpoint is saved as the LogonServer product variable. When connected, the newest
 * auth_failure and connection_active events in the agent status log are compared to report an
 * authentication result. Outcomes are carried by Status and the added tests; Run returns
 * ObjectNotFound on every path.
 */
using System.Collections.Generic;
using System.Data;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;
using Alvovio.Help.Globals;
namespace Alvovio.Diag.Products.DLP
{
  public class RptEdpaCommunication : Reporter
	{
		#region overrides

		public override string TitleForReporting
		{
			get { return "Is the DLP Agent communicating with the DLP server."; }
		}

		public override ProdScan.CategoryType Category
		{
			get
			{
				return ProdScan.CategoryType.Basic;
			}
		}

		public override string ShortName
		{
			get
			{
				return "EDPA";
			}
		}

		public override string Overview
		{
			get
			{
				return "RptEdpaCommunication_Overview_LT";
			}
		}

		public override string Problem
		{
			get
			{
				return string.Empty;
			}
		}

		public override string Title
		{
			get
			{
				// Ok and Error have their own title keys; every other status, such as Ignore,
				// falls to the unknown title.
				switch (Status)
				{
					case SdRptTbl.StatusType.Error:
						return "RptEdpaCommunication_Title_Error_LT";
					case SdRptTbl.StatusType.Ok:
						return "RptEdpaCommunication_Title_Ok_LT";
				}
				return "RptEdpaCommunication_Title_Unknown_LT";
			}
		}

		public override List<RptKb> RptKbList
		{
			get
			{
				return new List<RptKb>();
			}
		}

		public override SdCmdTbl.Status Run()
		{
			int edpaPid;
			// A failed process lookup has already added the not-running test, so nothing else is
			// checked.
			if (!IsEdpaRunning(out edpaPid))
			{
				return SdCmdTbl.Status.ObjectNotFound;
			}
			if (IsClientConnectedToServer(edpaPid))
			{
        // Authentication is only checked once a connection is established.
        ChKAuthenticationFailure();
      }
			else if (IsClient12Plus())
			{
				// For agent version 12 or later, no TCP connection, or one that could not be
				// verified, is reported as Ignore rather than Error.
				Status = SdRptTbl.StatusType.Ignore;
				return SdCmdTbl.Status.ObjectNotFound;
			}
			else
			{
				// Older agents without a connection are reported as an error.
				Status = SdRptTbl.StatusType.Error;
			}
			return SdCmdTbl.Status.ObjectNotFound;
		}

		#endregion overrides

		private bool IsClient12Plus()
		{
			SdVersion version;
			using (var db = UserSdb.Current.Sdb.OpenDb())
			{
				version = new SdVersion(SdVersion.Type.DevelopmentTest, SdProd.GetVersion(db, "EDPA"));
			}
			// The comparison is inclusive, so version 12 itself counts.
			return version.CompareTo(new SdVersion(SdVersion.Type.DevelopmentTest, "12")) >= 0;
		}

		private bool IsEdpaRunning(out int edpaPid)
		{
			try
			{
				var sql = new Sql<ProcessTbl>(Db);
				sql.AddFields(ProcessTbl.ProcessID_LTH);
				sql.Where.And(ProcessTbl.ProcessName_LTH, SqlWhere.Operator.Equal, "edpa");
				// Only an exception from this query marks the agent as not running; the catch adds
				// that test and returns a process ID of 0.
				edpaPid = sql.ExecuteScalar<int>();
			}
			catch
			{
				AddTest(new RptTestSingleCol("EdpaIsNotRunning", SdRptTbl.StatusType.Error, "RptEdpaCommunication_NotRunning_LT"));
				edpaPid = 0;
				return false;
			}
			return true;
		}

		private bool IsClientConnectedToServer(int edpaPid)
		{
			try
			{
				var sql = new Sql<NetworkRowTbl>(Db);
				sql.AddFields(NetworkRowTbl.Protocol_LTH, NetworkRowTbl.State_LTHD, NetworkRowTbl.LocalAddress_LTH, NetworkRowTbl.LocalPort_LTH, NetworkRowTbl.RemoteAddress_LTH, NetworkRowTbl.RemotePort_LTH);
				// Rows are limited to TCP connections owned by the process found in IsEdpaRunning.
				sql.Where.And(NetworkRowTbl.ProcessId_LTH, SqlWhere.Operator.Equal, edpaPid.ToString());
				sql.Where.And(NetworkRowTbl.Protocol_LTH, SqlWhere.Operator.Equal, "TCP");
				// Throw.Yes makes a query failure raise, and the catch below reports that as
				// Unknown.
				var dataTable = sql.ExecuteRows(Framework.DbException.Throw.Yes);
				if (dataTable.Rows.Count > 0)
				{
					var test = new RptTestMultipleCol(
						"Network connection",
						"Networkconnectionstatus_LT",
						new List<TestColHeader>
						{
							new TestColHeader("Protocol_LTHD", SdRptTbl.StatusType.None),
							new TestColHeader("State_LTHD", SdRptTbl.StatusType.None),
							new TestColHeader("EDPALocalPort_LT", SdRptTbl.StatusType.None),
							new TestColHeader("EDPARemotePort_LT", SdRptTbl.StatusType.None),
						}) { Status = SdRptTbl.StatusType.Unknown, Title = "EDPAConnectedTitle_LT" };
					bool isConnected = false;
					foreach (DataRow row in dataTable.Rows)
					{
						var testRow = new TestRow();
						var values = new string[4];
						values[0] = row[0].ToString();
						values[1] = row[1].ToString();
						values[2] = string.Format("{0}:{1}", row[2], row[3]);
						values[3] = string.Format("{0}:{1}", row[4], row[5]);
						// This is an ordinal comparison against the localization key
						// Established_LT; any other state marks the row as Error.
						if (0 == string.Compare(values[1], "Established_LT", System.StringComparison.Ordinal))
						{
							isConnected = true;
							testRow.Status = SdRptTbl.StatusType.Ok;
							// The remote endpoint is written for each established row, so when
							// there are several, the last one processed is written last.
							new SdProdVar("EDPA", "LogonServer", SdProdVarTbl.ValueType.Str, values[3]).Write(Db);
						}
						else
						{
							testRow.Status = SdRptTbl.StatusType.Error;
						}
						testRow.AddValues(values);
						test.AddTestRow(testRow);
					}
					// A single established row is enough for the whole test to be Ok.
					test.Status = isConnected ? SdRptTbl.StatusType.Ok : SdRptTbl.StatusType.Error;
					AddTest(test);
					return isConnected;
				}
        // Reached only when the agent owns no TCP rows.
        AddTest(new RptTestSingleCol("Server Connection", SdRptTbl.StatusType.Error, "EDPANotConnected_LT"));
      }
      catch
      {
        AddTest(new RptTestSingleCol("Server Connection", SdRptTbl.StatusType.Unknown, "EDPANotVerified_LT"));
			}
			return false;
		}

    private void ChKAuthenticationFailure()
    {
      var edpaStatusLog = new EdpaStatusLog(Db);
      string agentNumber;
      // The description of the newest active-connection event is shown as the agent number in the
      // Ok message.
      var establishedTime = edpaStatusLog.LookupLogEventTime("connection_status", "connection_active", out agentNumber);
      var authFailureTime = edpaStatusLog.LookupLogEventTime("connection_status", "auth_failure");
      // A failure counts only if one was logged and it is newer than the last active connection.
      // With no active event, establishedTime is MinValue, so any logged failure is an error.
      if (authFailureTime > System.DateTime.MinValue && authFailureTime > establishedTime)
      {
        AddTest(new RptTestSingleCol("DLPAuthenticationFailure", SdRptTbl.StatusType.Error, "AgentAuthenticationFailed_LT"));
      }
      else
      {
        AddTest(new RptTestSingleCol("DLPAuthenticationFailure", SdRptTbl.StatusType.Ok, Alvovio.Diag.Framework.LtString.Format("AgentAuthenticatedWith_LT", agentNumber)));
      }
    }
  }

}
