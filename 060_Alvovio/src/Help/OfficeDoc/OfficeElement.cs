/*
 * Office document parts share a Name; Chart and Table add no members of their own.
 */
using Alvovio.Diag.Framework.PsDoc;

namespace Alvovio.Help.OfficeDoc
{
	public abstract class OfficeElement 
	{
		public string Name { get; set; }
	}

	public class Chart : OfficeElement
	{
	}

	public class Table : OfficeElement
	{
	}
}
