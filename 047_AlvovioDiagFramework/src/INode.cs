/*
 * Parent link for tree nodes, read and set through methods.
 */
namespace Alvovio.Diag.Framework
{
	public interface INode
	{
		INode GetParent();
		void SetParent(INode parent);
	}
}
