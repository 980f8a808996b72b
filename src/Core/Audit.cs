using System;

namespace Core
{
    public enum EventType { Exception }

    /// <summary>
    /// Writes audit events, one line each, to standard error.
    /// </summary>
    public static class Audit
    {
        public static void Add(string userId, string eventType, string message, string details, string source, bool notify)
        {
            Console.Error.WriteLine(String.Join(" | ", DateTime.Now.ToString("s"), userId, eventType, source, message, details.Replace(Environment.NewLine, " ")));
        }
    }
}
