/*
 * A statement that holds child statements in a NodeCollection, so statements can nest.
 */
using System.Windows;
using System.Collections.Specialized;
using LocalNotify = System.Collections.Specialized.INotifyCollectionChanged;


namespace Alvovio.Diag.Framework
{
	public interface ICompoundStatement : IStatement
	{
		NodeCollection <IStatement> Statements
		{
			get;
		}
	}
}
