/*
 * Keeps a table of named stopwatches and an indent counter that every caller shares. StartTiming
 * and StopTiming pair up by message. Starting a name again drops the running watch, and stopping
 * an unknown name only logs a warning. Log has an empty body, so nothing is printed.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace EvsaVex.Core.Calculation
{
    public static class DebugHelper
    {
        /// <summary>
        /// Grows by 2 for each started timing or expression and shrinks by 2 when it ends.
        /// </summary>
        private static int _indent = 0;
        private static Dictionary<string, Stopwatch> _stopWatches = new Dictionary<string, Stopwatch>();

        public static void ExpressionEvaluateStart(string expr)
        {
            _indent += 2;
        }

        public static void Log(string message)
        {
        }

        public static void ExpressionEvaluateEnd(object result)
        {
            _indent -= 2;
        }

        public static void StartTiming(string message)
        {
            if (_stopWatches.ContainsKey(message))
            {
                // Undoes the indent of the earlier start before adding it again, so a restart
                // leaves the indent unchanged overall.
                _indent -= 2;
                Log("Warning: Timing restarted for '" + message + "'");
                _stopWatches.Remove(message);
            }
            Log("Starting " + message);

            _indent += 2;
            var sw = new Stopwatch();
            _stopWatches.Add(message, sw);
            sw.Start();
        }

        public static void StopTiming(string message)
        {
            if (!_stopWatches.ContainsKey(message))
            {
                Log("Warning: Timing stopped for nonexsiting '" + message + "'");
                return;
            }

            var timing = _stopWatches[message];
            timing.Stop();
            _stopWatches.Remove(message);

            _indent -= 2;
            Log($"Ending {message}, {timing.ElapsedMilliseconds} ms");
        }
    }
}
