using System;
using Alvovio.Diag.Framework;

namespace Alvovio.Help
{
    /// <summary>
    /// Progress of a start-up command: each change raises ProgressUpdated with what changed. The
    /// message is handed on untranslated; the handler translates it.
    /// </summary>
    public class Progress
    {
        readonly object _Lock = new object();

        [Flags]
        public enum UpdateType
        {
            None = 0,
            Operation = 1,
            Message = 2,
            Progress = 4,
            Range = 8,
            Mode = 16,
            All = -1,
        }

        public delegate void ProgressUpdatedEventHandler(Progress sender, UpdateType type);
        public event ProgressUpdatedEventHandler ProgressUpdated;

        public ProgressModeType Mode { get; private set; }
        public string Operation { get; private set; }
        public long Position { get; private set; }
        public long Total { get; private set; }
        public LtString Message { get; private set; }

        public void Reset(ProgressModeType mode, string operation, long? total, int update_step = 1)
        {
            lock (_Lock)
            {
                Mode = mode;
                Operation = operation;
                Total = total ?? 0;
                Position = 0;
                Raise(UpdateType.All);
            }
        }

        public void Increment()
        {
            lock (_Lock)
            {
                Position++;
                Raise(UpdateType.Progress);
            }
        }

        /// <summary>Shows message; messages from several threads are handed on one at a time.</summary>
        public void Enqueue(LtString message)
        {
            lock (_Lock)
            {
                Message = message;
                Raise(UpdateType.Message);
            }
        }

        void Raise(UpdateType type)
        {
            var handler = ProgressUpdated;
            if (handler != null)
                handler(this, type);
        }
    }
}
