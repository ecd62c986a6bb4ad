/*
 * A snapshot of game progress: variables, story, scene, combat, characters, shown narratives, open
 * choices and the action call stack. The parameterless constructor gives an empty state with
 * non-null collections, and the Game constructor copies the state from a running game.
 */
using System.Collections.Generic;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Actions.Combat;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Narratives;

namespace EvsaVex.Core.Model
{
    public class SaveGame
    {
        public Dictionary<string, object> Variables { get; set; }
        public string StoryId { get; set; }
        public string CurrentSceneId { get; set; }
        public CombatAction CurrentCombat { get; set; }
        public List<Character> Characters { get; private set; }
        public List<Narrative> RecordedNarratives { get; set; }
        public Choice[] CurrentChoices { get; set; }
        public Stack<FableActionPointer> CallStack { get; set; }

        public SaveGame()
        {
            Variables = new Dictionary<string, object>();
            Characters = new List<Character>();
            RecordedNarratives = new List<Narrative>();
            CurrentChoices = new Choice[0];
            CallStack = new Stack<FableActionPointer>();
        }

        public SaveGame(Game game)
        {
            Variables = game.Variables.GetDictionary();
            StoryId = game.StoryId;
            CurrentSceneId = game.CurrentScene.Id;
            CurrentCombat = game.CurrentCombat;
            // New lists decouple later list changes, but they hold the same Character and
            // Narrative objects as the game.
            Characters = new List<Character>(game.Characters);
            RecordedNarratives = new List<Narrative>(game.DisplayedNarratives);
            // The array and the combat object are shared with the game, not copied.
            CurrentChoices = game.CurrentChoices;
            // Copying into a Stack reverses the enumeration order, and copying twice restores it.
            // The snapshot therefore pops in the order game.CallStack enumerates, which is top
            // first for a Stack.
            CallStack = new Stack<FableActionPointer>(new Stack<FableActionPointer>(game.CallStack));
        }
    }
}
