using System;
using System.IO;

namespace Intel.SBA.Utils
{
    /// <summary>
    /// Writes one line per call, with time and level, to &lt;LogFilePath&gt;&lt;name&gt;.log. Every line is flushed at
    /// once, since the installer helper ends without disposing the logger.
    /// </summary>
    public sealed class SbaLogger : IDisposable
    {
        /// <summary>
        /// The folder of the log file, ending in a separator; the temp folder until Main sets it.
        /// </summary>
        public static string LogFilePath = Path.GetTempPath();

        public static readonly SbaLogger Instance = new SbaLogger();

        private StreamWriter _writer;

        private SbaLogger()
        {

        }

        public void Init(string name)
        {
            _writer = new StreamWriter(LogFilePath + name + ".log", true) { AutoFlush = true };
        }

        public void Info(object message)
        {
            Write("INFO", message);
        }

        public void Warning(object message)
        {
            Write("WARNING", message);
        }

        public void Error(object message)
        {
            Write("ERROR", message);
        }

        public void Error(Exception ex, string message)
        {
            Write("ERROR", message + ": " + ex);
        }

        public void SupportInfo(object message)
        {
            Write("SUPPORT", message);
        }

        public void SupportInfo(Exception ex, string message)
        {
            Write("SUPPORT", message + ": " + ex);
        }

        public void Verbose(object message)
        {
            Write("VERBOSE", message);
        }

        private void Write(string level, object message)
        {
            _writer?.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
        }

        public void Dispose()
        {
            _writer?.Dispose();
            _writer = null;
        }
    }
}
