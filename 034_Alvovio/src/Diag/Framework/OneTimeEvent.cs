using System;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// An event that fires once. A handler subscribed after the event fired runs at once with the
    /// sender and arguments it fired with; a second Fire does nothing.
    /// </summary>
    public class OneTimeEvent
    {
        readonly object _Lock = new object();
        EventHandler _Handlers;
        bool _Fired;
        object _Sender;
        EventArgs _Args;

        public void Fire(object sender, EventArgs e)
        {
            EventHandler handlers;
            lock (_Lock)
            {
                if (_Fired)
                    return;
                _Fired = true;
                _Sender = sender;
                _Args = e;
                handlers = _Handlers;
                _Handlers = null;
            }
            if (handlers != null)
                handlers(sender, e);
        }

        public void Subscribe(EventHandler handler)
        {
            lock (_Lock)
            {
                if (!_Fired)
                {
                    _Handlers += handler;
                    return;
                }
            }
            handler(_Sender, _Args);
        }
    }
}
