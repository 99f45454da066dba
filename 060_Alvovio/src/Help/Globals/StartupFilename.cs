using System;
using System.Diagnostics;
using Alvovio.Diag;
using Alvovio.Diag.Framework;

namespace Alvovio.Help.Globals
{
	/// <summary>
	/// Names of the files a start-up creates.
	/// </summary>
	public static class StartupFilename
	{
		/// <summary>
		/// Machine name, local time and process id, e.g. "HOST_20240131_235959_4321": two runs
		/// never share a session file name.
		/// </summary>
		public static string NameDateTimeId
		{
			get { return string.Format("{0}_{1}_{2}", Environment.MachineName, SdConvert.DateTimeToFileSuffix(), Process.GetCurrentProcess().Id); }
		}

		/// <summary>
		/// Appends the session's latest protection score as a whole percentage, e.g. "_PS85"; the
		/// name stays as it is when the last score kept is not a valid one.
		/// </summary>
		public static string AddPOScore(string name)
		{
			using (Db db = UserSdb.Current.OpenDb())
			{
				var scores = Alvovio.Diag.Tables.DbVarClass<POScore>.LookupList(db, BrileRoProperties.Current.ExecutionDir);
				if (scores.Count == 0 || scores[scores.Count - 1].Status != POScore.StatusType.Valid)
					return name;
				return name + "_PS" + Math.Round(scores[scores.Count - 1].Score * 100);
			}
		}
	}
}
