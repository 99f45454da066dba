/*
 * Event arguments that carry one value of any type, fixed when the object is built.
 */
using System;

namespace Alvovio.Diag.Framework
{
    public class EventArg<T> : EventArgs
    {
        T m_Value;

        public T Value
        {
            get { return m_Value; }
            // The private setter means outside code can read Value but never change it.
            private set { m_Value = value; }
        }

        public EventArg(T value)
        {
            Value = value;
        }
    }
}
