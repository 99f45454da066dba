using System;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>A command that the API listener received; a handler sets Handled once it has acted on it.</summary>
    public class APIListenerEventArgs : EventArgs
    {
        public APIListenerEventArgs(string command)
        {
            Command = command;
        }

        public string Command { get; private set; }
        public bool Handled { get; set; }
    }
}
