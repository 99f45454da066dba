/*
 * A singly linked node that carries one value and a settable link to the following node.
 */
namespace Alvovio.Diag.Framework
{
    class AtomicQueueNode<T>
    {
        AtomicQueueNode<T> m_Next;
        T m_Value;

        public AtomicQueueNode<T> Next
        {
            get { return m_Next; }
            set { m_Next = value; }
        }

        public T Value
        {
            get { return m_Value; }
            set { m_Value = value; }
        }

        /// <summary>
        /// Only the value is set here, so Next stays null until a caller assigns it.
        /// </summary>
        public AtomicQueueNode(T value)
        {
            Value = value;
        }
    }
}
