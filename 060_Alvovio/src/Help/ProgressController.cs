using System.ComponentModel;

namespace Alvovio.Help
{
    /// <summary>
    /// Progress of one part of a background job ("Overall", "Script"). Each change is reported
    /// through the worker with the percent done and a ProgressMessage of this controller as the
    /// user state.
    /// </summary>
    public class ProgressController
    {
        readonly BackgroundWorker _Bw;
        long _Value, _Range;
        string _OperationLTID, _MessageLTID, _Message, _ProgressLTID;

        public ProgressController(BackgroundWorker bw, string name)
        {
            _Bw = bw;
            Name = name;
        }

        public string Name { get; private set; }
        public ProgressModeType Mode { get; private set; }
        public int UpdateStep { get; private set; }
        public long Value { get { return _Value; } set { _Value = value; Report(); } }
        public long Range { get { return _Range; } set { _Range = value; Report(); } }
        public string OperationLTID { get { return _OperationLTID; } set { _OperationLTID = value; Report(); } }
        public string MessageLTID { get { return _MessageLTID; } set { _MessageLTID = value; _Message = null; Report(); } }
        /// <summary>A message shown untranslated.</summary>
        public string Message { get { return _Message; } set { _Message = value; _MessageLTID = null; Report(); } }
        public string ProgressLTID { get { return _ProgressLTID; } set { _ProgressLTID = value; Report(); } }
        /// <summary>Percent done; null for a spinner or while the range is unknown.</summary>
        public long? Position { get { return (Mode == ProgressModeType.Spinner || _Range <= 0) ? (long?)null : _Value * 100 / _Range; } }

        public void Reset(ProgressModeType mode, string operation, long range, int update_step = 1)
        {
            Mode = mode;
            UpdateStep = update_step < 1 ? 1 : update_step;
            _OperationLTID = operation;
            _MessageLTID = _Message = null;
            _Value = 0;
            _Range = range;
            Report();
        }

        public void Increment()
        {
            _Value++;
            // Only every UpdateStep-th step is reported.
            if (UpdateStep <= 1 || _Value % UpdateStep == 0)
                Report();
        }

        public void Increment(string message, bool translate = true)
        {
            _Value++;
            if (translate)
                MessageLTID = message;
            else
                Message = message;
        }

        public void IncrementOperation(string operation)
        {
            _Value++;
            OperationLTID = operation;
        }

        void Report()
        {
            if (_Bw != null && _Bw.WorkerReportsProgress)
                _Bw.ReportProgress(_Range > 0 ? (int)(_Value * 100 / _Range) : 0, new ProgressMessage(Name, this));
        }
    }
}
