/*
 * Carries the outcome of a database Load as a status, an optional message and an optional
 * exception, all fixed at construction. The DbAccessCmd.Result constructor maps the lower-level
 * status and its untyped Data into these fields.
 */
using System;
using Alvovio.Diag.Framework.NativeApi.Cmd;

namespace Alvovio.Help.Database
{
    public class Result
    {
        public enum StatusType
        {
            Success,
            Error,
            Exception,
            // the names the DLP collectors use for a database opened
            Ok = Success,
            NoError = Success
        }
        public StatusType Status{ get; private set; }
        public Exception Exception { get; private set; }
        public string Message { get; private set; }
        public Result(StatusType status, string message)
        {
            Status = status;
            Message = message;
        }
        public Result(StatusType status, string message, Exception exception)
            : this(status, message)
        {
            Exception = exception;
        }
        public Result(DbAccessCmd.Result result)
        {
            // An Exception status leaves Message null, while Unknown becomes an Error whose
            // message embeds Data. Any status not listed leaves Status at its default, Success,
            // with Message and Exception both null.
            switch (result.Status)
            {
                case DbAccessCmd.Status.Error:
                    Status = StatusType.Error;
                    // For Error, an exception payload supplies both Exception and its Message,
                    // while other data is kept only as text.
                    if(result.Data is Exception)
                    {
                        Exception = result.Data as Exception;
                        Message = Exception.Message;
                    }
                    else
                        Message = result.Data.ToString();
                    break;
                case DbAccessCmd.Status.Exception:
                    Status = StatusType.Exception;
                    Exception = (Exception) result.Data;
                    break;
                case DbAccessCmd.Status.Success:
                    Status = StatusType.Success;
                    Message = result.Data.ToString();
                    break;
                case DbAccessCmd.Status.Unknown:
                    Status = StatusType.Error;
                    Message =
                        string.Format(
                            "Status was Unknown, which indicates the command did not execute.  Its message is: {0}",
                            result.Data);
                    break;
                default:
                    break;
            }
        }
    }
}
