using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.Debugger.Probe.Predict
{
    /// <summary>
    /// The calls that Predict inserts into its instrumented copy of the debugged method. Run in the Ilrun interpreter,
    /// each call is hooked (Ilrun.Hooks.DebuggerProbeHooks) and its arguments are recorded in the interpreter host's
    /// execution tracker, one after the other; run natively, the calls are recorded in <see cref="Events"/>.
    /// Every call starts with a tag "kind:node id[:more]" that says what happened where.
    /// </summary>
    public static class Hook
    {
        private static readonly List<KeyValuePair<string, object>> _events = new List<KeyValuePair<string, object>>();

        /// <summary>The calls made since the last <see cref="StartNewSubmission"/>, with their value (null for none).</summary>
        public static IList<KeyValuePair<string, object>> Events => _events;

        public static void StartNewSubmission()
        {
            _events.Clear();
        }

        public static void BeginLoop(string tag)
        {
            _events.Add(new KeyValuePair<string, object>(tag, null));
        }

        public static void BeginInsideLoop(string tag)
        {
            _events.Add(new KeyValuePair<string, object>(tag, null));
        }

        public static void EndLoop(string tag)
        {
            _events.Add(new KeyValuePair<string, object>(tag, null));
        }

        public static void LogEnterBranch(string tag)
        {
            _events.Add(new KeyValuePair<string, object>(tag, null));
        }

        public static void LogLoopValue(string tag, object value)
        {
            _events.Add(new KeyValuePair<string, object>(tag, value));
        }
    
        /// <summary>
        /// The branches the if <paramref name="nodeId"/> took, from the calls made since the last submission, each time it
        /// was reached inside the loops <paramref name="pathFromRootToCurrent"/> (loop node ids, outermost first, as
        /// running when the if was reached).
        /// </summary>
        public static BranchTrueFalseValues GetBranchTrueFalseValues(int nodeId, IReadOnlyList<int> pathFromRootToCurrent)
        {
            var running = new List<int>();
            var booleans = new List<bool>();
            foreach (KeyValuePair<string, object> call in _events)
            {
                string[] tag = call.Key.Split(':');
                int id = int.Parse(tag[1]);
                switch (tag[0])
                {
                    case "BeginLoop":
                        running.Add(id);
                        break;
                    case "EndLoop":
                        running.RemoveAt(running.Count - 1);
                        break;
                    case "Branch":
                        if (id == nodeId && running.SequenceEqual(pathFromRootToCurrent))
                        {
                            booleans.Add(tag[2] == "1");
                        }
                        break;
                }
            }
            return new BranchTrueFalseValues(booleans);
        }
    }
}
