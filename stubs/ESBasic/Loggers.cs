// Stand-in for the outside ESBasic library: the logger that the build writes to.
using System;

namespace ESBasic.Loggers
{
    public enum ErrorLevel
    {
        Standard,
        High
    }

    public interface IAgileLogger
    {
        void Log(string errorType, string msg, string location, ErrorLevel level);
        void Log(Exception ee, string location, ErrorLevel level);
    }

    /// <summary>
    /// A logger that drops everything.
    /// </summary>
    public class EmptyAgileLogger : IAgileLogger
    {
        public void Log(string errorType, string msg, string location, ErrorLevel level)
        {
        }

        public void Log(Exception ee, string location, ErrorLevel level)
        {
        }
    }
}
