/*
 * Tracks the progress of one running task for the UI: an operation title, a detail message, a
 * count against an optional total, and a 0–1 fraction in PositionFP. Every change happens under
 * Mutex and ORs a bit into _UpdateType. OnProgressUpdated then raises ProgressUpdated with the
 * gathered bits and clears them, but only on every UpdateStep-th count or at completion, so
 * skipped changes arrive together later. Operation and Message texts are translated on assignment
 * through a language database taken from App.Current or, failing that, from UiProperties. Callers
 * start with Reset, then use Increment, SetValue or Update.
 */
using System;
using System.Collections.Generic;
using Alvovio.Help;
using System.Threading;

namespace Alvovio.Diag.Framework
{
    /// <summary>
    /// Global Progress tracking class.
    /// </summary>
    public class Progress : NotifyPropertyChanged
    {
        /// <summary>
        /// Guards all state. A C# lock is re-entrant on one thread, so setters that lock again
        /// still work when called from ClearAll or Reset inside the lock.
        /// </summary>
        object Mutex = new Object();
        /// <summary>
        /// Events fire only when Count is a multiple of this value. Reset with a step keeps it at
        /// least 1, so the modulo never divides by zero.
        /// </summary>
        int UpdateStep = 1;

        /// <summary>
        /// Bits say which parts changed since the last notification. Position and MaxCount are
        /// aliases of Progress and Range, and All, being -1, sets every bit.
        /// </summary>
        [Flags]
        public enum UpdateType
        {
            None = 0,
            Operation = 1,
            Message = 2,
            Progress = 4,
            Position = Progress,
            Range = 8,
            Mode = 16,
            All = -1,
            // the range of the progress bar (059 SMRUiScanningViewModel)
            MaxCount = Range,
        }
        private UpdateType _UpdateType;

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true when either Operation or Message has
        /// non-empty text.
        /// </summary>
        public bool IsDisplayed { get { return Operation != null && ! string.IsNullOrEmpty(Operation.Text) || Message != null && ! string.IsNullOrEmpty(Message.Text);} }
        public ProgressModeType Mode { get; private set; }
        public long Position { get; private set; }
        public double PositionFP { get; private set; }
        public long Count { get; private set; }
        /// <summary>
        /// Null only until the first Reset or Clear; both store 0 for a missing total.
        /// </summary>
        public long? Total { get; private set; }
        private LtStringEx _Operation = new LtStringEx(string.Empty);
        /// <summary>
        /// Translated Operation (task) string, and flagged for notification.
        /// </summary>
        public LtStringEx Operation
        {
            get
            {
                // A null field yields a new empty instance, which is not stored.
                return _Operation ?? new LtStringEx(string.Empty);
            }
            private set
            {
                lock (Mutex)
                {
                    _Operation = value;
                    // Translation happens here, once per assignment, into the current language
                    // given by Global.Iso.
                    using (var db = Progress.Global.OpenDbLang())
                        _Operation.SetTranslation(Progress.Global.Iso, db);
                    _UpdateType |= UpdateType.Operation;
                }
            }
        }
        private LtStringEx _ItemCountStr = new LtStringEx(string.Empty);
        public LtStringEx ItemCountStr
        {
            get
            {
                return _ItemCountStr;
            }
            // Public, and also assigned inside ProgressText. Either way it flags Progress, so the
            // next notification carries the count text.
            set
            {
                lock (Mutex)
                {
                    _ItemCountStr = value;
                    using (var db = Progress.Global.OpenDbLang())
                        _ItemCountStr.SetTranslation(Progress.Global.Iso, db);
                    _UpdateType |= UpdateType.Progress;
                }
            }
        }
        /// <summary>
        /// Item count text of the progress status. Not stored, will be calculated on every call.
        /// </summary>
        public string ProgressText
        {
            get
            {
                string result;
                lock (Mutex)
                {
                    // The resource key is used only when no text is set, so a caller's own
                    // ItemCountStr is kept. The arguments are refreshed on every read.
                    if (Mode == ProgressModeType.Counter)
                    {
                        if (ItemCountStr == null || string.IsNullOrEmpty(ItemCountStr.Text))
                            ItemCountStr = "ProgressEntries_LT";
                        ItemCountStr.Args = new List<object>()
                        {
                            Count,
                        };
                        result = ItemCountStr.Text;
                    }
                    else if (Mode == ProgressModeType.Memory)
                    {
                        if (ItemCountStr == null || string.IsNullOrEmpty(ItemCountStr.Text))
                            ItemCountStr = "ProgressKB_LT";
                        // Shifting by 10 divides by 1024, turning byte counts into KB: Count
                        // 5,000,000 and Total 10,485,760 give 4882 and 10240.
                        ItemCountStr.Args = new List<object>()
                        {
                            Count >> 10,
                            (Total ?? 0) >> 10,
                        };
                        result = ItemCountStr.Text;
                    }
                    else
                    {
                        if (ItemCountStr == null || string.IsNullOrEmpty(ItemCountStr.Text))
                            ItemCountStr = "ProgressItems_LT";
                        ItemCountStr.Args = new List<object>()
                        {
                            Count,
                            Total ?? 0,
                        };
                        result = ItemCountStr.Text;
                    }
                }
                return result;
            }
        }
        private LtString _Message = new LtString(string.Empty);
        /// <summary>
        /// Translated, details of an Operation or an indication of an error.
        /// </summary>
        public LtString Message
        {
            get
            {
                return _Message ?? new LtString(string.Empty);
            }
            private set
            {
                lock (Mutex)
                {
                    _Message = value;
                    using (var db = Progress.Global.OpenDbLang())
                        _Message.SetTranslation(Progress.Global.Iso, db);
                    _UpdateType |= UpdateType.Message;
                }
            }
        }
        static class Global
        {
            public static DbLang OpenDbLang()
            {
                // Uses the running App's language database in a local translation context when
                // there is one, otherwise the UiProperties one. Iso below follows the same choice.
                return App.Current != null ? App.Current.OpenDbLang(ObjectName.ParentMethod, TranslationContext.Local) : UiProperties.Current.OpenDbLang(ObjectName.ParentMethod);
            }
            public static string Iso
            {
                get
                {
                    return App.Current != null ? App.Current.Iso : UiProperties.Current.Iso;
                }
            }
        }
        public delegate void ProgressUpdatedEventHandler(Progress sender, UpdateType type);
        public event ProgressUpdatedEventHandler ProgressUpdated;

