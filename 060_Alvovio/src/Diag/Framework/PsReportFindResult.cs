/*
 * Pairs a parent report with one of its child reports so both can be returned together from a
 * lookup.
 */
using System.Data.SqlClient;
using System.Xml.Serialization;
using Alvovio.Diag.Framework.PsDoc;
using Alvovio.Diag.Tables;
using Ionic.Zip;

namespace Alvovio.Diag.Framework
{
	public class PsReportFindResult
	{
		public PsReport Parent { get; private set; }
		public PsReport Child { get; private set; }

		public PsReportFindResult(PsReport parent, PsReport child)
		{
			this.Parent = parent;
			this.Child = child;
		}
	}
}
