/*
 * Models a selectable option that runs its own actions and can open a tree of further choices.
 * ResolveSubChoices builds the child list once: its own SubChoices plus choices borrowed from
 * another node named by InsertChoicesFrom or AppendChoicesFrom. GetSubChoices and HasSubChoices
 * filter that list to children whose condition passes and that have something to do. Execute
 * records first-time flags, echoes the picked text for player menus and runs the actions. If the
 * actions yield no choices it falls back to a JumpToParentChoice, then AdjustNarratives tidies the
 * output's textboxes and pauses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Conditions;
using EvsaVex.Core.Mobile;

namespace EvsaVex.Core.Model.Choices
{
    using Narratives;

    public class Choice : ActionGroup
    {
        /// <summary>
        /// Raw backing texts. The public getters format them, and only the Get*(Game) methods
        /// replace tokens.
        /// </summary>
        private string _choiceSelTxt;
        private string _text;

        public TextBoxType BoxType { get; set; } = TextBoxType.You;

        /// <summary>
        /// Starts with empty lists and an empty condition, so later code can add to Actions and
        /// SubChoices and read Condition without null checks.
        /// </summary>
        public Choice()
        {
            SubChoices = new List<Choice>();
            Actions = new List<FableAction>();
            Condition = new ExpressionCondition(string.Empty);

            // Null means the sub-choices have not been resolved yet; see ResolveSubChoices.
            _resolvedChoices = null;
        }
        /// <summary>
        /// Copies the given sequences into new lists and replaces null arguments with empty ones,
        /// so later edits never touch the caller's collections.
        /// </summary>
        public Choice(IEnumerable<Choice> subChoices = null, ExpressionCondition condition = null, IEnumerable<FableAction> actions = null)
        {
            SubChoices = subChoices?.ToList() ?? new List<Choice>();
            Actions = actions?.ToList() ?? new List<FableAction>();
            Condition = condition ?? new ExpressionCondition(string.Empty);

            _resolvedChoices = null;
        }

        public ChoicesAction Root { get; set; }

        public virtual string Text
        {
            // Only capitalises the first letter; tokens stay unreplaced here, unlike GetText.
            get { return _text?.UpperStart(); }
            set { _text = value; }
        }
        
        public virtual string GetText(Game game) => _text?.ReplaceTokens(game).UpperStart();

        public virtual string ChoiceSelectedText
        {
            // Falls back to the formatted Text when no separate selected text is set.
            get { return _choiceSelTxt ?? Text; }
            set { _choiceSelTxt = value; }
        }

        /// <summary>
        /// Falls back to the raw _text, not to Text, then replaces tokens against the current game
        /// state.
        /// </summary>
        public virtual string GetChoiceSelectedText(Game game) => (_choiceSelTxt ?? _text).ReplaceTokens(game);

        public virtual List<Choice> SubChoices { get; private set; }

        public string InternalTag { get; set; }

        public string WeightExpression { get; set; }

        public decimal Weight { get; set; }
        
        public string InsertChoicesFrom { get; set; }

        public string AppendChoicesFrom { get; set; }

        /// <summary>
        /// Returns the resolved children that are visible and actionable. On every call each child
        /// is re-stamped with this node as Parent, this node's Root, and a tag built from its
        /// position. For example, the third child of a node tagged "m-1" becomes "m-1-2". Borrowed
        /// choices are re-stamped too, so they point at whichever node listed them most recently.
        /// </summary>
        public virtual IEnumerable<Choice> GetSubChoices(Game game)
        {
            var allSubChoices = ResolveSubChoices(game);

            allSubChoices.ForEach(x =>
            {
                x.Parent = this;
                x.Root = Root;
                x.InternalTag = $"{InternalTag}-{allSubChoices.IndexOf(x)}";
            });

            // A child shows only if its condition passes and it has actions or visible children of
            // its own. The recursion through HasSubChoices drops branches whose leaves are all
            // hidden.
            return allSubChoices.Where(c=>c.Condition.Evaluate(game, c.Id) && (c.Actions.Count > 0 || c.HasSubChoices(game)));
        }

        public virtual bool HasSubChoices(Game game)
        {
            // Same test as GetSubChoices, but it does not touch Parent, Root or InternalTag.
            return ResolveSubChoices(game).Any(c => c.Condition.Evaluate(game, c.Id) && (c.Actions.Count > 0 || c.HasSubChoices(game)));
        }

        protected override ActionResult Execute(Game game)
        {
            // If we have an expression that contains FirstTime - asks if we have been here before...
            if (!string.IsNullOrEmpty(Condition.Expression.Expression) && Condition.Expression.Expression.ToLowerInvariant().Contains("firsttime"))
            {
                // The flag key joins the prefix, the current scene id and this choice's id. For
                // example, scene "hall" and choice "c1" give prefix + "hall.c1".
                game.Variables.Set($"{Constants.FirstTimeFlagPrefix}{game.CurrentScene.Id}.{Id}", true);
            }

            // If we have a choice text and this is a player choice, then create a
            // player choice made ChoiceMade narrative.
            if (!string.IsNullOrEmpty(_choiceSelTxt ?? _text))
            {
                // The selected-text echo appears only in menus whose Root is a player menu. When
                // Root is null it is skipped.
                if (Root?.Type == ChoicesType.Player)
                {
                    game.DisplayedNarratives.Add(new ChoiceMade
                    {
                        Id = Id + "-choicemade",
                        Text = GetChoiceSelectedText(game),
                        BoxType = BoxType
                    });
                    // Marks the echo as displayed under the same id it was added with.
                    game.MarkNarrativeDisplayed(Id + "-choicemade");
                }
            }

            // Perform our actions and store our resulting narrative and new choice list
            var results = base.Execute(game);
            // When the actions leave nothing to choose, the output of a JumpToParentChoice naming
            // this choice is appended to the result.
            if (!results.HasChoices())
            {
                results.Append(new JumpToParentChoice {Choice = this}.ExecuteOuter(game));
            }

            // Only the narratives are post-processed; the choices pass through unchanged.
            return new ActionResult(AdjustNarratives(results.Narratives, results.Choices, game), results.Choices);
        }

        public override List<FableAction> GetChildActions()
        {
            // Lists the declared SubChoices, not the resolved ones, so borrowed choices are not
            // reported as children here.
            return Actions.Concat(SubChoices).ToList();
        }

        // Performing our narratives with the knowledge of previous narratives
        private List<Narrative> AdjustNarratives(Narrative[] narratives, Choice[] choices, Game game)
        {
            // Builds a new list from the raw narratives. It drops empty textboxes, adds a pause
            // bar after each textbox when non-stop flow is off, suppresses redundant pauses, and
            // trims a trailing pause when exactly one choice follows.
            var newNarratives = new List<Narrative>();

            foreach (var nar in narratives)
            {
                bool adjustSetting = false;

                if (nar is Textbox textBox)
                {
                    // don't include a textbox if it doesn't have any text
                    if (string.IsNullOrEmpty(textBox.ProcessedText)) continue;

                    // The bar is added only when NonStopFlow is off; adjustSetting remembers to
                    // add it below, after the textbox is kept.
                    textBox.AppendPauseBarSpace = !game.Settings.NonStopFlow;
                    adjustSetting = textBox.AppendPauseBarSpace;
                }

                // Add a pause item (for non-stop flow or adding pause bar items)
                // Check for what we know is the Last Shown Narrative Item
                // we check if we've displayed a pause narrative, as we don't need to show it twice.
                var lastShownNarrative = newNarratives.LastOrDefault();

                if (nar != null)
                {
                    // A non-Pause is always kept. A Pause is kept only if something precedes it,
                    // the previous item is not a Pause, and the previous item is not a Textbox
                    // unless non-stop flow is on. A leading pause is therefore dropped, and an
                    // authored pause right after a textbox's bar is dropped as well.
                    if (!(nar is Pause) || lastShownNarrative != null && (!(lastShownNarrative is Textbox) || game.Settings.NonStopFlow) && !(lastShownNarrative is Pause))
                    {
                        newNarratives.Add(nar);
                        
                        if (!string.IsNullOrEmpty(nar.Condition.Expression.Expression))
                        {
                            // Every kept narrative with a non-empty condition gets a first-time
                            // flag, keyed by scene id and narrative id like the choice flag.
                            game.Variables.Set($"{Constants.FirstTimeFlagPrefix}{game.CurrentScene.Id}.{nar.Id}", true);
                        }

                        // Insert a pause bar after the textbox
                        if (adjustSetting)
                        {
                            // The bar's id derives from the textbox's id, for example "t1" gives
                            // "t1-pause". Tapping can end it.
                            newNarratives.Add(new Pause {Id = nar.Id + "-pause", AllowTapToEnd = true, Type = PauseType.Bar});
                        }
                    }
                }
            }
            
            // If we only have one sub-choice and we end up executing our sub-choices, then we essentially have a container with no textboxes.
            // Therefore at this point, let's remove any pauses right after textboxes.
            if (choices.Length == 1 && newNarratives.Count > 0)
            {
                // Scans back from the end and stops at the first Textbox or Pause. Only a pause
                // after the last textbox is removed. For example, [Textbox, Pause] becomes
                // [Textbox], while [Pause, Textbox] is unchanged.
                int pauseToRemove = -1;
                for (int i = newNarratives.Count - 1; i >= 0; i--)
                {
                    if (newNarratives[i] is Textbox)
                    {
                        break;
                    }
                    else if (newNarratives[i] is Pause)
                    {
                        pauseToRemove = i;
                        break;
                    }
                }

                if (pauseToRemove > -1)
                {
                    newNarratives.RemoveAt(pauseToRemove);
                }
            }

            // A second check removes the final item if it is still a Pause after that scan.
            if (choices.Length == 1 && newNarratives.Count > 0 && newNarratives[newNarratives.Count-1] is Pause)
            {
                // If our last item is a pause, and we have another {narrative}which can add a pause, then remove our last pause.
                newNarratives.RemoveAt(newNarratives.Count - 1);
            }


            return newNarratives;
        }

        /// <summary>
        /// Filled on the first ResolveSubChoices call and returned as-is afterwards. Nothing in
        /// this class resets it after construction, so later changes in game state do not alter the
        /// list.
        /// </summary>
        private List<Choice> _resolvedChoices;
        /// <summary>
        /// Order of the result is inserted choices, then own SubChoices, then appended choices. For
        /// example, own [a, b], an insert source with [x] and an append source with [y] give [x, a,
        /// b, y]. Sources are found via game.Find after token replacement. A missing source, or one
        /// that is neither a ChoicesAction nor a Choice, adds nothing.
        /// </summary>
        public List<Choice> ResolveSubChoices(Game game)
        {
            if (_resolvedChoices != null) return _resolvedChoices;

            // A copy, so inserting and appending never alter SubChoices itself.
            _resolvedChoices = new List<Choice>(SubChoices);

            if (!string.IsNullOrEmpty(InsertChoicesFrom))
            {
                var from = game.Find(InsertChoicesFrom.ReplaceTokens(game));
                if (from != null)
                {
                    if (from is ChoicesAction ca)
                    {
                        // When the source itself draws from this node, its declared choices are
                        // used instead of resolving it, so two nodes that reference each other do
                        // not recurse back and forth.
                        if (ca.InsertChoicesFrom == Id || ca.AppendChoicesFrom == Id)
                        {
                            _resolvedChoices.InsertRange(0, ca.Choices);
                        }
                        else
                        {
                            _resolvedChoices.InsertRange(0, ca.ResolveChoices(game));
                        }
                    }
                    else if (from is Choice c)
                    {
                        if (c.InsertChoicesFrom == Id || c.AppendChoicesFrom == Id)
                        {
                            _resolvedChoices.InsertRange(0, c.SubChoices);
                        }
                        else
                        {
                            _resolvedChoices.InsertRange(0, c.ResolveSubChoices(game));
                        }
                    }
                }
            }
            
            if (!string.IsNullOrEmpty(AppendChoicesFrom))
            {
                var from = game.Find(AppendChoicesFrom.ReplaceTokens(game));
                if (from != null)
                {
                    if (from is ChoicesAction ca)
                    {
                        if (ca.InsertChoicesFrom == Id || ca.AppendChoicesFrom == Id)
                        {
                            _resolvedChoices.AddRange(ca.Choices);
                        }
                        else
                        {
                            _resolvedChoices.AddRange(ca.ResolveChoices(game));
                        }
                    }
                    else if (from is Choice c)
                    {
                        if (c.InsertChoicesFrom == Id || c.AppendChoicesFrom == Id)
                        {
                            _resolvedChoices.AddRange(c.SubChoices);
                        }
                        else
                        {
                            _resolvedChoices.AddRange(c.ResolveSubChoices(game));
                        }
                    }
                }
            }

            return _resolvedChoices;
        }
    }
}
