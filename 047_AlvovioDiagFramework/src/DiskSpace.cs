using Alvovio.Help;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Zero means no low disk space condition.
	/// </summary>
	public enum DiskSpace
	{
		None = 0,
		SpaceLessThan100MB,
		SpaceLessThan200MB,
	}
}
