using System;
using System.ComponentModel;
using Alvovio.Diag.Framework;

namespace Alvovio.Diag.Ui
{
    /// <summary>
    /// Base of the UI view models: the derived view model holds the control (Control) and
    /// forwards its Initialized, Loaded, Unloaded and Closing events to the Control* methods here,
    /// which raise this class's events.
    /// </summary>
    public abstract class ViewModel : NotifyPropertyChanged
    {
        public delegate void ViewModelEventHandler(object sender, object eventArgs);

        public event ViewModelEventHandler Created;
        public event ViewModelEventHandler Loaded;
        public event ViewModelEventHandler Unloaded;
        public event ViewModelEventHandler Closing;
        public event ViewModelEventHandler Closed;

        public abstract object Control { get; }

        public bool IsSilentMode { get { return App.Current.IsSilentMode; } }

        protected virtual void UnHookEvents() { }
        protected virtual void OnCreated() { }
        protected virtual void OnLoaded() { }
        protected virtual void OnUnloaded() { }
        protected virtual void OnClosed() { }

        protected void ControlInitialized(object sender, EventArgs e)
        {
            OnCreated();
            if (Created != null) Created(this, e);
        }

        protected void ControlLoaded(object sender, EventArgs e)
        {
            OnLoaded();
            if (Loaded != null) Loaded(this, e);
        }

        protected void ControlUnloaded(object sender, EventArgs e)
        {
            OnUnloaded();
            if (Unloaded != null) Unloaded(this, e);
        }

        /// <summary>
        /// The CancelEventArgs go on to the handlers, so a handler can cancel the close.
        /// </summary>
        protected void ControlClosing(object sender, CancelEventArgs e)
        {
            if (Closing != null) Closing(this, e);
        }

        /// <summary>
        /// Called by the derived view model once its control has closed.
        /// </summary>
        public void Close(object viewModel)
        {
            UnHookEvents();
            OnClosed();
            if (Closed != null) Closed(viewModel, EventArgs.Empty);
        }
    }
}
