/*
 * Pairs the console security-advisory reporter with its scoring reporter under the short name
 * "EPConsole". The constructor creates one of each and stores them in the inherited Reporter and
 * PsReporter properties.
 */
using Alvovio.Diag.Framework;
using static Alvovio.Diag.POScore;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Products
{
	public class RHCPS_ConsoleSecurityAdvisories : ReporterWithPs<RHC_ConsoleSecurityAdvisories, RPS_ConsoleSecurityAdvisories>
	{
		public override string ShortName
		{
			get
			{
				return "EPConsole";
			}
		}

		public RHCPS_ConsoleSecurityAdvisories()
		{
			this.Reporter = new RHC_ConsoleSecurityAdvisories();
			this.PsReporter = new RPS_ConsoleSecurityAdvisories();
		}
	}
}
