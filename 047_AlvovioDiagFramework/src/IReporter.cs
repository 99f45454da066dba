/*
 * Declares a command's status (database, runnable flag, source) and IStatement, an INode whose
 * Execute returns an object.
 */
using System.Windows;
using System.Xml.Serialization;

using Alvovio.Diag.Tables;
using Alvovio.Help;

namespace Alvovio.Diag.Framework
{
	public interface IScriptCmdStatus
	{
		Db Db
		{
			get;
		}
		
		bool CanRun
		{
			get;
		}
		
		ObjectName Source
		{
			get;
		}
	}

	public interface IStatement : INode
	{
		object Execute();
	}
}
