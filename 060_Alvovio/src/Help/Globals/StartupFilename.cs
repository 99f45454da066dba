using System;
using System.Diagnostics;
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
	}
}
