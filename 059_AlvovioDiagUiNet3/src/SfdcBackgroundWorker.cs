using System.ComponentModel;
using Alvovio.Diag.Database;
using Alvovio.Diag.Framework;
using Alvovio.Diag.Tables;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>
    /// A background worker that carries the session it was started for, so its handlers can reach
    /// that session.
    /// </summary>
    [DesignerCategory("Code")]
    public class SfdcBackgroundWorker : BackgroundWorker
    {
        public SfdcBackgroundWorker(SfdcSession session) { SfdcSession = session; }

        public SfdcSession SfdcSession { get; private set; }
    }
}
