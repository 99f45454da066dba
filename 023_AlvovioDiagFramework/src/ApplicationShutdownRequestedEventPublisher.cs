/*
 * Keeps a static list of shutdown subscribers alongside a matching event. SendEvent starts every
 * handler asynchronously through BeginInvoke and returns without waiting for any of them.
 */
using System;
using System.Collections.Generic;

namespace Alvovio.Diag.Framework
{
    public static class ApplicationShutdownRequestedEventPublisher
    {
        static List<IApplicationShutdownRequestedEventSubscriber> _subscribers = new List<IApplicationShutdownRequestedEventSubscriber>();

        public static event EventHandler ApplicationShutdownRequested;

        /// <summary>
        /// Counts list entries, so a subscriber added twice is counted twice.
        /// </summary>
        public static int SubscriberCount
        {
            get { return _subscribers.Count; }
        }

        public static void Subsribe(IApplicationShutdownRequestedEventSubscriber sub)
        {
            ApplicationShutdownRequested += new EventHandler(sub.OnApplicationShutdownRequested);
            _subscribers.Add(sub);
        }

        public static void Unsubscribe(IApplicationShutdownRequestedEventSubscriber sub)
        {
            ApplicationShutdownRequested -= new EventHandler(sub.OnApplicationShutdownRequested);
            _subscribers.Remove(sub);
        }

        public static void SendEvent(object sender)
        {
            if (ApplicationShutdownRequested != null)
            {
                foreach (Delegate dlg in ApplicationShutdownRequested.GetInvocationList())
                {
                    EventHandler handler = (EventHandler)dlg;
                    // Each handler runs on its own pool thread with fresh, empty event args; a
                    // handler that throws does not stop the others from starting.
                    handler.BeginInvoke(sender, new EventArgs(), null, null);
                }
            }
        }
    }
}
