/*
 * Describes scene destinations and turns a list of them into choices. SceneChangeList maps each
 * SceneChangeItem to a Choice titled with the scene name. Each such Choice is guarded by the
 * item's condition and holds a single SceneChange action to its SceneId.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Conditions;
using Newtonsoft.Json;

namespace EvsaVex.Core.Model.Choices
{
    public class SceneChangeItem : ISceneNode
    {
        public SceneChangeItem()
        {
        }

        public string Id { get; set; }

        public string SceneId { get; set; }

        public string SceneName { get; set; }

        public ExpressionCondition Condition { get; set; }

        /// <summary>
        /// A destination holds no child actions, so a new empty list is returned.
        /// </summary>
        public List<FableAction> GetChildActions()
        {
            return new List<FableAction>();
        }
    }

    [Obsolete]
    public class SceneChangeList : Choice
    {
        public SceneChangeList()
        {
            Scenes = new List<SceneChangeItem>();
        }

        public List<SceneChangeItem> Scenes { get; private set; }

        /// <summary>
        /// Conditions are not checked here; each one is attached to its choice, and the item's Id
        /// is not carried over.
        /// </summary>
        public override IEnumerable<Choice> GetSubChoices(Game game)
        {
            return Scenes.Select(s => new Choice(condition: s.Condition,
                                                 actions: new[]
                                                          {
                                                              new SceneChange
                                                              {
                                                                  SceneId = s.SceneId
                                                              }
                                                          })
                                      {
                                          Text = s.SceneName,
                                          Parent=this,
                                          Root=Root
                                      })
                         .ToList();
        }

        /// <summary>
        /// True whenever any scene is listed, whatever their conditions.
        /// </summary>
        public override bool HasSubChoices(Game game)
        {
            return Scenes.Any();
        }
    }
}
