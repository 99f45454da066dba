/*
 * Reports whether one product's Exchange transport agents are placed ahead of another product's.
 * The caller fills the two agent lists and the product name and type strings before Run. Run skips
 * Exchange versions older than 2010. TestPriorities looks up each agent's position in the
 * MSEXCHANGE rows that ScExchangeCmd.ParseToDatabase wrote, adds one table per product, then adds
 * a verdict table built by CheckPriority. Each table is recorded through AddTest, so the findings
 * reach the report as test results rather than through Run's return value.
 */
namespace Alvovio.Diag.Products
{
	using System;
	using System.Data;
	using System.Collections.Generic;

	using Alvovio.Help;
	using Alvovio.Diag.Framework;
	using Alvovio.Diag.Framework.Grid;
	using Alvovio.Diag.Tables;

	using Int = System.Int64;
	using CategoryType = Alvovio.Diag.Database.ProdScan.CategoryType;
	using Status = Alvovio.Diag.Tables.SdCmdTbl.Status;
	using StatusType = Alvovio.Diag.Tables.SdRptTbl.StatusType;

	#region Report

	public class RPT_TransportAgent_Priority : ParameterizedReporter
	{
		#region Public Properties

		public override string ShortName
		{
			get
			{
				// Fixed to the Exchange product, so this report is grouped with Exchange rather
				// than with the products under comparison.
				return "MsftExchange";//Changed reporter to MsftExchange for displaying it in Information Scan and also SupportDiag need not to be updated.
			}
		}

		public override CategoryType Category { get { return CategoryType.SysCfg; } }

		public override string Overview { get { return RptGuid + "_Overview_LT"; } }
		public override string Problem { get { return _Problem; } }

		/// <summary> Title for the generic status. </summary>
		public override string Title { get { return TitleForStatus; } }

		#endregion Public Properties

		#region Composed

		protected override string ReportName { get { return RptGuid; } }

		/// <summary>
		/// Overrides for specific titles 
		/// </summary>
		public override string TitleForReporting { get { return "MSE_Basic_Title"; } }

		#endregion Composed

		public List<TransPortAgentClass> HigherPrioriyTransportAgents { get; set; }
		public List<TransPortAgentClass> LowerPrioriyTransportAgents { get; set; }
		public String HigherTAProductName { get; set; }

		public String LowerTAProductName { get; set; }

		public String HigherTAType { get; set; }

		public String LowerTAType { get; set; }

		//Destructor
		~RPT_TransportAgent_Priority()
		{
			if (LowerPrioriyTransportAgents != null && LowerPrioriyTransportAgents.Count > 0)
				LowerPrioriyTransportAgents.Clear();
			if (HigherPrioriyTransportAgents != null && HigherPrioriyTransportAgents.Count > 0)
				HigherPrioriyTransportAgents.Clear();
		}

		/// <summary>
		/// Resource keys, not display text; LtString.Format fills them with agent names, product
		/// names and types.
		/// </summary>
		private const string TAPFail = "MSE_Agent_Priority_Low_LT";
		private const string TAPPass = "MSE_Agent_Priority_High_LT";
		private const string RptSummaryPass = "MSE_Agent_Priority_Summary_Pass_LT";
		private const string RptSummaryFail = "MSE_Agent_Priority_Summary_Fail_LT";
		private const string TA_ProductName = "MSE_TA_ProductName_LT";

		private string _Problem = String.Empty;
		private string RptGuid = "MSE_TAP";
		private string RptInternalError = "MSE_Agent_Priority_InternalError_LT";

		public RPT_TransportAgent_Priority() : base()
		{
			HigherPrioriyTransportAgents = new List<TransPortAgentClass>();
			LowerPrioriyTransportAgents = new List<TransPortAgentClass>();
		}

