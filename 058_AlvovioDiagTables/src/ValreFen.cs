/*
 * Holds the DLL file name as an internal constant.
 */
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Tables
{
	class ValreFen
	{
		#region dll
		internal const string Dll = "ValreFen.dll";
		#endregion
	}
}
