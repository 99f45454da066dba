/*
 * Holds the score, weight, status and aggregation kind that a report contributes, and folds the
 * scores of a report tree into one rounded value. ComputeAverageScore gets the scores from
 * TraverseReports, sums the weighted ones and multiplies in the scale factors. Data attached with
 * AddData is written to the database as ids, and ComputeAverageScore turns it back into objects
 * through LookupVarClass.
 */
using System;
using System.Collections.Generic;
using static Alvovio.Diag.POScore;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
	public class PsReportScore 
	{
		// Scores: a report's own score, taken into the weighted average (the name the console's reports use)
		public enum AggregationType { WeightedAverage, Scale, Scores = WeightedAverage }

		private List<NameValuePair<long>> _AdditionalData = new List<NameValuePair<long>>();

		/// <summary>
		/// By default the score is valid and zero, with weight 10, shown in the All context, and
		/// Aggregation keeps its first value, WeightedAverage.
		/// </summary>
		public PsReportScore()
		{
			this.Score = 0;
			this.Weight = 10;
			this.Context = PsDoc.Display.All;
			this.Status = StatusType.Valid; 
		}

		public double Score { get; set; }
		public StatusType Status { get; set; }
		public int Weight { get; set; }
		public AggregationType Aggregation { get; set; }
		public List<NameValuePair<long>> AdditionalData { get { return this._AdditionalData; } }
		public Framework.PsDoc.Display Context { get; set; }

		/// Collect any scores stored in psReports
		/// If anything but Valid is found, 
		/// return that status

		public static StatusType ComputeAverageScore(IEnumerable<PsReport> reports, PsDoc.Display context, List<NameValuePair> data, Db db, out double score)
		{
			score = 0;
			double total = 0;
			int weight = 0;
			double scale = 1;
			bool has_scale = false;

			foreach (var item in TraverseReports(reports, context))
			{
				// The first non-Valid status ends the walk at once, with score left at 0 and the
				// data from earlier items already added.
				if (item.Status != StatusType.Valid)
				{
					return item.Status;
				}

				switch (item.Aggregation)
				{
					case AggregationType.WeightedAverage:

						weight += item.Weight;

						total += item.Weight * item.Score;

					    break;

					case AggregationType.Scale:

						scale *= item.Score;
						has_scale = true;

					    break;
				}


				data.AddRange(item.AdditionalData.ConvertAll(kvp => new NameValuePair(kvp.Name, LookupVarClass(kvp.Value, db))));
			}
			// For example, scores 0.8 at weight 10 and 0.5 at weight 5 give 10.5 / 15 = 0.7, and a
			// Scale item of 0.5 makes it 0.35. With only Scale items, total and weight become 1,
			// so the result is the product of the scale factors.
			if (weight <= 0)
			{
				if (has_scale)
				{
					weight = 1;
					total = 1;
				}
				else
				{
					return StatusType.NoScore;
				}
			}
			double temp_score = (total / weight) * scale;
			score = Math.Round(temp_score, 3);

			return StatusType.Valid;
		}

		private static IEnumerable<PsReportScore> TraverseReports(IEnumerable<PsReport> reports, PsDoc.Display context)
		{
			if (reports != null)
			{
				foreach (var item in reports)
				{
					// A report whose score matches the context is taken and its subreports are
					// skipped; without a matching score, the search descends into its subreports.
					if (item.Score != null && item.Score.Context.IsWordDoc(context))
					{
						yield return item.Score;
					}
					else
					{
						foreach (var score in TraverseReports(item.SubReports, context))
						{
							yield return score;
						}
					}
				}
			}
		}

		private static object LookupVarClass(long id, Db db)
		{
			try
			{
				return SdVarClass.Lookup<object>(db, id, Help.Globals.BrileRoProperties.Current.ExecutionDir);
			}
			catch
			{
				// Any failed lookup leaves a null value in the pair instead of stopping the
				// computation.
				return null;
			}
		}

		public void AddData<T>(Db db, string key, DbVarClass<T> data)
		{
			// Null data is skipped; otherwise the id returned by Write is stored under the key.
			if (data != null)
			{
				this.AdditionalData.Add(new NameValuePair<long>(key, data.Write(db)));
			}
		}
	}
}
