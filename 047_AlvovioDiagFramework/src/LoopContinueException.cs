/*
 * The Continue statement throws this exception from both of its execute paths. The protected
 * constructor lets a [Serializable] exception be rebuilt from SerializationInfo.
 */
using System;
using System.Runtime.Serialization;

namespace Alvovio.Diag.Framework
{
    [Serializable]
    public class LoopContinueException : Exception
    {
        public LoopContinueException()
        {
        }

        public LoopContinueException(String message)
            : base(message)
        {
        }

        public LoopContinueException(String message, Exception inner)
            : base(message, inner)
        {
        }

        protected LoopContinueException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
