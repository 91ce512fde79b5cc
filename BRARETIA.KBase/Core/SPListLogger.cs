/*
 * Saves log entries as ProgramLog items through a KBaseDataContext opened on a web URL. Setting
 * DataContextUrl, directly or through the URL and SPWeb constructors, creates the context. It also
 * creates a StringWriter that captures the context's query log, and turns logging on. Each
 * WriteLogEntry overload passes its work to the four-argument one. That overload inserts one item
 * and submits it at once, so each entry is its own write.
 */
namespace BRARETIA.KBase.Core
{
    using System;
    using System.IO;
    using Microsoft.SharePoint;
    using BRARETIA.KBase.Data;

    /// <summary>
    /// Writes log entries as items in the log list through the LINQ data context. A logger built
    /// with the parameterless constructor has no context and silently drops every entry until
    /// DataContextUrl is set. Disposing the logger disposes its context and log writer.
    /// </summary>
    public class SPListLogger : ILogger, IDisposable
    {
        public SPListLogger() { }

        public SPListLogger(SPWeb web)
        {
            this.DataContextUrl = web.Url;
        }

        public SPListLogger(string url)
        {
            this.DataContextUrl = url;
        }

        #region Private instance members

        bool loggingEnabled = false;

        KBaseDataContext dc = null;
        StringWriter sw = null;
        #endregion

        #region Properties

        public string DataContextUrl
        {
            private get
            {
                return this.dc.Web;
            }
            set
            {
                // The previous context is disposed before a new one replaces it, so pointing the
                // logger at another URL does not leave the old context open.
                if (this.dc != null)
                    this.dc.Dispose();

                Initialize(value);
            }

        }
        #endregion

        #region Public methods

        private void Initialize(string url)
        {
            this.dc = new KBaseDataContext(url);
            this.sw = new StringWriter();
            this.dc.Log = sw;
            this.loggingEnabled = true;            
        }
        

        public void WriteLogEntry(LogSeverity severity, string message)
        {
            this.WriteLogEntry(severity, string.Empty, string.Empty, message);
        }

        public void WriteLogEntry(LogSeverity severity, string className, string methodName, string message, Exception exception)
        {
            // The exception text goes after a line break following the message; exception must not
            // be null, since its ToString is called here.
            this.WriteLogEntry(severity, className, methodName, message + System.Environment.NewLine + exception.ToString());
        }

        public void WriteLogEntry(LogSeverity severity, string className, string methodName, string message)
        {
            if (this.loggingEnabled)
            {
                ProgramLog log = new ProgramLog
                {
                    Severity = severity.ToString(),
                    Class = className,
                    Method = methodName,
                    Message = message
                };

                this.dc.ProgramLog.InsertOnSubmit(log);
                // Submitting per entry means an entry is stored even if the caller later fails or
                // never disposes the logger.
                this.dc.SubmitChanges();
            }
        } 

        public void Dispose()
        {
            if (this.dc != null)
                this.dc.Dispose();
            if (this.sw != null)
                this.sw.Dispose();
        }
        #endregion
    }
}
