/*
 * Declares two sqlite-net row types, each keyed by a string ID: free-text log lines go to
 * LoggingStore and error records go to ErrorStore.
 */
using System;
using SQLite;

namespace SharedCode.Controller
{
    [TableAttribute("LoggingStore")]
    public class LoggingEntity
    {
        public LoggingEntity()
        {
        }
        [PrimaryKey]
        public string ID { get; set; }
        public DateTime SystemTime { get; set; }
        public string Log { get; set; }
    }

    /// <summary>
    /// Every column besides ID is a nullable string or a time, so a row can hold a failed request's
    /// URL and messages, or only an error message.
    /// </summary>
    [TableAttribute("ErrorStore")]
    public class ErrorEntity
    {
        public ErrorEntity()
        {
        }
        [PrimaryKey]
        public string ID { get; set; }
        public DateTime SystemTime { get; set; }
        public string ErrorMessage { get; set; }
        public string StackTrace { get; set; }
        public string Url { get; set; }
        public string RequestMessage { get; set; }
        public string ResponseMessage { get; set; }
        public string FunctionName { get; set; }
        public string AppVersion { get; set; }
    }
}
