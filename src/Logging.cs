/*
 * Writes each log line to standard error as level, code, logger name and message joined by spaces,
 * so Error(904000, "x") from a logger named N writes "ERROR 904000 N x".
 */
using System;
using System.Linq;

namespace IXVEVO.Vision.Utils.Logging
{
    public interface ILogger
    {
        void Dbg3(Int32 code, String message);
        void Normal(Int32 code, String message, params Object[] data);
        void Error(Int32 code, String message);
    }

    public class LoggerEngine : ILogger
    {
        readonly String _name;

        public LoggerEngine(String name)
        {
            _name = name;
        }

        public void Dbg3(Int32 code, String message)
        {
            Write("DBG3", code, message);
        }

        public void Normal(Int32 code, String message, params Object[] data)
        {
            // Prepend puts the message ahead of the extra data, so Normal(1, "a", 2, 3) writes the
            // message text "a 2 3".
            Write("NORMAL", code, String.Join(" ", data.Prepend(message)));
        }

        public void Error(Int32 code, String message)
        {
            Write("ERROR", code, message);
        }

        void Write(String level, Int32 code, String message)
        {
            Console.Error.WriteLine(level + " " + code + " " + _name + " " + message);
        }
    }
}
