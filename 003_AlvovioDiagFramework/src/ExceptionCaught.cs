using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// An exception that a caller caught and goes on after: making one reports the exception, with
    /// where it was caught.
    /// </summary>
    public class ExceptionCaught
    {
        public ExceptionCaught(ObjectName source, Exception e)
            : this(source.ToString(), e)
        {
        }

        public ExceptionCaught(string source, Exception e)
        {
            e.ReportToAlvovio(source);
        }
    }
}
