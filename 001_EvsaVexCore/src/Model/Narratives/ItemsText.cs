/*
 * Builds a phrase from the items lying in the current scene that carry TagFilter. It stores that
 * phrase and a matching verb in the game variables as "items" and "items.verb", then renders the
 * text through the base Textbox.
 */
using System;
using System.Linq;

namespace EvsaVex.Core.Model.Narratives
{
    public class ItemsText : Textbox
    {
        public string TagFilter { get; set; } = "pickup";

        public override string GetText(Game game)
        {
            var items = game.Items.Where(
                i => i.Location.Equals(game.CurrentScene.Id, StringComparison.InvariantCultureIgnoreCase)
                     && i.Tags.Contains(TagFilter, StringComparer.InvariantCultureIgnoreCase)
            ).Select(x => x.Article + " " + x.Name).ToArray();
            // With no matching items the method returns an empty string and sets no variables.
            if (items.Length == 0) return "";
            // An empty Text is replaced on this object by the default template, so the change
            // remains for later calls.
            if (string.IsNullOrEmpty(Text)) Text = game.Translations.DefaultItemsText;
            var itemString = "";
            // Three items give "a sword, a shield og a key", while two give "a sword og a shield"
            // using the And word.
            if (items.Length > 2)
            {
                itemString = string.Join(", ", items.Take(items.Length - 1)) + " " + game.Translations.And + " " +
                             items[items.Length - 1];
            }
            else
            {
                itemString = string.Join(" " + game.Translations.And + " ", items);
            }

            // Both variables are written before base.GetText runs, so the rendering sees this
            // call's values.
            game.Variables.Set("items.verb", items.Length > 1 ? game.Translations.ItemsVerbMultiple : game.Translations.ItemsVerbSingle);
            game.Variables.Set("items", itemString);
            return base.GetText(game);
        }
    }
}
