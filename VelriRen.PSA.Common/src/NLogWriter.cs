/*
 * Wraps NLog so each message is sent as a JSON entry carrying a UTC time, the level name, the
 * message and, when an exception is given, its message, type and stack trace; the JSON goes to the
 * debug output and to a logger created on first use.
 */
using System;
using System.Diagnostics;
using NLog;
using VelriRen.PSA.Login.Common;

namespace VelriRen.PSA.Common
{
    public static class NLogWriter
    {
        private static Logger logger;

        private static Logger getLogger()
        {
            if (logger == null)
            {
                // GetCurrentClassLogger names the logger after NLogWriter, the class calling it.
                logger = LogManager.GetCurrentClassLogger();
            }
            return logger;
        }

        public static void Log(LogLevel level, string message, Exception ex = null)
        {

            Log logEntry = getLogEntry(level, message, ex);
            OutputToNlog(level, logEntry.ToJson());
        }

        private static void OutputToNlog(LogLevel logLevel, string json)
        {
            Debug.WriteLine(json);
            getLogger().Log(logLevel, json);
        }

        private static Log getLogEntry(LogLevel type, string message, Exception ex = null)
        {
            var log = new Log();
            log.Event = new Event()
            {
                Date = DateTime.UtcNow,
                Error = ex == null ? null : new Error { Message = ex.Message, Type = ex.GetType().ToString(), StackTrace = ex.StackTrace },
                Message = message,
                Type = type.ToString()
            };

            return log;
        }
    }
}
