using System;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// A listener that ApplicationShutdownRequestedEventPublisher calls when shutdown is requested.
    /// </summary>
    public interface IApplicationShutdownRequestedEventSubscriber
    {
        void OnApplicationShutdownRequested(object sender, EventArgs e);
    }
}
