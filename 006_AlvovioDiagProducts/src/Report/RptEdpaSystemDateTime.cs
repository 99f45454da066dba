/*
 * Runs the inherited system date and time check for the EDPA product, naming it ForProduct plus
 * the class name.
 */
using Alvovio.Diag.Database;
using Alvovio.Diag.Products.Report;

namespace Alvovio.Diag.Products.Report
{
	public class RptEdpaSystemDateTime : RHC_SystemDateTime
	{
		public override string ShortName
		{
			get
			{
				return ForProduct;
			}
		}

		public RptEdpaSystemDateTime()
		{
			Name = ForProduct + GetType().Name;
			ErrorThreshold = 8;
			WarningThreshold = 2;
		}
	}
}
