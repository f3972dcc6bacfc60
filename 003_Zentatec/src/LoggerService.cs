namespace Zentatec
{
    /// <summary>
    /// Static entry points that create a new InternalLogger on every call, with nothing cached.
    /// </summary>
    public static class LoggerService
    {
        /// <summary>
        /// Gets an InternalLogger instance.
        /// </summary>
        /// <param name="loggerClass">Initial tag.</param>
        /// <returns>INTERNAL_LOGGER instance.</returns>
        public static InternalLogger GetLogger(Type loggerClass)
        {
            // Uses the TraceSource path with the default switch level.
            return new InternalLogger(loggerClass);
        }

        /// <summary>
        /// Gets an InternalLogger instance.
        /// For log level, you may specify with additional arguments.
        /// </summary>
        /// <param name="loggerClass">Initial tag.</param>
        /// <param name="level">Initial logger level.</param>
        /// <returns>INTERNAL_LOGGER instance.</returns>
        public static InternalLogger GetLogger(Type loggerClass, InternalLogger.LoggerLevel level)
        {
            // Uses the second level scheme, so nothing gets written.
            return new InternalLogger(loggerClass, level);
        }

        /// <summary>
        /// Logs a message.
        /// </summary>
        /// <typeparam name="T">Type of the class that logged a given message.</typeparam>
        /// <param name="loggerClass">Tag tagString.</param>
        /// <param name="message">Message to be logged.</param>
        /// <param name="logLevel">DEBUG, INFO, WARN, ERROR or FATAL.</param>
        /// <param name="exception">Exception object.</param>
        public static void LogRecord<T>(Type loggerClass, string message, InternalLogger.LoggerLevel logLevel, Exception exception)
        {
            // T is never used, and the message and exception go to a logger method that writes
            // nothing.
            GetLogger(loggerClass, logLevel).LogRecord(logLevel, message, exception);
        }
    }
}
