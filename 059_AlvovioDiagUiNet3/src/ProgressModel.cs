using Alvovio.Diag.Framework;
using Alvovio.Help;

namespace Alvovio.Diag.Ui.Net3
{
    /// <summary>A progress bar as a page shows it: what is done, the message and the percent.</summary>
    public class ProgressModel : NotifyPropertyChanged
    {
        private string _Operation;
        private string _Message;
        private long? _Position;

        public string Operation
        {
            get { return _Operation; }
            set { _Operation = value; OnPropertyChanged("Operation"); }
        }

        public string Message
        {
            get { return _Message; }
            set { _Message = value; OnPropertyChanged("Message"); }
        }

        /// <summary>Percent done; null while it is not known (a spinner).</summary>
        public long? Position
        {
            get { return _Position; }
            set { _Position = value; OnPropertyChanged("Position"); OnPropertyChanged("IsIndeterminate"); }
        }

        public bool IsIndeterminate { get { return !_Position.HasValue; } }

        /// <summary>Takes what the job reported of this bar.</summary>
        public void Update(ProgressMessage pm)
        {
            if (pm == null || pm.Data == null) return;
            if (pm.Data.OperationLTID != null) Operation = pm.Data.OperationLTID;
            Message = pm.Data.MessageLTID ?? pm.Data.Message;
            Position = pm.Data.Position;
        }
    }
}
