/*
 * Appends timestamped lines to a log file and flushes after each entry, so the file stays current
 * if the process ends abruptly. Dispose closes the file.
 */
using System;
using System.IO;

namespace SignerLib
{
    public class SimpleLogger : ILogger, IDisposable
    {
        private readonly StreamWriter _streamWriter;

        public SimpleLogger(string logFileLocation)
        {
            _streamWriter = new StreamWriter(logFileLocation, true);
        }

        public void Log(string logFormat, params object[] args)
        {
            // Twelve-hour time with AM/PM and no date, for example "03:07:12 PM ".
            _streamWriter.Write(DateTime.Now.ToString("hh:mm:ss tt "));
            _streamWriter.WriteLine(logFormat, args);
            _streamWriter.Flush();
        }

        public void LogError(Exception e, string extra)
        {
            // Placeholders are matched by index, so extra goes to {3} and the inner message to
            // {2}; a missing inner exception prints n/a.
            Log("[{0}] {1} [{3}]\n\tInner:{2}\n\tStackTrace:{4}", 
                e.GetType(), e.Message, e.InnerException == null ? "n/a" : e.InnerException.Message,extra, e.StackTrace);
        }

        public void Dispose()
        {
            _streamWriter.Flush();
            _streamWriter.Close();
        }
    }
}
