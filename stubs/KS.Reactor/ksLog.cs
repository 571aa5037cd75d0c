// Stand-in replacement for the KS.Reactor networking library's log, written from its callers in src/.
using System;

namespace KS.Reactor
{
    public static class ksLog
    {
        public static void Error(object source, string message)
        {
            Write("ERROR", source, message);
        }

        public static void Error(object source, string message, Exception exception)
        {
            Write("ERROR", source, message + ": " + exception.GetType().Name + ": " + exception.Message);
        }

        public static void Warning(object source, string message)
        {
            Write("WARNING", source, message);
        }

        public static void Warning(string message)
        {
            Write("WARNING", null, message);
        }

        private static void Write(string level, object source, string message)
        {
            string name = source == null ? "" : (source as Type ?? source.GetType()).Name + ": ";
            Console.Error.WriteLine("[" + level + "] " + name + message);
        }
    }
}
