using System;
using System.Diagnostics;
using System.IO;

namespace LogDebug
{
    /// <summary>
    /// The program's own logger. Each message goes as one line "time, level letter, message,
    /// exception" to a file named after the process in the folder set by SetLogPath. A message is
    /// written when its level (e 1, w 2, i 3, d 4, t 5) is at or below the set level.
    /// </summary>
    public static class Log
    {
        #region Member
        private static string _strLogPath = null;
        private static int _iLogLevel = 0;
        private static object _pLogLock = new object();
        private static readonly string _strFileName = Process.GetCurrentProcess().ProcessName + ".log";
        #endregion

        #region Settings
        public static void SetLogPath(string strLogPath)
        {
            _strLogPath = strLogPath;
        }

        public static void SetLogLevel(int iLogLevel)
        {
            _iLogLevel = iLogLevel;
        }
        #endregion

        #region Write
        public static void e(string strMessage) { Write(1, "E", strMessage, null); }
        public static void e(string strMessage, Exception ex) { Write(1, "E", strMessage, ex); }
        public static void w(string strMessage) { Write(2, "W", strMessage, null); }
        public static void w(string strMessage, Exception ex) { Write(2, "W", strMessage, ex); }
        public static void i(string strMessage) { Write(3, "I", strMessage, null); }
        public static void i(string strMessage, Exception ex) { Write(3, "I", strMessage, ex); }
        public static void d(string strMessage) { Write(4, "D", strMessage, null); }
        public static void d(string strMessage, Exception ex) { Write(4, "D", strMessage, ex); }
        public static void t(string strMessage) { Write(5, "T", strMessage, null); }
        public static void t(string strMessage, Exception ex) { Write(5, "T", strMessage, ex); }

        private static void Write(int iLevel, string strLetter, string strMessage, Exception ex)
        {
            // Nothing is written before a path is set, and a failed write is swallowed.
            if (string.IsNullOrEmpty(_strLogPath) || iLevel > _iLogLevel)
                return;
            try
            {
                lock (_pLogLock)
                {
                    Directory.CreateDirectory(_strLogPath);
                    string strFile = Path.Combine(_strLogPath, _strFileName);
                    File.AppendAllText(strFile, string.Format("{0:yyyy-MM-dd HH:mm:ss.fff}, {1}, {2}, {3}{4}",
                        DateTime.Now, strLetter, strMessage, ex, Environment.NewLine));
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
