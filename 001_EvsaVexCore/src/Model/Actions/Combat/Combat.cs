/*
 * A Character bundles display strings such as name and pronouns with eight ProfileStats whose ids
 * are the character id plus a stat suffix, all bound to one variable store that the Vars setter
 * keeps shared. A Combatant wraps a Character for a fight with equipped and passive items, action
 * points, end-of-turn actions, team and choices. Both classes copy a few fields to and from game
 * variables under a prefix the caller passes, which lets script expressions read and alter them
 * between turns.
 */
using EvsaVex.Core.Model.Choices;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace EvsaVex.Core.Model.Actions.Combat
{
    public class Character : GameVariableBased
    {
        public string Name { get; set; }

        public string Pronoun { get; set; }
        public string PronounObject { get; set; }
        public string PronounRetro { get; set; }
        public string NameDefinite { get; set; }
        public string NameDefiniteObject { get; set; }

        public bool IsPlayer { get; set; }
        public ProfileStat Dexterity { get; }
        public ProfileStat Strength { get; }
        public ProfileStat Magic { get; set; }
        public ProfileStat Experience { get; }
        public ProfileStat Life { get; }
        public ProfileStat Stamina { get; }
        public ProfileStat Armour { get; }
        public ProfileStat AC { get; }

        public Character(string id, GameVariableStore varStore = null) : base(id, varStore)
        {
            // For a character id "hero" this creates the stat key "hero.dexterity", and likewise
            // for the other seven stats.
            this.Dexterity = new ProfileStat(this.Id + ".dexterity", varStore, 5, 20, 20);
            this.Strength = new ProfileStat(this.Id + ".strength", varStore, 5, 20, 20);
            this.Magic = new ProfileStat(this.Id + ".magic", varStore, 0, 20, 20);
            this.Experience = new ProfileStat(this.Id + ".experience", varStore, 5, 1000, 1000);
            this.Life = new ProfileStat(this.Id + ".life", varStore, 5, 20, 20);
            this.Stamina = new ProfileStat(this.Id + ".stamina", varStore, 5, 20, 20);
            this.Armour = new ProfileStat(this.Id + ".armour", varStore, 5, 20, 20);
            this.AC = new ProfileStat(this.Id + ".ac", varStore, 0, 30, 30);
        }
        public override GameVariableStore Vars
        {
            get => base.Vars;
            // Replacing the store also rebinds every stat, so the character and its stats always
            // read and write the same variables; the null checks cover a call made before the
            // constructor body has created the stats.
            set
            {
                base.Vars = value;

                if (this.Dexterity != null)
                {
                    this.Dexterity.Vars = value;
                }
                if (this.Strength != null)
                {
                    this.Strength.Vars = value;
                }
                if (this.Magic != null)
                {
                    this.Magic.Vars = value;
                }
                if (this.Experience != null)
                {
                    this.Experience.Vars = value;
                }
                if (this.Life != null)
                {
                    this.Life.Vars = value;
                }
                if (this.Stamina != null)
                {
                    this.Stamina.Vars = value;
                }
                if (this.Armour != null)
                {
                    this.Armour.Vars = value;
                }
                if (this.AC != null)
                {
                    this.AC.Vars = value;
                }
            }
        }

        /// <summary>
        /// Only name and pronoun strings are written; stat values are left alone by both sync
        /// methods.
        /// </summary>
        public void SyncToGameVariables(Game game, string prefix)
        {
            game.Variables.Set(prefix + ".pronoun", this.Pronoun);
            game.Variables.Set(prefix + ".pronounObject", this.PronounObject);
            game.Variables.Set(prefix + ".pronounRetro", this.PronounRetro);
            game.Variables.Set(prefix + ".name", this.Name);
            game.Variables.Set(prefix + ".namedefinite", this.NameDefinite);
            game.Variables.Set(prefix + ".namedefiniteobject", this.NameDefiniteObject);
        }
        /// <summary>
        /// A missing variable keeps the current value, so reading from an empty prefix changes
        /// nothing.
        /// </summary>
        public void SyncFromGameVariables(Game game, string prefix)
        {
            this.Name = game.Variables.Get(prefix + ".name")?.ToString() ?? this.Name;
            this.NameDefinite = game.Variables.Get(prefix + ".namedefinite")?.ToString() ?? this.NameDefinite;
            this.NameDefiniteObject = game.Variables.Get(prefix + ".namedefiniteobject")?.ToString() ?? this.NameDefiniteObject;
            Pronoun = game.Variables.Get(prefix + ".pronoun")?.ToString() ?? this.Pronoun;
            this.PronounObject = game.Variables.Get(prefix + ".pronounobject")?.ToString() ?? this.PronounObject;
            this.PronounRetro = game.Variables.Get(prefix + ".pronounretro")?.ToString() ?? this.PronounRetro;
        }
    }

    public class Combatant
    {
        public string CharacterId { get; set; }
        public Character Character { get; set; }
        public Item PrimaryItem { get; set; }
        public Item SecondaryItem { get; set; }
        public decimal ActionPoints { get; set; }
        public Item[] PassiveItems { get; set; }
        public ActionGroup EndTurn { get; set; }
        public string Team { get; set; }
        public ChoicesAction Choices { get; set; }

        public Combatant()
        {
            // Each combatant starts with an empty ChoicesAction and zero action points.
            this.Choices = new ChoicesAction();
            this.ActionPoints = 0;
        }

        public bool IsPlayer()
        {
            return this.Character.IsPlayer;
        }

        public Item[] GetAllCombatItems()
        {
            // Passive items come first, then primary and secondary if present; PassiveItems must
            // be non-null, since the List constructor rejects null.
            List<Item> items = new List<Item>(this.PassiveItems);

            if (this.PrimaryItem != null)
            {
                items.Add(this.PrimaryItem);
            }
            if (this.SecondaryItem != null)
            {
                items.Add(this.SecondaryItem);
            }

            return items.ToArray();
        }

        public void SyncToGameVariables(Game game, string prefix)
        {
            // An absent item is written as "none" for its id but as null for its definite form.
            game.Variables.Set(prefix + ".primaryitem", this.PrimaryItem?.Id ?? "none");
            game.Variables.Set(prefix + ".secondaryitem", this.SecondaryItem?.Id ?? "none");
            game.Variables.Set(prefix + ".primaryitem.definite", this.PrimaryItem?.Definite);
            game.Variables.Set(prefix + ".secondaryitem.definite", this.SecondaryItem?.Definite);

            game.Variables.Set(prefix + ".actionpoints", this.ActionPoints);
        }
        public void SyncFromGameVariables(Game game, string prefix)
        {
            // Only action points are read back; if the variable is missing the current value is
            // kept.
            this.ActionPoints = game.Variables.GetAsString(prefix + ".actionpoints")?.AsNumeric().ToDecimal() ?? this.ActionPoints;
        }
    }
}
