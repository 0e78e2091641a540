/*
 * Sets up log4net for the process. It sets the root level, optionally loads an XML configuration
 * file, and then always attaches a rolling file appender and a console appender to the root
 * logger. Init does not reset the repository, so each further call adds another pair of appenders.
 */
using System;
using System.Text;
using log4net;
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using System.Diagnostics;
using log4net.Config;
using System.Net;
using System.IO;

namespace NorsaVex.ImportExport.IOCore
{    
    public class LogInitializer
    {
        private static string LogName = "ImportExport";
        private static string BasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NorsaVex", "Compass");
        /// <summary>
        /// Log files are written to a Log folder under the machine-wide application data folder.
        /// </summary>
        private static string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "NorsaVex", "Compass", "Log");

        public static void Init()
        {
            string configFile = Appreader.GetApplicationValue("log.configfile");
            string level = Appreader.GetApplicationValue("LogLevel");

            // do not reset   
            Hierarchy hierarchy = ((Hierarchy)LogManager.GetRepository());
            RootLogger root = (RootLogger)hierarchy.Root;

            string fmt = "%d %-5p %m - [%t] [%c]%n";

            // An empty or missing LogLevel setting falls back to WARN. The level is set before the
            // file configuration is loaded, so that configuration may override it.
            root.Level = string.IsNullOrEmpty(level) ? hierarchy.LevelMap["WARN"] : hierarchy.LevelMap[level];
            // loaded configuration from file
            if (configFile != null)
            {
                try
                {
                    // The file name is resolved against the application base directory and read
                    // through WebRequest, which treats a local path as a file URI.
                    string loadFrom = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configFile);
                    WebRequest r = WebRequest.Create(loadFrom);
                    using (WebResponse response = r.GetResponse())
                        XmlConfigurator.Configure(response.GetResponseStream());
                }
                catch (Exception ex)
                {
                    // A failed configuration only raises a debug assertion; setup then continues
                    // with the appenders below.
                    Debug.Fail("Error while configuring\n\n"+ ex);
                }
            }

                // Setup RollingFileAppender dynamically and attach to ROOT
                string maxSize = "10KB";
                // The file rolls over at 10KB and keeps up to five size-based backups.
                int maxBackupIdx = 5;
                RollingFileAppender patternAppender = new RollingFileAppender();
                patternAppender.Layout = new PatternLayout(fmt);
                patternAppender.File = GetLogFileName();
                patternAppender.AppendToFile = true;
                patternAppender.MaximumFileSize = maxSize;
                patternAppender.MaxSizeRollBackups = maxBackupIdx;
                // ActivateOptions runs after all properties are set, so the appender opens its
                // file with those settings.
                patternAppender.ActivateOptions();
                root.AddAppender(patternAppender);

                // Setup ConsoleAppender dynamically and attach to ROOT
                ConsoleAppender consoleAppender = new ConsoleAppender{Layout = new PatternLayout(fmt)};
                root.AddAppender(consoleAppender);
                // Marks the repository as configured now that appenders are attached.
                hierarchy.Configured = true;
        }

        /// <summary>
        /// Builds "&lt;app domain name&gt; - ", then the local time as a four-digit year followed
        /// by two-digit month, day, hour and minute, then ".log", so starts in different minutes
        /// get separate files. It also overwrites the static LogName with the app domain name.
        /// </summary>
        private static string GetLogFileName()
        {
            DateTime date = DateTime.Now;
            LogName = AppDomain.CurrentDomain.FriendlyName;

            StringBuilder filename = new StringBuilder();
            filename.Append(LogName).Append(" - ");
            filename.Append(String.Format("{0,-4:D4}{1,-2:D2}{2,-2:D2}-{3,-2:D2}{4,-2:D2}",
                date.Year, date.Month, date.Day,
                date.Hour, date.Minute));
            filename.Append(".log");

            return Path.Combine(LogPath, filename.ToString());
        }

        private static void CheckDirectory(string subdir)
        {
            string path = Path.Combine(BasePath,subdir);
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }
    }
}