		/// <summary> Report
		/// possible exceptions: DbException, BaseException (from called methods)
		/// </summary>
		public override Status Run()
		{

			// The titles embed the product names as they stand when Run is called, so
			// HigherTAProductName and LowerTAProductName must already be set.
			RptTitleList.AddRange(new RptTitle[]{
                // for display: at scan-time, SetShortName property is bound before Title (a bit kludgy).
                new RptTitle(StatusType.Info, LtString.Format("MSE_Agent_Priority_Pass_LT", HigherTAProductName, LowerTAProductName)),
                new RptTitle(StatusType.Error, LtString.Format("MSE_Agent_Priority_Fail_LT", HigherTAProductName, LowerTAProductName)),
                new RptTitle(StatusType.Warning, LtString.Format("MSE_Agent_Priority_Fail_LT", HigherTAProductName, LowerTAProductName)),
                new RptTitle(StatusType.NA, LtStringEx.Translate("MSE_Basic_Title_LT"))
                });

			var status = StatusType.None;
			Status finalStatus = SdCmdTbl.Status.Pass;

			// Exchange older than 2010 makes the report NA and skips all lookups.
			if ((MsftExchange.GetExchangeType(Db)) < Alvovio.Diag.Products.MsftExchange.ExchangeVersionType.Exchange2010)
				finalStatus = SdCmdTbl.Status.NA;

			if (finalStatus != SdCmdTbl.Status.NA)
			{
				// If either list is empty there is nothing to compare, so the report ends as Info
				// and adds no tables. When both lists have entries Run returns Pass; the per-agent
				// verdict is carried only by the tests that TestPriorities adds.
				if (HigherPrioriyTransportAgents.Count > 0 && LowerPrioriyTransportAgents.Count > 0)
					TestPriorities(HigherPrioriyTransportAgents, LowerPrioriyTransportAgents);
				else
					status = StatusType.Unknown;
				if (status == StatusType.Unknown)
					finalStatus = SdCmdTbl.Status.Info;
				else
					finalStatus = SdCmdTbl.Status.Pass;
			}
			return finalStatus;
		}

		#region Members

		internal void TestPriorities(List<TransPortAgentClass> HigherAgents, List<TransPortAgentClass> LowerAgents)
		{
			// The lower product's table is added first and the higher product's second, which sets
			// the order of the first two tables in the report.
			List<TransportStruct> LowerProductInfo = GetTransportAgentInfo(LowerAgents);
			AddTAsToReport(LowerProductInfo, LowerTAProductName);

			List<TransportStruct> HigherProductInfo = GetTransportAgentInfo(HigherAgents);
			AddTAsToReport(HigherProductInfo, HigherTAProductName);
			TestsMultipleCol priorities = new TestsMultipleCol();
			priorities.ShowHeaders = false;
			priorities.ShowGridLines = false;
			priorities.Headers = AddReportHeader();

			StatusType finalStatus = StatusType.Info;
			// CheckPriority sets finalStatus to Info if no agent is flagged and to Warning if one
			// is, and that choice selects the pass or fail summary.
			priorities.Rows.AddRange(CheckPriority(HigherProductInfo, LowerProductInfo, out finalStatus));
			priorities.Sort();
			string summaryCode = (finalStatus == StatusType.Info) ? RptSummaryPass : RptSummaryFail;
			AddTest(new TestResult(RptGuid, finalStatus, LtString.Format(summaryCode, SetShortName), priorities));
		}
		private void AddTAsToReport(List<TransportStruct> TAList, string taListProductName)
		{
			// If a row fails to build, the error is reported and the table is still added with the
			// rows built before it.
			TestsMultipleCol colist = new TestsMultipleCol(true);
			colist.ShowHeaders = false;
			colist.ShowGridLines = false;//For removing the divider line between header and content, so that it will be on par with MTA report column header.
			colist.Headers = AddReportHeader();
			try
			{
				foreach (TransportStruct data in TAList)
				{
					Row dataRow = new Row();
					dataRow.Cells.Add(new TextCell(data.TransportAgent));
					// The tab is placed before the number, so it appears in the text of the second
					// cell.
					dataRow.Cells.Add(new TextCell("\t" + data.TransportPriority.ToString()));
					colist.Rows.Add(dataRow);
				}
			}
			catch (Exception e)
			{
				e.ReportTo();
			}
			AddTest(new TestResult(RptGuid, StatusType.MessageGood, LtString.Format(TA_ProductName, taListProductName), colist));
		}

