/*
 * Turns analytics events into log lines: the shorter overloads wrap their arguments in a Param
 * array and pass it to the last, which writes the event name followed by each name=value pair
 * through Debugger.Log.
 */
using System.Linq;
using Core.Debugging;

namespace Core.Analytics
{
    /// <summary>
    /// Analytics events. No analytics service here: each event is logged with its parameters.
    /// </summary>
    public static class Dispatcher
    {
        public class Param
        {
            public string name;
            public object value;

            public Param()
            {
            }

            public Param(string name, object value)
            {
                this.name = name;
                this.value = value;
            }
        }

        public static void SendEvent(string eventName)
        {
            // An empty array makes the Concat add nothing, so only the event name is logged.
            SendEvent(eventName, new Param[0]);
        }

        public static void SendEvent(string eventName, string paramName, object value)
        {
            SendEvent(eventName, new[] { new Param(paramName, value) });
        }

        public static void SendEvent(string eventName, Param[] parameters)
        {
            // SendEvent("level_end", "score", 12) logs "Analytics level_end score=12".
            Debugger.Log("Analytics " + eventName + string.Concat(parameters.Select(p => " " + p.name + "=" + p.value)));
        }
    }
}
