/*
 * Declares the logging contract: three WriteLogEntry overloads taking a severity, optional class
 * and method names, and an optional exception.
 */
namespace BRARETIA.KBase.Core
{
    using System;

    public interface ILogger
    {
        void WriteLogEntry(LogSeverity severity, string message);
        void WriteLogEntry(LogSeverity severity, string className, string methodName, string message);
        void WriteLogEntry(LogSeverity severity, string className, string methodName, string message, Exception exception);
    }

    public enum LogSeverity
    {
        INFO,
        WARN,
        ERR
    }
}
