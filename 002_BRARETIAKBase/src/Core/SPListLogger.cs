using System;
using System.IO;
using Microsoft.SharePoint;
using BRARETIA.KBase.Data;

namespace BRARETIA.KBase.Core
{
    /// <summary>
    /// Writes each log entry as an item in the Log list through LINQ to SharePoint.
    /// </summary>
    public class SPListLogger : ILogger
    {
        private SPWeb web = null;
        /// <summary>
        /// Stays false after the parameterless constructor, so writes do nothing until
        /// DataContextUrl is set.
        /// </summary>
        private bool loggingEnabled = false;
        private KBaseDataContext dc = null;
        private StringWriter sw = null;

        public SPListLogger()
        {
            
        }

        public SPListLogger(SPWeb web)
        {
            DataContextUrl = web.Url;
        }

        public SPListLogger(string url)
        {
            DataContextUrl = url;
        }

        public string DataContextUrl { 
            private get
            {
                return dc.Web;
            }
            set
            {
                // Setting a new URL disposes the previous context before a new one is built.
                if (dc != null)
                {
                    dc.Dispose();
                }
                Initialize(value);
            } }

        private void Initialize(string url)
        {
            dc = new KBaseDataContext(url);

            sw = new StringWriter();

            // Query text the context produces is captured in memory in sw.
            dc.Log = sw;

            loggingEnabled = true;
        }

        #region ILogger Members

        public void WriteLogEntry(LogSeverity severity, string message)
        {
            WriteLogEntry(severity, string.Empty, string.Empty, message);
        }

        public void WriteLogEntry(LogSeverity severity, string className, string methodName, string message, Exception exception)
        {
            // The exception text is appended after a line break in the same message.
            WriteLogEntry(severity, className, methodName, message + Environment.NewLine + exception.ToString());
        }

        public void WriteLogEntry(LogSeverity severity, string className, string methodName, string message)
        {
            if (loggingEnabled)
            {
                ProgramLog logEntry = new ProgramLog()
                {
                    Severity = severity.ToString(),
                    Class = className,
                    Method = methodName,
                    Message = message
                };

                dc.ProgramLog.InsertOnSubmit(logEntry);
                // Each entry is submitted at once, one round trip per call.
                dc.SubmitChanges();
            }
        }

        #endregion
    }
}
