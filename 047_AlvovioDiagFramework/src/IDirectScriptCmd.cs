/*
 * Runs a script command against a database for a given source.
 */
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Framework
{
	public interface IDirectScriptCmd
	{
		bool RunScriptCmd(Db db, ObjectName source);
	}
}
