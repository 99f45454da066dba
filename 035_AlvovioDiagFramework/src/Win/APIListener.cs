using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;

namespace Alvovio.Diag.Framework.Win
{
    /// <summary>
    /// Connects to the pipe of a program that drives this tool and raises CommandReceived for each
    /// line it sends; Reply sends a line back. Connect is false when no such program listens.
    /// </summary>
    public class APIListener : IDisposable
    {
        public const string PipeName = "SymDiagApi";

        private NamedPipeClientStream _Pipe;
        private StreamWriter _Writer;

        public event APIListenerEvent CommandReceived;

        public bool Connect()
        {
            _Pipe = new NamedPipeClientStream(".", PipeName, PipeDirection.InOut);
            try
            {
                _Pipe.Connect(0);
            }
            catch (Exception)
            {
                Dispose();
                return false;
            }
            _Writer = new StreamWriter(_Pipe) { AutoFlush = true };
            new Thread(Listen) { IsBackground = true, Name = "APIListener" }.Start();
            return true;
        }

        private void Listen()
        {
            try
            {
                var reader = new StreamReader(_Pipe);
                string command;
                while ((command = reader.ReadLine()) != null)
                {
                    var handler = CommandReceived;
                    if (handler != null) handler(this, new APIListenerEventArgs(command));
                }
            }
            catch (Exception)
            {
                // The pipe closed under the reader (Dispose or the other program ended).
            }
        }

        public void Reply(string text)
        {
            lock (this)
            {
                if (_Writer != null) _Writer.WriteLine(text);
            }
        }

        public void Dispose()
        {
            lock (this)
            {
                if (_Pipe != null) _Pipe.Dispose();
                _Pipe = null;
                _Writer = null;
            }
        }
    }
}
