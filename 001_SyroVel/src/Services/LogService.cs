/*
 * Sets up log4net once, at construction, with a single file appender, and exposes thin per-level
 * methods. The file name comes from the local date at the moment of construction, so an instance
 * keeps writing to the same file after midnight. MinimalLock holds the file open only while a line
 * is being written, so other processes can share it. Messages passed to Dbg are discarded.
 */
using SyroVel.Services;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using System;
using System.IO;
using SyroVel.Utils;

namespace SyroVel.Services
{
    public class LogService : ILogService
    {
        private ILog _log;

        /// <summary>
        /// The logger writes to the daily file IL_logs/yyyy_M_d.txt beside the assembly.
        /// </summary>
        public LogService()
        {
            var appender = new FileAppender
            {
                File = GetPathAsseblyDirectory(GetLogFilePath()),
                LockingModel = new FileAppender.MinimalLock(),
                Layout = new PatternLayout("%date %-5level %message%newline")
            };
            // ActivateOptions must run after File, LockingModel and Layout are set and before
            // Configure, because it is what applies those settings.
            appender.ActivateOptions();
            BasicConfigurator.Configure(appender);
            _log = LogManager.GetLogger(typeof(LogService));
        }

        #region -- Private Methods --

        #region GetLogFilePath()

        /// <summary>
        /// Generate the logfile name from the current date.
        /// </summary>
        /// <returns>Name of the logfile.</returns>
        private static string GetLogFilePath()
        {
            var    username    = string.Empty;
            var    currentDate = DateTime.Now;
            // Month and day are not zero-padded, so month 3 and day 5 produce "<year>_3_5".
            return string.Format($@"{currentDate.Year}_{currentDate.Month}_{currentDate.Day}");
        }
        #endregion

        #region GetPathAsseblyDirectory(string fileName)

        private string GetPathAsseblyDirectory(string fileName)
        {
            var    username = string.Empty;
            string path     = "IL_logs";
            string filename = string.Format($@"{fileName}" + $@".txt");
            var    dir      = Path.Combine($@"{PathUtils.AssemblyDirectory}", $"{path}");

            DirectoryInfo directoryInfo = new DirectoryInfo(dir);
            // Creates IL_logs under the assembly folder when it is missing.
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
            }

            return Path.Combine($@"{dir}", $@"{filename}");
        }
        #endregion

        #endregion

        #region -- Public Methods --


        public void Inf(string msg)
        {
            _log.Info(msg);
        }

        public void Dbg(string msg)
        {
        }

        public void Err(string msg)
        {
            _log.Error(msg);
        }

        public void Wrn(string msg)
        {
            _log.Warn(msg);
        }

        /// <summary>
        /// Returns only the date stem, with no folder or .txt extension. It is recomputed on each
        /// call, so after midnight it can differ from the file the appender is writing to.
        /// </summary>
        public string LogFileName()
        {
            return GetLogFilePath();
        }

        #endregion
    }
}
