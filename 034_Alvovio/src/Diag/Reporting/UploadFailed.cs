/*
 * Holds the details of a failed upload: a failure text, the status code both as a string and as an
 * int, and the upload type. The two status code properties are set separately.
 */
namespace Alvovio.Diag.Reporting
{
    public class UploadFailed : IUploadFailed
    {
        private string _failure;
        private string _statusCode;
        private int _statusCodeI;
        private UploadType _type;

        public string Failure
        {
            get { return _failure; }
            set { _failure = value;  }
        }
        public string StatusCode
        {
            get { return _statusCode; }
            set { _statusCode = value; }
        }

        public int StatusCodeI
        {
            get { return _statusCodeI; }
            set { _statusCodeI = value; }
        }

        public UploadType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Ftp is the only member and has the value zero, so Type reads Ftp until it is set
        /// otherwise.
        /// </summary>
        public enum UploadType
        {
            Ftp
        }
    }
}
