/*
 * Accumulates the outcome of an action: narratives to show, choices to offer and a flag saying
 * whether play should end. Results are built by constructors and chained Append calls, each
 * returning the same instance so merges read fluently. A separate map marks narratives added as
 * replays, which IsReplay reports; the public arrays are fresh copies, so callers cannot change
 * the lists through them.
 */
using System.Collections.Generic;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Narratives;

namespace EvsaVex.Core
{
    public class ActionResult
    {
        private List<Narrative> _narratives;
        /// <summary>
        /// Only keys matter here; every stored value is true and no code reads it.
        /// </summary>
        private Dictionary<Narrative, bool> _replayNarratives;
        private List<Choice> _choices;

        /// <summary>
        /// ToArray gives a snapshot, so later appends do not show up in an array already handed
        /// out.
        /// </summary>
        public Narrative[] Narratives { get { return _narratives.ToArray(); } }
        public Choice[] Choices { get { return _choices.ToArray(); } }
        public bool Terminating { get; set; }

        public ActionResult()
        {
            _narratives = new List<Narrative>();
            _replayNarratives = new Dictionary<Narrative,bool>();
            _choices = new List<Choice>();
        }

        public ActionResult(IEnumerable<Choice> choices) : this()
        {
            _choices.AddRange(choices);
        }

        public ActionResult(Choice choice) : this()
        {
            _choices.Add(choice);
        }

        public ActionResult(IEnumerable<Narrative> narratives) : this()
        {
            _narratives.AddRange(narratives);
        }

        public ActionResult(Narrative narrative) : this()
        {
            _narratives.Add(narrative);
        }

        public ActionResult(IEnumerable<Narrative> narratives, IEnumerable<Choice> choices) : this()
        {
            _narratives.AddRange(narratives);
            _choices.AddRange(choices);
        }

        public ActionResult Append(ActionResult res)
        {
            if (res == null)
                return this;

            _narratives.AddRange(res.Narratives);
            _choices.AddRange(res.Choices);
            // Overwrites rather than ORs the flag, so appending a non-terminating result after
            // Terminate() leaves this one non-terminating; replay marks of res are not carried
            // over.
            Terminating = res.Terminating;

            return this;
        }

        public ActionResult Append(IEnumerable<Choice> choices)
        {
            if (choices == null)
                return this;

            _choices.AddRange(choices);

            return this;
        }

        public ActionResult Append(Narrative narrative)
        {
            if (narrative == null)
                return this;

            _narratives.Add(narrative);

            return this;
        }

        public ActionResult AppendAsReplay(IEnumerable<Narrative> narratives)
        {
            foreach (var narrative in narratives)
            {
                // Skips narratives already present by Narrative's equality, so one that is already
                // shown keeps its first position and is only marked as a replay.
                if (!_narratives.Contains(narrative))
                    _narratives.Add(narrative);

                if (!_replayNarratives.ContainsKey(narrative))
                    _replayNarratives.Add(narrative, true);
            }

            return this;
        }

        public bool IsReplay(Narrative narrative)
        {
            return _replayNarratives.ContainsKey(narrative);
        }

        public bool HasChoices()
        {
            return _choices.Count > 0;
        }

        public ActionResult Terminate()
        {
            Terminating = true;
            return this;
        }

        public static ActionResult Empty()
        {
            return new ActionResult();
        }
    }
}
