/*
 * Marks script commands as data collectors; ScriptCmd picks its running-progress text by testing
 * for this type.
 */
using Alvovio.Diag.Framework;
using System.ComponentModel;

namespace Alvovio.Diag.Framework
{
    public abstract class Collector : ScriptCmd
    {        
        public Collector() { }
        public Collector(BackgroundWorker workerThread) : base(workerThread) { }
    }
}
