using System;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Thrown by Node.FindAncestor when no ancestor of the asked type exists.
    /// </summary>
    [Serializable]
    public class NodeNotFoundException : Exception
    {
        public NodeNotFoundException(String message)
            : base(message)
        {
        }
    }
}
