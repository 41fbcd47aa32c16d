/*
 * Each Add stores an entry in a thread-safe queue, forwards the text to the ILogger by level, then
 * raises MessageAdded. A consumer takes entries back in order through Dequeue, and
 * GetSpreadSheetString turns entries into tab-separated lines. Levels other than Information,
 * Warning and Error are queued and raise the event but are not forwarded. Errors that carry an
 * exception go to SendErrorToRALLEREX or to LogError, chosen by SendErrorsToRALLEREX.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared
{
    public class Log
    {
        public class Entry
        {
            /// <summary>
            /// Built once from the culture current when the type first loads: a fixed
            /// year-month-day date and that culture's long time pattern.
            /// </summary>
            static readonly string TimeStampExportFormat = @"yyyy-MM-dd " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;

            internal Entry(string source, string message, LogLevel level)
            {
                Time = DateTime.Now;
                Source = source;
                Message = message;
                LogLevel = level;
            }

            public DateTime Time { get; }
            public string Source { get; }
            public string Message { get; }
            public LogLevel LogLevel { get; }

            public string TimeString => string.Format("{0} ", Time.ToShortDateString()) + Time.ToLongTimeString();
            /// <summary>
            /// One tab-separated line: timestamp, source, level name such as Error, then the
            /// message.
            /// </summary>
            internal string SpreadSheetString => $"{Time.ToString(TimeStampExportFormat)}\t{Source}\t{LogLevel.ToString()}\t{Message}";
        }

        private readonly ILogger logger;
        readonly ConcurrentQueue<Entry> messages = new();

        public Log(ILogger logger)
        {
            this.logger = logger;
        }

        public event EventHandler MessageAdded;

        public bool SendErrorsToRALLEREX { get; set; }

        /// <summary>
        /// Returns null once the queue is empty, so a reader can loop until null.
        /// </summary>
        public Entry? Dequeue()
        {
            if (messages.TryDequeue(out var toReport))
            {
                return toReport;
            }
            return null;
        }

        public void Add(string source, string message, LogLevel level, Exception exception = null)
        {
            var entry = new Entry(source, message, level);
            messages.Enqueue(entry);

            // Source "Player" and message "started" give "Player / started".
            var combined = source + " / " + message;

            switch (level)
            {
                case LogLevel.Information:
                    logger.LogInformation(combined);
                    break;
                case LogLevel.Warning:
                    logger.LogWarning(combined);
                    break;
                case LogLevel.Error:
                    if (exception == null)
                    {
                        logger.LogError(combined);
                    }
                    else
                    {
                        if (this.SendErrorsToRALLEREX)
                        {
                            LogUtils.Instance.SendErrorToRALLEREX(logger, exception, combined);
                        }
                        else
                        {
                            logger.LogError(exception, combined);
                        }
                    }
                    break;
            }

            // The event carries no entry; listeners get it through Dequeue.
            this.MessageAdded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes one line per entry, in the order the sequence yields them.
        /// </summary>
        public static string GetSpreadSheetString(IEnumerable<Entry> logEntries)
        {
            var sb = new StringBuilder();
            foreach (Log.Entry logEntry in logEntries)
            {
                sb.AppendLine(logEntry.SpreadSheetString);
            }
            return sb.ToString();
        }

        public void LogError(string logSource, string message, Exception exception = null) => this.Add(logSource, message, LogLevel.Error, exception);
        public void LogInfo(string logSource, string message) => this.Add(logSource, message, LogLevel.Information);
    }
}
