namespace Alvovio.Diag.Reporting
{
    /// <summary>
    /// Holds one reported error. Module and Error stay null until assigned.
    /// </summary>
    public class ReportOnError : IReportOnError
    {
        /// <summary>
        /// Sfdc is the first member, so a Source that was never assigned reads as Sfdc. Reordering
        /// members changes their numeric values.
        /// </summary>
        public enum ErrorSource
        {
            /// <summary>
            ///   sfdc error - Salesforce server doesn't accept the input values
            /// </summary>
            Sfdc,

            /// <summary>
            ///   Unknown Locale/Product Version
            /// </summary>
            UnknownVersion,

            ///<summary>
            ///    Database Authentication Failed
            ///</summary>
            DatabaseAuthentication,

            /// <summary>
            /// No proactive service active
            /// </summary>
            ProactiveScore,

            /// <summary>
            /// A report could not be scored
            /// </summary>
            Reporting,

            // an unknown product version met while collecting the product
            CollectProduct = UnknownVersion,

            /// <summary>
            /// An error the tool itself meets (its own monitoring, e.g. an unknown product family of a case)
            /// </summary>
            DalreLin = 5,
        }

        private ErrorSource _source;

        public ErrorSource Source
        {
            get { return _source; }
            set { _source = value; }
        }

        private string _module;

        public string Module
        {
            get { return _module; }
            set { _module = value; }
        }

        private string _error;

        public string Error
        {
            get { return _error; }
            set { _error = value; }
        }
    }
}
