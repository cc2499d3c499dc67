/*
 * Four static events carry this library's log messages to whoever subscribes. Each Publish method
 * prefixes the text with "(ZatcaParser) => " and does nothing when no handler is attached.
 */
using EvvoDor;

namespace ZatcaParser
{
    public static class ZatcaNotifyHelpers
    {
        private const string dllName = "(ZatcaParser)";
        public static event LoggerDelegate InfoEvent;
        public static event LoggerDelegate WarnEvent;
        public static event LoggerDelegate ErrorEvent;
        public static event LoggerDelegate DebugEvent;
        public static void InfoEventPublish(string obj)
        {
            InfoEvent?.Invoke($"{dllName} => {obj}");
        }

        public static void WarnEventPublish(string obj)
        {
            WarnEvent?.Invoke($"{dllName} => {obj}");
        }

        public static void DebugEventPublish(string obj)
        {
            DebugEvent?.Invoke($"{dllName} => {obj}");
        }

        public static void ErrorEventPublish(string obj)
        {
            ErrorEvent?.Invoke($"{dllName} => {obj}");
        }

    }
}
