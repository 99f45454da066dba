using System.Windows;
using System.Collections.Specialized;
using LocalNotify = System.Collections.Specialized.INotifyCollectionChanged;

using Alvovio.Diag.Nodes;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// A statement that holds child statements.
	/// </summary>
	public interface ICompoundStatement : IStatement
	{
		NodeCollection <IStatement> Statements
		{
			get;
		}
	}
}
