/*
 * Routes log messages to four caller-supplied delegates, one per level, and prefixes each message
 * with the library tag. Configure must run first. Until then, or for any delegate passed as null,
 * the matching method silently drops the message.
 */
using System;

namespace ZatcaParser.Logging
{
    public static class ZatcaLogger
    {
        const string DllName = "(ZatcaParser)";
        static Action<string> info;
        static Action<string> warn;
        static Action<string> error;
        static Action<string> debug;
        public static void Configure(Action<string> info, Action<string> warn, Action<string> error, Action<string> debug)
        {
            ZatcaLogger.info = info;
            ZatcaLogger.warn = warn;
            ZatcaLogger.error = error;
            ZatcaLogger.debug = debug;
        }

        /// <summary>
        /// For example, Info("start") passes "(ZatcaParser) =&gt; start" to the info delegate.
        /// </summary>
        public static void Info(string message) => info?.Invoke($"{DllName} => {message}");
        public static void Warn(string message) => warn?.Invoke($"{DllName} => {message}");
        public static void Error(string message) => error?.Invoke($"{DllName} => {message}");
        public static void Debug(string message) => debug?.Invoke($"{DllName} => {message}");
    }
}
