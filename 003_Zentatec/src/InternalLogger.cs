/*
 * Writes log records through a System.Diagnostics TraceSource named after a given type's full
 * name, using two separate level schemes. With LOGGER_LEVEL, the constructor sets the source's
 * switch, and LogRecord turns each record's level into a TraceEventType, so a record is written
 * only when its event type passes that switch. With LoggerLevel, the constructor keeps the type
 * and level in fields beside the source.
 */
using System.Diagnostics;

namespace Zentatec
{
    public class InternalLogger
    {
        /// <summary>
        /// Values run from ALL (0) to OFF (8), but every use maps them by name in a switch, so the
        /// numbers themselves are never compared.
        /// </summary>
        public enum LOGGER_LEVEL
        {
            ALL = 0,
            SEVERE = 1,
            WARNING = 2,
            INFO = 3,
            CONFIG = 4,
            FINE = 5,
            FINER = 6,
            FINEST = 7,
            OFF = 8,
        }

        private static readonly LOGGER_LEVEL DEFAULT_LOGGER_LEVEL;

        /// <summary>
        /// Created in each of the three constructors and named by loggerClass.FullName, so a null
        /// loggerClass throws before any logging happens.
        /// </summary>
        private readonly TraceSource logger;

        public InternalLogger(Type loggerClass)
        {
            // No level is given here, so the switch keeps the TraceSource default level.
            logger = new TraceSource(loggerClass.FullName);
        }

        public InternalLogger(Type loggerClass, LOGGER_LEVEL level)
        {
            logger = new TraceSource(loggerClass.FullName);

            // CONFIG through FINEST all become Verbose, and ALL or an unknown value becomes All.
            // For example, WARNING sets SourceLevels.Warning, which lets Critical, Error and
            // Warning events through, so a later INFO record is dropped.
            switch (level)
            {
                case LOGGER_LEVEL.SEVERE:
                    logger.Switch.Level = SourceLevels.Error;
                    break;
                case LOGGER_LEVEL.WARNING:
                    logger.Switch.Level = SourceLevels.Warning;
                    break;
                case LOGGER_LEVEL.INFO:
                    logger.Switch.Level = SourceLevels.Information;
                    break;
                case LOGGER_LEVEL.CONFIG:
                case LOGGER_LEVEL.FINE:
                case LOGGER_LEVEL.FINER:
                case LOGGER_LEVEL.FINEST:
                    logger.Switch.Level = SourceLevels.Verbose;
                    break;
                case LOGGER_LEVEL.OFF:
                    logger.Switch.Level = SourceLevels.Off;
                    break;
                case LOGGER_LEVEL.ALL:
                default:
                    logger.Switch.Level = SourceLevels.All;
                    break;
            }
        }

        /// <summary>
        /// The message and the exception are both format arguments, so braces in the message are
        /// written as they are and the exception always follows the message.
        /// </summary>
        public void LogRecord(LOGGER_LEVEL level, string message, Exception exception)
        {
            // OFF writes nothing, whatever the switch allows. ALL and unknown values are written
            // as Verbose, so a logger built with SEVERE (switch at Error) filters them out.
            switch (level)
            {
                case LOGGER_LEVEL.SEVERE:
                    logger.TraceEvent(TraceEventType.Error, 0, "{0} {1}", message, exception);
                    break;
                case LOGGER_LEVEL.WARNING:
                    logger.TraceEvent(TraceEventType.Warning, 0, "{0} {1}", message, exception);
                    break;
                case LOGGER_LEVEL.INFO:
                    logger.TraceEvent(TraceEventType.Information, 0, "{0} {1}", message, exception);
                    break;
                case LOGGER_LEVEL.CONFIG:
                case LOGGER_LEVEL.FINE:
                case LOGGER_LEVEL.FINER:
                case LOGGER_LEVEL.FINEST:
                    logger.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}", message, exception);
                    break;
                case LOGGER_LEVEL.OFF:
                    break;
                case LOGGER_LEVEL.ALL:
                default:
                    logger.TraceEvent(TraceEventType.Verbose, 0, "{0} {1}", message, exception);
                    break;
            }
        }

        private Type _loggerClass;
        /// <summary>
        /// The fields and constructor below belong to the second scheme; the constructor also
        /// creates the TraceSource, at its default level, so the first scheme's LogRecord works.
        /// </summary>
        private LoggerLevel _level;

        /// <summary>
        /// Second scheme, running from DEBUG (0) to FATAL (4); it shares no values or mapping with
        /// LOGGER_LEVEL.
        /// </summary>
        public enum LoggerLevel
        {
            DEBUG,
            INFO,
            WARN,
            ERROR,
            FATAL,
        }

        public InternalLogger(Type loggerClass, LoggerLevel level)
        {
            logger = new TraceSource(loggerClass.FullName);
            _loggerClass = loggerClass;
            _level = level;
        }

        public void LogRecord(LoggerLevel logLevel, string message, Exception exception)
        {
        }
    }
}
