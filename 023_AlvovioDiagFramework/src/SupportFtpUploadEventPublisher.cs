/*
 * Relays support FTP upload results to subscribers through one process-wide static event.
 * Subscribe attaches a handler, and SendEvent starts every attached handler asynchronously with
 * the same sender and arguments, returning without waiting for them.
 */
using System;
using System.Collections.Generic;


namespace Alvovio.Diag.Framework
{
    public class SupportFtpUploadEventArgs : EventArgs
    {
        public string FileName
        {
            get;
            set;
        }

        public UploadStatus Status
        {
            get;
            set;
        }

        public string Message
        {
            get;
            set;
        }
    }

    public static class SupportFtpUploadEventPublisher
    {
        public static event EventHandler<SupportFtpUploadEventArgs> SupportFtpUploadFinished;
        private static List<ISupportFtpUploadFinishedEventSubscriber> _subscribers = new List<ISupportFtpUploadFinishedEventSubscriber>();

        public static void Subscribe(ISupportFtpUploadFinishedEventSubscriber sub)
        {
            SupportFtpUploadFinished += sub.OnSupportFtpUploadFinished;
            _subscribers.Add(sub);
        }

        public static void Unsubscribe(ISupportFtpUploadFinishedEventSubscriber sub)
        {
            SupportFtpUploadFinished -= sub.OnSupportFtpUploadFinished;
            _subscribers.Remove(sub);
        }

        public static void SendEvent(object sender, SupportFtpUploadEventArgs e)
        {
            // With no handler attached the event is null, so nothing is sent.
            if(SupportFtpUploadFinished != null)
            {
                // The invocation list is a snapshot, so handlers added or removed during the loop
                // don't affect this send.
                Delegate[] invocationList = SupportFtpUploadFinished.GetInvocationList();

                foreach (EventHandler<SupportFtpUploadEventArgs> handler in invocationList)
                {
                    // Each handler is queued separately, so handlers may run concurrently and in
                    // any order while sharing one args object.
                    handler.BeginInvoke(sender, e, null, null);
                }
            }
        }
    }
}
