using System;

namespace LORVIVIO.Base.Logging.Universal
{
    /// <summary>
    /// A single message of a universal log file.
    /// </summary>
    public class UniversalLogFileBufferedMessage
    {
        /// <summary>
        /// Values are set only here; the setters are private, so an instance does not change after
        /// construction.
        /// </summary>
        public UniversalLogFileBufferedMessage(LogLevel level, string context, string message, DateTime timestamp)
        {
            Level = level;
            Context = context;
            Message = message;
            Timestamp = timestamp;
        }

        public LogLevel Level { get; private set; }

        /// <summary>
        /// Message context.
        /// </summary>
        public string Context { get; private set; }

        /// <summary>
        /// Message as stored in the file.
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// UTC timestamp.
        /// </summary>
        public DateTime Timestamp { get; private set; }
    }
} // LORVIVIO.Base.Logging.Universal namespace
