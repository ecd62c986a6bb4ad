/*
 * The static definition of a story: start scene, initial items, variables and characters,
 * calculations, translations, and a global action tree whose fixed id is "story_global_actions".
 * Translations has no default and stays null until assigned.
 */
using System.Collections.Generic;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Actions.Combat;
namespace EvsaVex.Core.Model
{
    public class Story
    {
        public Story()
        {
            InitialItems = new List<Item>();
            InitialVariables = new Dictionary<string, object>();
            InitialCharacters = new List<Character>();
            Calculations = new List<Calculation>();
            Tree = new ActionGroup { Id = "story_global_actions" };
        }

        public string Id { get; set; }
        public string Name { get; set; }

        public string StartSceneId { get; set; }
        public List<Item> InitialItems { get; private set; }
        public ActionGroup Tree { get; private set; }

        public Dictionary<string, object> InitialVariables { get; private set; }
        public List<Character> InitialCharacters { get; private set; }

        public List<Calculation> Calculations { get; set; }

        public Translations Translations { get; set; }
    }
}
