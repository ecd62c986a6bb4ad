/*
 * Wraps a story choice, or a plain text entry, in the texts and callback a view needs to show and
 * select it. The Choice-based constructor resolves its texts against the game and wraps
 * sub-choices recursively, all sharing one callback.
 */
using EvsaVex.Core.Model;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Narratives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Draravik.AndroidApp.Views
{
    public class ChoiceDisplay
    {
        private readonly Choice _choice;
        public string Text { get; private set; }
        public string SelectedText { get; private set; }
        public Action<Choice> Action { get; private set; }
        public bool IsBackNavigation { get; set; }
        public int Level { get; set; }
        public bool Disabled { get; set; }
        public TextBoxType BoxType { get; set; }

        public IList<ChoiceDisplay> SubChoices { get; private set; }

        /// <summary>
        /// A text-only entry has no choice and no action, so ExecuteChoiceMadeAction does nothing
        /// for it.
        /// </summary>
        public ChoiceDisplay(string text)
        {
            Text = text;
            SelectedText = text;
            Action = null;
            SubChoices = new List<ChoiceDisplay>();
        }

        public ChoiceDisplay(Choice choice, Game game, Action<Choice> choiceMadeAction)
        {
            _choice = choice;
            Text = choice.GetText(game);
            SelectedText = choice.GetChoiceSelectedText(game);
            BoxType = choice.BoxType;
            Action = choiceMadeAction;
            SubChoices = choice.GetSubChoices(game).Select(x => new ChoiceDisplay(x, game, choiceMadeAction)).ToList();
        }


        public void ExecuteChoiceMadeAction()
        {
            // Passes the wrapped choice, so a callback shared across sub-choices can tell which
            // one was picked.
            Action?.Invoke(_choice);
        }
    }
}
