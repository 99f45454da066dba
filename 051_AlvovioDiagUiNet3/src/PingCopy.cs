/*
 * Builds a Ping for the "Copy" module that carries the copy type and item count, and sends it as
 * soon as it is constructed.
 */
using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
	public class PingCopy : Ping
	{
		public enum CopyType { Lpa, Spe };

		public PingCopy(CopyType copyType, int count)
		{
			Module = "Copy";
			ParameterList.Add(new Parameter("By", copyType.ToString()));
			ParameterList.Add(new Parameter("count", count.ToString()));
			Send();
		}
	}
}
