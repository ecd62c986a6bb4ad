/*
 * Items sit in a scene, in the inventory or worn. Their Location and Count live in a shared
 * GameVariableStore under keys built from the item's id, while names, tags, conditions, choices
 * and combat settings are ordinary properties. ResolveItemActions gathers item-action choices and
 * keeps those whose item reference and location criteria fit this item. It pairs each kept choice
 * with a subject, using MatchesItemRef and CriteriasMatch to filter both the item and its
 * candidate subjects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Conditions;

namespace EvsaVex.Core.Model
{
    public class Item : GameVariableBased, ISceneNode
    {
        /// <summary>
        /// The id and the optional store go to the base, and the lists, tags and condition start
        /// empty rather than null.
        /// </summary>
        public Item(string id, GameVariableStore varStore = null) : base(id, varStore)
        {
            Description = new List<FableAction>();
            Choices = new List<ItemActionChoice>();
            Tags = new string[0];
            Condition = new ExpressionCondition();
            Modifiers = new List<SetModifier>();
        }

        public string Name { get; set; }
        public string Definite { get; set; }
        public string Plural { get; set; }
        public string DefinitePlural { get; set; }
        public string Article { get; set; }

        public string[] Tags { get; set; }

        /// <summary>
        /// The value is kept in the variable store, not on the object, so JSON serialization skips
        /// it and it travels with the game variables.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Location {
            get => Vars.GetAsString(Key("location"));
            set => Vars.Set(Key("location"), value);
        }

        [Newtonsoft.Json.JsonIgnore]
        public int Count
        {
            get
            {
                var c = Vars.GetAsInt(Key("count"));
                // A stored 0 reads as 1, so setting Count to 0 and reading it back gives 1.
                if (c == 0) return 1; else return c;
            }
            set => Vars.Set(Key("count"), value);
        }

        public ExpressionCondition Condition { get; set; }
        public List<FableAction> Description { get; private set; }
        public List<ItemActionChoice> Choices { get; private set; }

        public bool Invisible { get; set; }

        public List<SetModifier> Modifiers { get; private set; }

        public CombatItemType CombatItemType { get; set; } = CombatItemType.None;
        public ChoicesAction CombatOpponentChoices { get; set; }
        public ChoicesAction CombatGenericChoices { get; set; }

        /// <summary>
        /// Stats share the item's key space with Location and Count, so SetStat("count", 3) also
        /// changes Count.
        /// </summary>
        public string GetStatAsString(string key)
        {
            return Vars.GetAsString(Key(key));
        }

        public decimal GetStatAsDecimal(string key)
        {
            return Vars.GetAsDecimal(Key(key));
        }

        public void SetStat(string key, object value)
        {
            Vars.Set(Key(key), value);
        }

        public ItemActionChoice[] GetItemChoices(Game game)
        {
            return Choices
                .Where(c => c.Condition.Evaluate(game, c.Id))
                .ToArray();
        }

        /// <summary>
        /// Count 3 gives DefinitePlural, while Count 1 or a stored 0 gives Definite.
        /// </summary>
        public string GetDefiniteText()
        {
            if (Count > 1) return DefinitePlural;
            return Definite;
        }

        /// <summary>
        /// The result order follows preChoices, then this item's enabled choices, then postChoices.
        /// A choice yields one match with no subject, one with a plain-id subject, or one for each
        /// matching item when the subject is a reference.
        /// </summary>
        public ItemActionMatch[] ResolveItemActions(
            Game game,
            IEnumerable<ItemActionChoice> preChoices = null,
            IEnumerable<ItemActionChoice> postChoices = null
        )
        {
            preChoices = preChoices ?? new ItemActionChoice[0];
            postChoices = postChoices ?? new ItemActionChoice[0];
            var actions = new List<ItemActionMatch>();
            var results = preChoices
                .Concat(GetItemChoices(game))
                .Concat(postChoices)
                .Where(ic => MatchesItemRef(ic.ItemRef) && CriteriasMatch(ic.ItemCriteria))
                .ToArray();
            // Subjects built from plain ids during this call are kept here, so two choices naming
            // the same id (ignoring case) share one Item instance.
            var items = new List<Item>();
            foreach (var ic in results)
            {
                if (string.IsNullOrEmpty(ic.SubjectRef))
                {
                    actions.Add(
                        new ItemActionMatch
                        {
                            Action = ic,
                            Item = this,
                            Subject = null,
                        }
                    );
                    continue;
                }

                // A plain id is not looked up among the game's items. The new Item shares this
                // item's variable store, so it reads whatever location and count are stored for
                // that id, and SubjectCriteria plays no part on this path.
                if (!ic.SubjectRef.StartsWith("@") && !ic.SubjectRef.StartsWith("#") &&
                    !ic.SubjectRef.StartsWith("*"))
                {
                    var subj = items.FirstOrDefault(
                        x => x.Id.Equals(ic.SubjectRef, StringComparison.InvariantCultureIgnoreCase)
                    );
                    if (subj == null)
                    {
                        subj = new Item(ic.SubjectRef, Vars);
                        items.Add(subj);
                    }

                    actions.Add(
                        new ItemActionMatch
                        {
                            Action = ic,
                            Item = this,
                            Subject = subj,
                        }
                    );
                    continue;
                }

                // Candidates are the player's items and the current scene's active items. The item
                // itself is excluded, and a reference with no passing candidate adds nothing.
                actions.AddRange(game.GetUserItems()
                    .Concat(game.CurrentScene.GetActiveItems(game))
                    .Where(i => i.MatchesItemRef(ic.SubjectRef) && !ReferenceEquals(i, this) && i.CriteriasMatch(ic.SubjectCriteria))
                    .Select(subj => new ItemActionMatch
                    {
                        Action = ic,
                        Item = this,
                        Subject = subj,
                    }));
            }

            return actions.ToArray();
        }

        public List<FableAction> GetChildActions()
        {
            return new List<FableAction>();
        }

        private bool MatchesItemRef(string idref)
        {
            if (idref.StartsWith("@") && idref.Substring(1).Equals(Id, StringComparison.OrdinalIgnoreCase)) return true;
            if (idref == "*") return true;
            return idref.StartsWith("#") && Tags.Any(t => t.Equals(idref.Substring(1), StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// The first case label whose guard holds returns true. An inventory item passes Carried,
        /// CarriedOrWorn and NotWorn, while a worn item passes Worn, CarriedOrWorn and NotCarried.
        /// </summary>
        private bool CriteriasMatch(ItemCriteria criteria)
        {
            switch (criteria)
            {
                case ItemCriteria.None:
                    return true;
                case ItemCriteria.Carried
                    when Location == Constants.InventoryLocation:
                case ItemCriteria.CarriedOrWorn
                    when Location == Constants.InventoryLocation:
                case ItemCriteria.NotWorn
                    when Location == Constants.InventoryLocation:
                case ItemCriteria.Worn
                    when Location == Constants.WornLocation:
                case ItemCriteria.CarriedOrWorn
                    when Location == Constants.WornLocation:
                case ItemCriteria.NotCarried
                    when Location != Constants.InventoryLocation:
                case ItemCriteria.NotCarriedOrWorn
                    when Location != Constants.InventoryLocation && Location != Constants.WornLocation:
                case ItemCriteria.NotWorn
                    when Location != Constants.WornLocation:
                    return true;
                default:
                    return false;
            }
        }
    }
}
