// Stand-in for the game's MatchLogic library: only the members this project calls.
using System;

namespace MatchLogic
{
    public enum GameMode
    {
        Casual,
        Ranked,
        Draft,
    }

    public static class RainierServiceLogger
    {
        public enum LogLevel
        {
            Debug,
            Warning,
        }
        public static void Log(string message, LogLevel level = LogLevel.Debug)
        {
            Console.WriteLine(string.Format("[{0}] {1}", level, message));
        }
    }
}
