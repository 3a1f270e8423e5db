/*
 * Sends plug-in log messages through one filter. Log formats the text and passes it to HomeSeer's
 * log when its level reaches LogLevel, or to the console while no HomeSeer proxy is set. It also
 * appends the text to a file when file logging is on and the level reaches FileLogLevel. The
 * property setters save each change to the plug-in's INI file and Init reads all three back, so
 * both need ImperiHomeApp.HS set first.
 */
using System;
using System.IO;

namespace HSPI_ImperiHome
{
    static class Logger
    {
        /// <summary>
        /// Ordered lowest to highest because Log compares with &gt;=, so a threshold of Info lets
        /// Info and Error through and drops Debug and Trace.
        /// </summary>
        public enum ELogLevel
        {
            Trace,
            Debug,
            Info,
            Error
        }

        private const string LOG_PATH = "Logs/";

        /// <summary>
        /// Serializes the file appends, so concurrent Log calls never write the log file at the
        /// same moment.
        /// </summary>
        private static readonly object s_lock = new object();
        private static ELogLevel s_logLevel = ELogLevel.Info;
        private static ELogLevel s_fileLogLevel = ELogLevel.Debug;
        private static bool s_logToFileEnabled;

        public static ELogLevel LogLevel
        {
            get => s_logLevel;
            set
            {
                s_logLevel = value;
                SaveSetting("log_level", value.ToString());
            }
        }

        public static ELogLevel FileLogLevel
        {
            get => s_fileLogLevel;
            set
            {
                s_fileLogLevel = value;
                SaveSetting("file_log_level", value.ToString());
            }
        }

        public static bool LogToFileEnabled
        {
            get => s_logToFileEnabled;
            set
            {
                s_logToFileEnabled = value;
                SaveSetting("log_to_file", value.ToString());
            }
        }

        public static void Init()
        {
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            // Enum.Parse is case-sensitive and throws on a name that is not an ELogLevel member.
            // Convert.ToBoolean accepts only true or false, in any case, and throws on anything
            // else.
            s_logLevel = (ELogLevel)Enum.Parse(typeof(ELogLevel), app.HS.GetINISetting(ImperiHomeApp.INI_SECTION_GENERAL, "log_level", ELogLevel.Info.ToString(), app.IniFile));
            s_fileLogLevel = (ELogLevel)Enum.Parse(typeof(ELogLevel), app.HS.GetINISetting(ImperiHomeApp.INI_SECTION_GENERAL, "file_log_level", ELogLevel.Debug.ToString(), app.IniFile));
            s_logToFileEnabled = Convert.ToBoolean(app.HS.GetINISetting(ImperiHomeApp.INI_SECTION_GENERAL, "log_to_file", "false", app.IniFile));
        }

        public static void Shut()
        {
            // Only the in-memory flag changes and the saved INI value stays, so the next Init
            // turns file logging back on if it was enabled.
            s_logToFileEnabled = false;
        }

        public static void LogError(string format, params object[] args)
        {
            Log(ELogLevel.Error, format, args);
        }

        public static void LogInfo(string format, params object[] args)
        {
            Log(ELogLevel.Info, format, args);
        }

        public static void LogDebug(string format, params object[] args)
        {
            Log(ELogLevel.Debug, format, args);
        }

        public static void LogTrace(string format, params object[] args)
        {
            Log(ELogLevel.Trace, format, args);
        }

        private static void SaveSetting(string key, string value)
        {
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            app.HS.SaveINISetting(ImperiHomeApp.INI_SECTION_GENERAL, key, value, app.IniFile);
        }

        private static void Log(ELogLevel level, string format, object[] args)
        {
            // Formatting only when arguments are given lets a plain message contain braces:
            // LogInfo("{x}") is logged as {x}, where string.Format would throw a FormatException.
            string message = args.Length > 0 ? string.Format(format, args) : format;
            ImperiHomeApp app = ImperiHomeApp.GetInstance();
            if (level >= s_logLevel)
            {
                if (app.HS != null)
                {
                    app.HS.WriteLog(ImperiHomeApp.PLUGIN_IN_NAME_SHORT + (level == ELogLevel.Error ? " Error" : ""), message);
                }
                else
                {
                    Console.WriteLine("{0} {1}: {2}", ImperiHomeApp.PLUGIN_IN_NAME_SHORT, level, message);
                }
            }
            // The file threshold is independent of the console one: with the defaults Info and
            // Debug, a LogDebug call reaches only the file.
            if (s_logToFileEnabled && level >= s_fileLogLevel)
            {
                lock (s_lock)
                {
                    Directory.CreateDirectory(LOG_PATH);
                    // The file is named after the INI file with its extension changed, so an
                    // IniFile of name.ini appends to Logs/name.log, and each line starts with the
                    // local time.
                    File.AppendAllText(LOG_PATH + Path.ChangeExtension(app.IniFile, ".log"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {level}: {message}{Environment.NewLine}");
                }
            }
        }
    }
}
