/*
 * UI labels and message templates, with Danish defaults that any setter can override. Text in
 * braces, such as {subjectdefinite} or {items}, is left in place for token replacement.
 * ScoreNameMappings links stat variable keys to display names through lambdas that read the
 * properties at call time. Because of that, a name changed after construction, for example by
 * deserialization, is the one returned.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace EvsaVex.Core.Model
{
    public class Translations
    {

        public string Continue { get; set; } = "Fortsæt...";
        public string Examine { get; set; } = "Undersøg";
        public string Wear { get; set; } = "Tag på";
        public string Unwear { get; set; } = "Tag af";
        public string PickUp { get; set; } = "Tag";
        public string Drop { get; set; } = "Smid";

        public string DropMessage { get; set; } = "Du smider {subjectdefinite}.";
        public string PickupMessage { get; set; } = "Du tager {subjectdefinite}.";
        public string WearMessage { get; set; } = "Du tager {subjectdefinite} på.";
        public string UnwearMessage { get; set; } = "Du tager {subjectdefinite} af.";

        public string DefaultItemsText { get; set; } = "Der ligger {items} her.";
        public string And { get; set; } = "og";
        /// <summary>
        /// Both verb defaults are the same word, so the verb varies only when one of them is
        /// overridden.
        /// </summary>
        public string ItemsVerbMultiple { get; set; } = "er";
        public string ItemsVerbSingle { get; set; } = "er";

        public string Experience { get; set; } = "Erfaring";
        public string Agility { get; set; } = "Agilitet";
        public string Strength { get; set; } = "Styrke";
        public string Armour { get; set; } = "Beskyttelse";
        public string Magic { get; set; } = "Magi";
        public string Stamina { get; set; } = "Udholdenhed";
        public string Life { get; set; } = "Livskraft";
        public string Gold { get; set; } = "Guld";

        public string ChooseCombatItemText { get; set; } = "Vælg våben til kampen...";
        public string ChooseExtraCombatItemText { get; set; } = "Vælg ekstra våben til kampen...";

        public string AttackItemSelected { get; set; } = "Du bruger {subjectdefinite}.";

        /// <summary>
        /// The field initializer runs before the constructor body, so the dictionary exists before
        /// the Add calls. Delegates are excluded from JSON.
        /// </summary>
        [JsonIgnore] public Dictionary<string, Func<string>> ScoreNameMappings { get; set; } = new Dictionary<string, Func<string>>();

        public Translations()
        {

            this.ScoreNameMappings.Add("player.experience", () => this.Experience);
            this.ScoreNameMappings.Add("player.agility", () => this.Agility);
            // "player.dexterity" and "player.agility" both resolve to the Agility label.
            this.ScoreNameMappings.Add("player.dexterity", () => this.Agility);
            this.ScoreNameMappings.Add("player.stamina", () => this.Stamina);
            this.ScoreNameMappings.Add("player.strength", () => this.Strength);
            this.ScoreNameMappings.Add("player.life", () => this.Life);
            this.ScoreNameMappings.Add("player.magic", () => this.Magic);
            this.ScoreNameMappings.Add("gold", () => this.Gold);
        }

        public string ProfileHeader { get; set; } = "Karakterkort";
        public string SettingsHeader { get; set; } = "Indstillinger";
        public string HelpHeader { get; set; } = "Hjælp";
        public string HintsHeader { get; set; } = "Hints";
        public string SpeedHeader { get; set; } = "Hastighed";
        public string SoundHeader { get; set; } = "Lyd";
        public string MusicHeader { get; set; } = "Musik";
        public string ReachedCheckpoint { get; set; } = "Checkpoint nået";
        public string Start { get; set; } = "Begyndelsen";
        public string LevelUp { get; set; } = "Træning ↑";
        public string LifeDanger { get; set; } = "Livsfare!";
    }
}
