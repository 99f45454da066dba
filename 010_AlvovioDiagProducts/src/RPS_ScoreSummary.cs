/*
 * Builds the score summary report: Run sets the title from the stored score, reads the client
 * count, and then adds informational, advisory and per-feature tests. TotalClientCount is read
 * once by ReadNumClients, and every later step that calls .Value on it runs only after Run has
 * checked it for null. The feature rows go through AddScore into a TestScore list, and
 * AddTest(scores) turns that list into one weighted table. That same pass adds to
 * _HypotheticalScore, which AddHypotheticalScoreTest prints only when an advisory test has set
 * _NeedHypotheticalScore, so the table must be built before that last test.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Alvovio.Diag.Database.ProdScan;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Framework.PS;
using Alvovio.Diag.Tables;
using Alvovio.Help.Globals;

namespace Alvovio.Diag.Products
{
	public class RPS_ScoreSummary : Reporter
	{
		/// <summary>
		/// Set by either advisory test when it finds advisories. While it stays false, no
		/// hypothetical score row is added.
		/// </summary>
		private bool _NeedHypotheticalScore;
		/// <summary>
		/// A weighted score from 0 to 1, built up across the feature rows. It is set to 1.0
		/// directly when there are no clients.
		/// </summary>
		private double _HypotheticalScore;

		/// <summary>
		/// Stays empty until Run has formatted it.
		/// </summary>
		private string _Title = "";

		/// <summary>
		/// Null means the client count query failed.
		/// </summary>
		private int? TotalClientCount = null;

		public RPS_ScoreSummary()
		{
		}

		public override string Title
		{
			get { return _Title; }
		}

		public override string Overview
		{
			get { return "EPConsole_RPS_ScoreSummary_Overview_LT"; }
		}

		public override string Problem
		{
			get { return ""; }
		}

		public override List<RptKb> RptKbList
		{
			get { return new List<RptKb>(); }
		}

		public override CategoryType Category
		{
			get { return CategoryType.PRODUCTS; }
		}

		public override string ShortName
		{
			get { return "EPConsole"; }
		}

		public override string FullReportPageName
		{
			get { return EPConsole.ProtectionOverviewPageName; }
		}

		public override SdCmdTbl.Status Run()
		{
			// The title is set before any data checks, so it appears even when the client count is
			// missing.
			_Title = LtString.Format("POScoreIs_LT", GetPOScore());

			ReadNumClients();

			if (TotalClientCount == null)
			{
				AddMissingDataTest("TotalClients");
			}
			else
			{
				string text = LtString.Format("EPConsole_RPS_ScoreSummary_TotalClients_LT", TotalClientCount);
				AddTest(new RptTestSingleCol("TotalClients", SdRptTbl.StatusType.INFORMATIONAL, text));

				AddSEPMAdvisoriesTest();

				// The feature scores divide by the client count, so they are only computed when
				// the count is positive.
				if (TotalClientCount.Value > 0)
				{
					AddClientAdvisoriesTest();

					List<TestScore> scores = new List<TestScore>();

					// Six features share the same weight, so each row's weight share is 10/60,
					// about 17%.
					int weight = 10;

					AddScore(scores, "AV", "SemSite_ServerClient.AVStatusChart", weight);
					AddScore(scores, "FW", "SemSite_ServerClient.FWStatusChart", weight);
					AddScore(scores, "IPS", "SemSite_ServerClient.IPSStatusChart", weight);
					AddScore(scores, "SONAR", "SemSite_ServerClient.BASHStatusChart", weight);
					AddScore(scores, "Insight", "SemSite_ServerClient.DAStatusChart", weight);
					AddScore(scores, "Tamper", "SemSite_ServerClient.TPStatusChart", weight);

					AddTest(scores);
				}
				else
				{
					_HypotheticalScore = 1.0;
				}

				// Runs after AddTest(scores) so that _HypotheticalScore already holds every
				// feature's contribution.
				AddHypotheticalScoreTest();
			}

			return SdCmdTbl.Status.FINISHED;
		}

		/// <summary>
		/// Adds exactly one row for the component. A failed or empty query scores 0. All-acceptable
		/// statuses covering every client score 1.0. Anything else becomes a warning whose score is
		/// the share of clients not in the counted state.
		/// </summary>
		private void AddScore(List<TestScore> list, string component, string query_id, int feature_weight)
		{
			Dictionary<string, int> status_counts = RunQuery(query_id);

			// data query failed - assume 0
			if (status_counts == null || status_counts.Count == 0)
			{
				AddMissingDataTest(list, component, feature_weight);
			}
			else
			{
				// no warning
				if (HasOnlyInstalledOrUnsupported(status_counts))
				{
					if (SumsTo100Percent(status_counts))
					{
						if (HasOnlyInstalled(status_counts))
							AddOkTest(list, component, feature_weight);
						else
							AddOkTestWithUnsupported(list, component, feature_weight);
					}
					else
					{
						// Acceptable statuses that cover fewer clients than the total leave the
						// rest as Unknown_LT. For example, Installed_LT 90 out of 100 clients
						// gives count 10 and score 0.9.
						AddWarningTest(list, component, "Unknown_LT", TotalClientCount.Value - Sum(status_counts), TotalClientCount.Value, feature_weight);
					}
				}
				// warn - remove ok and unsupported statuses
				else
				{
					foreach (string acceptable in PsEpConsoleSql.AcceptableStatuses)
					{
						status_counts.Remove(acceptable);
					}

					// At least one status remains here, because this branch is reached only when
					// some key is not acceptable. For example, two statuses of 5 and 3 out of 100
					// clients are summed into "Multiple" with count 8 and score 0.92.
					if (status_counts.Count == 1)
					{
						foreach (KeyValuePair<string, int> kvp in status_counts)
						{
							AddWarningTest(list, component, kvp.Key, kvp.Value, TotalClientCount.Value, feature_weight);
						}
					}
					else if (status_counts.Count > 1)
					{
						int count_sum = 0;
						foreach (KeyValuePair<string, int> kvp in status_counts)
						{
							count_sum += kvp.Value;
						}
						AddWarningTest(list, component, "Multiple", count_sum, TotalClientCount.Value, feature_weight);
					}
				}
			}
		}

		/// <summary>
		/// Rounds amount/total to the nearest whole number by adding half the total before the
		/// integer division. For example, 7 and 4 give (7+2)/4 = 2. A null amount gives null.
		/// </summary>
		private int? ToPercentage(int? amount, int total)
		{
			return (!amount.HasValue) ? null : (int?) ((amount.Value + (total / 2)) / total);
		}

		private void AddSEPMAdvisoriesTest()
		{
			RPS_ConsoleSecurityAdvisories advisories = RPS_ConsoleSecurityAdvisories.Current;

			// When no advisory data is available, no test is added.
			if (advisories != null)
			{
				int count = advisories.CountAdvisories;

				if (count == 0)
				{
					AddTest(new RptTestSingleCol("Advisories", SdRptTbl.StatusType.OK, "RptSecAdv_NoAdvisories_LT"));
				}
				else
				{
					string lt = LtString.SelectPlural(count, "RptSecAdv_XAdvisory_LT", "RptSecAdv_XAdvisories_LT");
					AddTest(new RptTestSingleCol("Advisories", SdRptTbl.StatusType.CRITICAL, LtString.Format(lt, count)));

					_NeedHypotheticalScore = true;
				}
			}
		}

		private void AddClientAdvisoriesTest()
		{
			// The first call uses the plain client version query and the second uses the
			// IncludePatchable variant. Either can be null if its query fails.
			double? client_advisory_score = GetClientAdvisoryScore(false);
			double? client_advisory_score_patchable = GetClientAdvisoryScore(true);

			if (client_advisory_score.HasValue)
			{
				// A score of 1.0 means no advisories. If the patchable score is below 1.0, only
				// patchable advisories exist, so the row is informational instead of OK.
				if (client_advisory_score == 1.0)
				{
					if (client_advisory_score_patchable.HasValue && client_advisory_score_patchable.Value < 1.0)
					{
						AddTest(new RptTestSingleCol("ClientAdvisories", SdRptTbl.StatusType.INFORMATIONAL, "EPConsole_RPS_ScoreSummary_NoUnpatchableClientAdvisories_LT"));
					}
					else
					{
						AddTest(new RptTestSingleCol("ClientAdvisories", SdRptTbl.StatusType.OK, "EPConsole_RPS_ScoreSummary_NoClientAdvisories_LT"));
					}
				}
				else
				{
					_NeedHypotheticalScore = true;

					// rescale the score from the 0.5..1 range to 0..1
					client_advisory_score = ((client_advisory_score.Value - 0.5) * 2.0).Constrain(0, 1);

					// critical if outdated above 10%, otherwise warning
					SdRptTbl.StatusType status = (client_advisory_score.Value < 0.9) ? SdRptTbl.StatusType.CRITICAL : SdRptTbl.StatusType.WARNING;
					AddTest(new RptTestSingleCol("ClientAdvisories", status, LtString.Format("EPConsole_RPS_ScoreSummary_ClientAdvisories_LT",
						SdConvert.FormatPercentage(100 - (long) Math.Round(client_advisory_score.Value * 100, 0), 100L, 0))));
				}
			}
		}

		private void AddHypotheticalScoreTest()
		{
			if (_NeedHypotheticalScore)
			{
				string text = "NoAdvisoriesPOScoreIs_LT";
				AddTest(new RptTestSingleCol("NoAdvisoriesScore", SdRptTbl.StatusType.INFORMATIONAL, LtString.Format(text, GetHypotheticalScore())));
			}
		}

		/// <summary>
		/// The title shows the unweighted mean of the scores, while the hypothetical score is
		/// weighted. With the equal weights used in Run the two agree. For example, five scores of
		/// 1.0 and one of 0.9 give a title of 590 over 600 and a hypothetical score of about 0.983.
		/// </summary>
		private void AddTest(List<TestScore> scores)
		{
			List<TestColHeader> defs = new List<TestColHeader>() {
				new TestColHeader("Weight_LT"),
				new TestColHeader("Score_LT"),
				new TestColHeader("Description_LT")
			};
			RptTestMultipleCol rpt_test = new RptTestMultipleCol(defs);

			double totalweight = 0, totalscore = 0;
			int count = 0;

			scores.ForEach(score => {
				totalscore += score.Score ?? 0.0;
				totalweight += score.ScoreWeight ?? 0.0;
				count++;
			});

			rpt_test.Title = (LtString)LtString.Format("EndpointFeatureDeploymentLevel_LT",
				SdConvert.FormatPercentage((long) Math.Round(totalscore * 100, 0), (long) (count * 100), 0, true));

			foreach (TestScore score in scores)
			{
				TestRow test_row = new TestRow(score.Status);
				test_row.AddValues(score.FormatWeight(totalweight), score.FormatScore(), score.Text);
				rpt_test.AddTestRow(test_row);

				if (score.ScoreWeight != null && score.Score != null)
				{
					// Rows with a null weight or score add nothing. Every row built in this class
					// sets both.
					this._HypotheticalScore += score.ScoreWeight.Value / totalweight * score.Score.Value;
				}
			}

			AddTest(rpt_test);
		}

		private string GetPOScore()
		{
			try
			{
				// Any failure here, including a lookup error, is caught below and reported as
				// Inconclusive_LT, the same as a missing entry or a non-OK status.
				POScore score = DbVarClass<POScore>.LookupList(Db, BrileRoProperties.Current.ExecutionDir).Find(
					p => p.ProductShortName == "EPConsole");

				if (score == null || score.Status != POScore.StatusType.OK)
				{
					return "Inconclusive_LT";
				}

				return SdConvert.FormatPercentage((long) Math.Round(score.Score*100, 0), 100, 0);
			}
			catch
			{
				return "Inconclusive_LT";
			}
		}

		private string GetHypotheticalScore()
		{
			return SdConvert.FormatPercentage((long)Math.Round(_HypotheticalScore * 100, 0), 100, 0);
		}

		private void AddMissingDataTest(string component)
		{
			// The resource key is built from the component name, so every component needs a
			// matching _Missing_LT entry.
			string text = "EPConsole_RPS_ScoreSummary_" + component + "_Missing_LT";
			AddTest(new RptTestSingleCol(component, SdRptTbl.StatusType.ERROR, text));
		}

		private void AddMissingDataTest(List<TestScore> list, string component, int weight)
		{
			list.Add(new TestScore() {
				Id = component,
				Status = SdRptTbl.StatusType.ERROR,
				Text = "EPConsole_RPS_ScoreSummary_" + component + "_Missing_LT",
				ScoreWeight = weight,
				Score = 0.0
			});
		}

		private void AddOkTest(List<TestScore> list, string component, int weight)
		{
			list.Add(new TestScore() {
				Id = component,
				Status = SdRptTbl.StatusType.OK,
				Text = "EPConsole_RPS_ScoreSummary_" + component + "_Installed_LT",
				ScoreWeight = weight,
				Score = 1.0
			});
		}

		private void AddOkTestWithUnsupported(List<TestScore> list, string component, int weight)
		{
			list.Add(new TestScore() {
				Id = component,
				Status = SdRptTbl.StatusType.OK,
				Text = "EPConsole_RPS_ScoreSummary_" + component + "_InstalledOrUnsupported_LT",
				ScoreWeight = weight,
				Score = 1.0
			});
		}

		/// <summary>
		/// Maps the status to its resource suffix. Unmapped statuses are used as they are, except
		/// those starting with "|", which become Unknown_LT. The count and its share of all clients
		/// are passed to the formatted text.
		/// </summary>
		private void AddWarningTest(List<TestScore> list, string component, string state, int count, int total, double weight)
		{
			string state_lt;
			if (!PsEpConsoleSql.StatusToLTSuffix.TryGetValue(state, out state_lt))
			{
				state_lt = state;
				if (state_lt.StartsWith("|"))
				{
					state_lt = "Unknown_LT";
				}
			}

			list.Add(new TestScore() {
				Id = component,
				Status = SdRptTbl.StatusType.WARNING,
				Text = LtString.Format("EPConsole_RPS_ScoreSummary_" + component + "_" + state_lt, count, CalcPercentage(count)),
				ScoreWeight = weight,
				Score = (double) (total - count) / total
			});
		}

		private void ReadNumClients()
		{
			try
			{
				using (Sql sql = new Sql(Db, "SEPM_TotalClients"))
				{
					sql.AddField("TotalClients");
					// On any failure the count stays null, which Run reports as missing
					// TotalClients data.
					TotalClientCount = sql.ExecuteScalar<int>();
				}
			}
			catch
			{
				TotalClientCount = null;
			}
		}

		/// <summary>
		/// One row of the feature table. Its score is 0 to 1, and its weight is relative to the sum
		/// of all weights.
		/// </summary>
		private class TestScore
		{
			public string Id { get; set; }

			public double? Score { get; set; }

			public double? ScoreWeight { get; set; }

			public int? ScorePercent
			{
				get
				{
					return (Score == null) ? null : (int?) Math.Round(Score.Value * 100, 0);
				}
			}

			public SdRptTbl.StatusType Status { get; set; }
			public string Text { get; set; }

			public string FormatWeight(double total)
			{
				if (ScoreWeight == null)
					return "";

				// Weight 10 with a total of 60 is formatted as 1000 out of 6000.
				return SdConvert.FormatPercentage((long)(ScoreWeight.Value * 100), (long) (total * 100), 0, true);
			}

			public string FormatScore()
			{
				if (ScorePercent == null)
					return "";

				return SdConvert.FormatPercentage(ScorePercent.Value, 100, 0, true);
			}
		}

		private string CalcPercentage(int count)
		{
			// Called only from AddWarningTest, which runs after the client count has been checked
			// for null.
			return SdConvert.FormatPercentage(count, TotalClientCount.Value, 0);
		}

		private bool HasOnlyInstalled(Dictionary<string, int> states)
		{
			// Also true for an empty dictionary, but AddScore handles empty results before calling
			// this.
			return states.TrueForAll(kvp => kvp.Key == "Installed_LT");
		}

		private bool HasOnlyInstalledOrUnsupported(Dictionary<string, int> states)
		{
			return states.TrueForAll(kvp => PsEpConsoleSql.AcceptableStatuses.Contains(kvp.Key));
		}

		private bool SumsTo100Percent(Dictionary<string, int> states)
		{
			int total = Sum(states);
			// Uses >= so that counts above the client total still count as full coverage.
			return total >= TotalClientCount;
		}

		private int Sum(Dictionary<string, int> states)
		{
			int total = 0;
			foreach (var kvp in states)
			{
				total += kvp.Value;
			}
			return total;
		}

		/// <summary>
		/// Each result row gives a status in column 0 and a count in column 1. A repeated status
		/// keeps its last count. Any failure, including a count that cannot be parsed, returns
		/// null, which AddScore scores as 0.
		/// </summary>
		private Dictionary<string, int> RunQuery(string query_id)
		{
			Dictionary<string, int> status_counts = new Dictionary<string, int>();
			try
			{
				DbQuery query = PsEpConsoleSql.FindReportSql(query_id);

				using (Sql sql = new Sql(Db))
				{
					sql.SelectStr = query.Sql;
					foreach (DataRow row in sql.ExecuteRows(0).Rows)
					{
						string status = row[0].ToString();
						int count = int.Parse(row[1].ToString());
						status_counts[status] = count;
					}
				}

				return status_counts;
			}
			catch
			{
				return null;
			}
		}

		private double? GetClientAdvisoryScore(bool include_patchable)
		{
			try
			{
				DbQuery query = PsEpConsoleSql.FindReportSql("SemSite_ServerClient." + (include_patchable ? "ClientVersionChart_IncludePatchable" : "ClientVersionChart"));

				using (Sql sql = new Sql(Db))
				{
					// Reads the query's ScoreSql rather than its Sql and returns a single value,
					// or null if anything fails.
					sql.SelectStr = query.ScoreSql;
					return sql.ExecuteScalar<double>();
				}
			}
			catch
			{
				return null;
			}
		}
	}
}
