/*
 * Logger that discards every message, for callers that need no log output.
 */
namespace SignerLib
{
    public class NullLogger : ILogger
    {
        public void Log(string logFormat, params object[] args)
        {
        }

        public void LogError(System.Exception e, string extra)
        {
        }
    }
}