        /// <summary>
        /// Leaves UpdateStep as an earlier Reset set it, and a null total becomes 0.
        /// </summary>
        public void Reset(ProgressModeType mode, long? total)
        {
            lock (Mutex)
            {
                ClearAll();
                Mode = mode;
                Total = total ?? 0;
            }
            OnProgressUpdated();
        }
        public void Reset(ProgressModeType mode, LtStringEx operation, long? total, int update_step = 1)
        {
            lock (Mutex)
            {
                ClearAll();
                Mode = mode;
                // Assigned through the setter, so the operation text is translated at once.
                Operation = operation;
                Total = total ?? 0;
                _UpdateType = UpdateType.All;
                UpdateStep = Math.Max(update_step, 1);
            }
            OnProgressUpdated();
        }
        /// <summary>
        /// Update the progress by one.
        /// </summary>
        public void Increment()
        {
            IncrementProgress();
        }
        /// <summary>
        /// Set new message and update progress by one.
        /// </summary>
        /// <param name="message">New message.</param>
        /// <param name="translate">Translate the message.</param>
        public void Increment(string message, bool translate = true)
        {
            lock (Mutex)
            {
                if (translate)
                    Message = (message ?? "");
                else
                {
                    // Untranslated text is stored directly, bypassing the setter, so its bit is
                    // set by hand.
                    _Message = (message ?? "");
                    _UpdateType |= UpdateType.Message;
                }
            }
            IncrementProgress();
        }
        /// <summary>
        /// Set new message and force update.
        /// </summary>
        /// <param name="message">New message.</param>
        /// <param name="translate">Translate the message.</param>
        public void Update(string message, bool translate = true)
        {
            lock (Mutex)
            {
                if (translate)
                    Message = (message ?? "");
                else
                {
                    _Message = (message ?? "");
                    _UpdateType |= UpdateType.Message;
                }
            }
            // Notifies without changing Count. With UpdateStep above 1, the event fires only if
            // the current Count is a multiple of the step or equals Total.
            OnProgressUpdated();
        }
        public void Clear()
        {
            lock (Mutex)
            {
                ClearAll();
            }
            OnProgressUpdated();
        }
        /// <summary>
        /// Callers already hold Mutex. Each setter call here also translates an empty string
        /// through the language database.
        /// </summary>
        private void ClearAll()
        {
            ItemCountStr = string.Empty;
            Operation = string.Empty;
            Message = string.Empty;
            Count = 0;
            Total = 0;
            Position = 0;
            PositionFP = 0;
            _UpdateType = UpdateType.All;
        }
        /// <summary>
        /// Replace the current progress operation.
        /// </summary>
        /// <param name="operation">Operation to replace.</param>
        public void UpdateOperation(string operation)
        {
            lock (Mutex)
            {
                Operation = operation ?? "";
            }
            OnProgressUpdated();
        }
        /// <summary>
        /// Replace the current operation and perform one progress increment.
        /// </summary>
        /// <param name="operation">Operation to replace the current operation.</param>
        public void IncrementOperation(string operation)
        {
            lock (Mutex)
            {
                Operation = operation ?? "";
            }
            IncrementProgress();
        }
        /// <summary>
        /// Change the Progress value to the specified amount.
        /// </summary>
        /// <param name="new_value">New progress value.</param>
        public void SetValue(long new_value)
        {
            lock (Mutex)
            {
                // Sets the absolute position without the cap that IncrementProgress applies
                // against Total.
                Count = Position = new_value;
            }
            DisplayProgress();
        }
        /// <summary>
        /// Change the maximum Progress value to the specified amount.
        /// </summary>
        /// <param name="new_max_value">New maximum progress value.</param>
        public void SetMaxValue(long new_max_value)
        {
            lock (Mutex)
            {
                // Not capped or checked. A Total of 0 or less makes the next PositionFP 0.
                Total = new_max_value;
            }
            DisplayProgress();
        }
        private void IncrementProgress()
        {
            lock (Mutex)
            {
                Count++;
                Position++;
                // In Counter mode Count may run past Total. In other modes it stops at Total while
                // Position keeps growing, and a Total of 0 from Reset holds Count at 0.
                if (Mode != ProgressModeType.Counter)
                {
                    if (Total != null)
                        Count = Math.Min(Count, Total.Value);
                }
            }
            DisplayProgress();
        }
        /// <summary>
        /// Display new progress percent.
        /// </summary>
        private void DisplayProgress()
        {
            lock (Mutex)
            {
                _UpdateType |= UpdateType.Progress;
                switch(Mode)
                {
                    case ProgressModeType.Counter:
                        // Counter mode has no real end, so the fraction follows a curve that
                        // approaches 1 without reaching it, with Total as the scale. For Total 10,
                        // Position 11 gives 1 - 1/2 = 0.5 and Position 31 gives 1 - 1/4 = 0.75.
                        if ((Total ?? 0) <= 0 || Position <= 0) PositionFP = 0;
                        else
                        {
                            // Position 1 would give exactly 0, so it is treated as 1.1. With Total
                            // 10 the first step then shows about 0.0099.
                            double positin_adjusted = Position == 1 ? 1.1 : Position;
                            PositionFP = 1.0 - (1.0 / ((((positin_adjusted - 1.0) / Total.Value) + 1.0)));
                        }
                        break;
                    default:
                        // Plain ratio: Position 25 of Total 100 gives 0.25.
                        PositionFP = (Total ?? 0) <= 0 ? 0 : (double)Position / Total.Value;
                        break;
                }
            }
            OnProgressUpdated();
        }

        private void OnProgressUpdated()
        {
            // Fires when Count reaches Total (or 1 if Total is null) or when Count is a multiple
            // of UpdateStep. With step 10 and Total 25 it fires at 0, 10, 20 and 25. Reset and
            // Clear leave Count at 0, so they always fire.
            if (ProgressUpdated != null && (Count == (Total ?? 1) || (Count % UpdateStep) == 0))
            {
                try
                {
                    // Handler exceptions are swallowed, so a failing listener does not stop the
                    // task. The handler runs outside Mutex.
                    ProgressUpdated(this, _UpdateType);
                }
                catch
                {
                }
                // Cleared only after a delivery, so changes skipped by the step test accumulate
                // into the next event.
                _UpdateType = UpdateType.None;
            }
        }
    }
}
