/*
 * Writes timestamped lines, tagged with a level and the name passed to getInstance, to one log
 * file beside the executable. Each write opens the file, appends one UTF-8 line and closes it
 * again.
 */
using System;
using System.IO;
using System.Text;

namespace PdcCharNoGetter
{
    /// <summary>
    /// ログ出力。exeと同じフォルダのPdcCharNoGetter.logに1行ずつ追記する。
    /// </summary>
    public class Logger
    {
        private static readonly string LOG_FILE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PdcCharNoGetter.log");

        private readonly string name;

        private Logger(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Returns a new instance on every call; instances share only the file path.
        /// </summary>
        public static Logger getInstance(string name)
        {
            return new Logger(name);
        }

        public void info(string msg) { write("INFO", msg); }

        public void debug(string msg) { write("DEBUG", msg); }

        public void info_start(string method) { write("INFO", method + " start"); }

        public void info_end(string method) { write("INFO", method + " end"); }

        private void write(string level, string msg)
        {
            // For example, info_start("doExe") on a logger named "LoggerTest" writes a line ending
            // in "[INFO] LoggerTest doExe start".
            File.AppendAllText(LOG_FILE, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " [" + level + "] " + name + " " + msg + Environment.NewLine, Encoding.UTF8);
        }
    }
}
