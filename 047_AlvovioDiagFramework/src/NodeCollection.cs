using System.Collections.ObjectModel;

namespace Alvovio.Diag.Framework
{
	/// <summary>
	/// Child nodes of a script node; an item added takes the owner, when there is one, as its parent.
	/// </summary>
	public class NodeCollection<T> : Collection<T> where T : INode
	{
		private readonly INode _Parent;

		public NodeCollection() {}
		public NodeCollection(INode parent) { _Parent = parent; }

		protected override void InsertItem(int index, T item)
		{
			if (_Parent != null)
				item.SetParent(_Parent);
			base.InsertItem(index, item);
		}
	}
}
