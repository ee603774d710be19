/*
 * Writes timestamped, tagged log lines to a stream set by SetStreamForLogs, flushing after every
 * line; until a stream is set, every message is dropped. Errors, error info and warnings always
 * reach Log. Info reaches it only when _bDisplayInfo is true, which it never is here because the
 * field is readonly false. Repeated info reaches it only for types registered beforehand with
 * RegisterRepeatedInfoObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Valnebex.Web.Silverlight.Core.Services.Logs
{
    public class LogService
    {
        private enum LogType
        {
            Error = 0,
            ErrorInfo = 1,
            Warning = 2,
            RepeatedInfo = 3,
            Info = 4
        }

        /// <summary>
        /// Stays null until SetStreamForLogs is called; each later call replaces it with a writer
        /// over the newly given stream.
        /// </summary>
        private static StreamWriter _logsStreamWriter = null;
        /// <summary>
        /// The Contains check in RegisterRepeatedInfoObject keeps each type in this list only once.
        /// </summary>
        private static List<Type> _repeatedInfoList = new List<Type>();
        private static readonly Boolean _bDisplayInfo = false;

        public static void RegisterRepeatedInfoObject(Type type)
        {
            if (!_repeatedInfoList.Contains(type))
            {
                _repeatedInfoList.Add(type);
            }
        }

        public static void LogError(String sLogMessage)
        {
            Log(LogType.Error, sLogMessage);
        }
        public static void LogErrorInfo(String sLogMessage)
        {
            Log(LogType.ErrorInfo, sLogMessage);
        }
        public static void LogWarning(String sLogMessage)
        {
            Log(LogType.Warning, sLogMessage);
        }
        public static void LogInfo(String sLogMessage)
        {
            if (_bDisplayInfo)
            {
                Log(LogType.Info, sLogMessage);
            }
        }
        /// <summary>
        /// A message tagged with an unregistered type is dropped silently.
        /// </summary>
        public static void LogRepeatedInfo(String sLogMessage, Type type)
        {
            if (_repeatedInfoList.Contains(type))
            {
                Log(LogType.RepeatedInfo, sLogMessage);
            }
        }
        public static void SetStreamForLogs(Stream s)
        {
            _logsStreamWriter = new StreamWriter(s);
        }

        private static void Log(LogType type, String sLogMessage)
        {
            // Fields are separated by spaces: local time as yyyy-MM-dd HH:mm:ss.fff, then the tag,
            // then the message; for example, an error disk full ends in (E) disk full.
            String timeAndMessage =
                    String.Format("{0} {1} {2}",
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"),
                    LogTypeToString(type),
                    sLogMessage);
            if (_logsStreamWriter != null)
            {
                _logsStreamWriter.WriteLine(timeAndMessage);
                // Flushing each line sends it to the stream at once, rather than waiting for the
                // writer's buffer to fill.
                _logsStreamWriter.Flush();
            }
        }

        private static String LogTypeToString(LogType type)
        {
            switch (type)
            {
                case LogType.Error:
                    return "(E)";
                case LogType.ErrorInfo:
                    return "(EI)";
                case LogType.Info:
                    return "(I)";
                case LogType.Warning:
                    return "(W)";
                case LogType.RepeatedInfo:
                    return "(RI)";
                default:
                    return "";
            }
        }
    }
}
