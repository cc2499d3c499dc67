/*
 * Publishes log text through four static events, one per level, so host code can route messages by
 * subscribing. Each publish method tags the text with a fixed prefix and does nothing when the
 * event has no subscribers.
 */
namespace EvvoDor
{
    public static class EvvoDorHelper
    {
        /// <summary>
        /// Prefix joined to every message with " =&gt; ", so "started" is published as
        /// "(MenaSevice) =&gt; started".
        /// </summary>
        private const string dllName = "(MenaSevice)";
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

    public delegate void LoggerDelegate(string message);
}
