/*
 * Links script nodes into a parent chain and finds ancestors by type, which is how commands reach
 * their ScriptRoot.
 */
using System.Xml.Serialization;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Framework
{
    public abstract class Node : INode
    {
        private INode _Parent;

        public INode GetParent()
        {
            return _Parent;
        }

        public void SetParent(INode parent)
        {
            _Parent = parent;
        }

        public ScriptRoot GetScriptRoot()
        {
            return FindAncestor<ScriptRoot>();
        }

        public Node() {}
        public Node(INode parent) : this() { _Parent = parent; }

        /// <summary>
        /// Starts at the parent, not at this node, and returns the nearest ancestor of type T; the
        /// walk follows INode.GetParent until it yields null and then returns null.
        /// </summary>
        public T TryFindAncestor<T>() where T : Node
        {
            INode parent = GetParent();

            while (parent != null)
            {
                var parent_cast = parent as T;
                if (parent_cast != null)
                    return parent_cast;

                parent = parent.GetParent();
            }

            return null;
        }

        /// <summary>
        /// Throws NodeNotFoundException instead of returning null; CmdNode's property lookups rely
        /// on catching it.
        /// </summary>
        public T FindAncestor<T>() where T : Node
        {
            T result = TryFindAncestor<T>();
            if (result == null)
                throw new NodeNotFoundException("Ancestor does not exist.");

            return result;
        }
    }
}
