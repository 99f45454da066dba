/*
 * Records the outcome of one autofix run as a mutable object whose properties carry ReportColumn
 * attributes naming their report columns. The outcome methods set Result, and in the reboot cases
 * also the reboot and re-run flags, then return the same instance so calls can be chained, as in
 * new AutofixResult().SucceededReboot(true). None of them clears flags set by an earlier call, so
 * the values reflect every call made on the instance. ErrorMessage is the one property without a
 * ReportColumn attribute.
 */
using System.Text;

namespace Alvovio.Diag.Reporting
{
    public class AutofixResult
    {
        public enum Type
        {
            Succeeded, 
            Error,
            Canceled,
            SafeMode
        }

        private Type _result;
        [ReportColumn("result", Type=ReportColumn.DataType.String, Size=20, Default=ReportColumn.DefaultType.Null, 
            Comment="The result of the autofix.  Can be Succeeded, Error, Canceled, SafeMode.")]
        public Type Result
        {
            get { return _result; }
            set { _result = value; }
        }

        private bool _rebootRequired;
        [ReportColumn("is_reboot_required", Default=ReportColumn.DefaultType.Null, 
            Comment="true if reboot is required, otherwise false.")]
        public bool IsRebootRequired
        {
            get { return _rebootRequired; }
            set { _rebootRequired = value; }
        }

        private bool _reRun;
        [ReportColumn("is_rerun", Default=ReportColumn.DefaultType.Null, 
            Comment="if is_reboot_required is true, then indicates if SymDiag was rerun after the reboot.")]
        public bool IsReRun
        {
            get { return _reRun; }
            set { _reRun = value; }
        }

        private string _messageid;
        [ReportColumn("message", Size=200, Default=ReportColumn.DefaultType.Null, 
            Comment="This combines the fields Message, Messageid, and Error")]
        public string MessageId
        {
            get { return _messageid; }
            set { _messageid = value; }
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { _errorMessage = value; }
        }

        /// <summary>
        /// Sets only Result; IsRebootRequired and IsReRun keep whatever they held, which is false
        /// on a fresh instance.
        /// </summary>
        public AutofixResult Succeeded()
        {
            Result = Type.Succeeded;
            return this;
        }

        /// <summary>
        /// Goes through Succeeded so Result is set the same way, then adds the reboot flag and the
        /// given re-run flag.
        /// </summary>
        public AutofixResult SucceededReboot(bool isReRun)
        {
            Succeeded();
            IsRebootRequired = true;
            IsReRun = isReRun;
            return this;
        }
        public AutofixResult Error()
        {
            Result = Type.Error;
            return this;
        }

        public AutofixResult Canceled()
        {
            Result = Type.Canceled;
            return this;
        }

        /// <summary>
        /// Unlike Error and Canceled, this also forces IsRebootRequired to true and stores the
        /// re-run flag.
        /// </summary>
        public AutofixResult SafeMode(bool isReRun)
        {
            Result = Type.SafeMode;
            IsRebootRequired = true;
            IsReRun = isReRun;
            return this;
        }

        /// <summary>
        /// Appends the fields with no separators. A succeeded reboot with no re-run and a null
        /// MessageId yields SucceededTrueFalse, because appending a null string adds nothing.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(Result);
            sb.Append(IsRebootRequired);
            sb.Append(IsReRun);
            sb.Append(MessageId);
            return sb.ToString();
        }
    }
}