		/// <summary>
		/// A higher-side agent is flagged when its position number is greater than that of any
		/// lower-side agent. For example, higher [3] against lower [1, 5]: 3 &gt; 1, so it is
		/// flagged.
		/// </summary>
		private List<Row> CheckPriority(List<TransportStruct> HigherTAs, List<TransportStruct> LowerTAs, out StatusType outResult)
		{
			List<Row> rows = new List<Row>();
			// finalResult is not reset for each agent. Once one agent sets Warning, every later
			// row's status cell shows Warning, and outResult is Warning too.
			StatusType finalResult = StatusType.Info;
			try
			{
				foreach (TransportStruct higherTA in HigherTAs)
				{
					String retString = String.Empty;
					Row rowData = new Row();
					Boolean isHigher = false;
					foreach (TransportStruct lowerTA in LowerTAs)
					{
						if (higherTA.TransportPriority > lowerTA.TransportPriority)
						{
							if (isHigher == false)
								isHigher = true;
						}
					}

					if (isHigher)
					{
						finalResult = StatusType.Warning;
						retString = LtString.Format(TAPFail, higherTA.TransportAgent, HigherTAType, LowerTAProductName, LowerTAType);
					}
					else
						retString = LtString.Format(TAPPass, higherTA.TransportAgent, HigherTAType, LowerTAProductName, LowerTAType);
					rowData.Cells.Add(new StatusCell(finalResult));
					rowData.Cells.Add(new TextCell(retString));
					rows.Add(rowData);
				}
			}
			catch (Exception e)
			{
				// On any error the partial rows are discarded and replaced by a single Unknown row
				// that holds the internal-error text.
				e.ReportTo();
				finalResult = StatusType.Unknown;
				rows.Clear();
				Row rowData = new Row();
				rowData.Cells.Add(new StatusCell(finalResult));
				rowData.Cells.Add(new TextCell(RptInternalError.Translate()));
				rows.Add(rowData);
			}
			outResult = finalResult;
			return rows;
		}

		#region Report Generate
		internal List<Header> AddReportHeader()
		{
			List<Header> reportHeader = new List<Header>();
			reportHeader.Add(new Header("MsftOs_RBP_NetworkPorts_Status_LT"));
			reportHeader.Add(new Header("MsftOs_RBP_NetworkPorts_Results_LT"));
			return reportHeader;
		}
		#endregion Report Generate

		/// <summary>
		/// Holds one agent's identity value and its position number as read from MSEXCHANGE.
		/// </summary>
		internal struct TransportStruct
		{
			// IDENTIFIES THE TA BY VALUE IN MSEXCHANGE TABLE
			public String TransportAgent;
			// IDENTIFES TA BY PRIORITY VALUE IN MSEXCHANGE TABLE
			public int TransportPriority;

			public TransportStruct(String _TransportAgent, int _TransportPriority)
			{
				this.TransportAgent = _TransportAgent;
				this.TransportPriority = _TransportPriority;
			}
		}
		/// <summary>
		/// The query selects the Identity values of the TransportAgentFL cmdlet that match one of
		/// the given agent names, OR-ed together. Agents with empty names are left out. On error
		/// the list is returned empty, so the caller sees no agents.
		/// </summary>
		private List<TransportStruct> GetTransportAgentInfo(List<TransPortAgentClass> ListOfAgents)
		{
			List<TransportStruct> transportStructList = new List<TransportStruct>();
			try
			{
				SqlWhere where = new SqlWhere();
				where.And<string>(MSExchangeTbl.sCmdName_LTH, SqlWhere.Operator.Equal, "TransportAgentFL");
				where.And<string>(MSExchangeTbl.sKey_LTH, SqlWhere.Operator.Equal, "Identity");
				SqlWhere taWhere = new SqlWhere();
				foreach (TransPortAgentClass agent in ListOfAgents)
					if (!agent.AgentName.IsNullOrEmpty())
						taWhere.Or<string>(MSExchangeTbl.sValue_LTH, SqlWhere.Operator.Equal, agent.AgentName);
				where.And(taWhere);
				using (Sql sql = new Sql(Db, MSExchangeTbl.ToString()))
				{
					// Column 0 is the node number and column 1 is the value, which is the order
					// used when each row is read below.
					sql.AddFields(MSExchangeTbl.iNodeNumber_LTH, MSExchangeTbl.sValue_LTH);
					sql.Where = where;
					sql.ExecuteRows();
					DataTable dt = sql.ExecuteRows();
					if (dt != null)
					{
						foreach (DataRow d in dt.Rows)
						{
							// The priority is the node number, meaning the 1-based position of the
							// object in the cmdlet's XML output. An agent whose Identity appears
							// in the third Object gets priority 3.
							transportStructList.Add(new TransportStruct(d[1].ToString(), Convert.ToInt32(d[0].ToString())));
						}
					}
				}
			}
			catch (Exception e)
			{
				e.ReportTo();
				transportStructList.Clear();
			}
			return transportStructList;
		}
		#endregion Members
	}
	#endregion Report
}
