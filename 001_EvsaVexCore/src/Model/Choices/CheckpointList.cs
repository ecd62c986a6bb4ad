/*
 * Offers one sub-choice per saved game: each entry is a bare Choice captioned with the save's name
 * that runs a RestoreCheckpoint for the save's key, and HasSubChoices is true whenever any save
 * exists.
 */
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Conditions;

namespace EvsaVex.Core.Model.Choices
{
    public class CheckpointList : Choice
    {
        public override IEnumerable<Choice> GetSubChoices(Game game)
        {
            // Unlike the base class, these entries are not filtered by condition, and Parent, Root
            // and InternalTag are left unset.
            return game
                .GetSaveGameList()
                .Select(x => new Choice(null, null, new[] { new RestoreCheckpoint { Id = $"{Id}-restore_save_{x.Key}", RestoreKey = x.Key } }) { Text = x.Name })
                .ToList();
        }

        public override bool HasSubChoices(Game game)
        {
            return game.GetSaveGameList().Any();
        }
    }
}
