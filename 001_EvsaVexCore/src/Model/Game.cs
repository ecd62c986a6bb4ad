/*
 * Holds the running state of a story game: variables, characters, items, the global action tree,
 * the current scene and combat, the narratives shown so far and the current choices. A game is
 * either built fresh from the stored story by CreateNew, or created by Restore with a save and
 * progress list that Start applies later. Choose records each action result, and when it has
 * choices it writes queued saves, the "current" save and, once for a fresh game, the "start" save.
 * MarkNarrativeDisplayed records progress and trims history when a ClearStage is reached. Find
 * looks up actions by id through two caches, which ChangeScene and Restore empty.
 * GameVariableStore lowercases keys and rewrites player., opponent. and my. prefixes before every
 * read or write.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvsaVex.Core;
using EvsaVex.Core.Mobile;
using EvsaVex.Core.Model.Actions;
using EvsaVex.Core.Model.Actions.Combat;
using EvsaVex.Core.Model.Choices;
using EvsaVex.Core.Model.Narratives;
using Newtonsoft.Json;

namespace EvsaVex.Core.Model
{
    public class Game
    {
        private readonly DeviceStorage _storage;
		private readonly IDeviceHelper _deviceHelper;
		/// <summary>
		/// Ids of narratives passed to MarkNarrativeDisplayed since the last stage clear or
		/// restore; Save drops ids whose narrative is no longer in DisplayedNarratives before
		/// storing them.
		/// </summary>
		private List<string> _progressIds;
		/// <summary>
		/// Set by the static Restore and consumed by Start, which applies it through Restore(save,
		/// progress); that method nulls it so the same save is not applied twice.
		/// </summary>
		private SaveGame _saveToRestoreOnStart;
		private string[] _progressIdsToRestoreOnStart;
		/// <summary>
		/// True only for a game from CreateNew, until the first Choose that has choices writes the
		/// "start" save.
		/// </summary>
		private bool _freshGame = false;

		/// <summary>
		/// Pending (key, name) saves that Choose writes whenever a result has choices; Choose does
		/// not empty it, only MarkNarrativeDisplayed does after a ClearStage.
		/// </summary>
		public List<KeyValuePair<string, string>> _saveQueue;


		public string StoryId { get; set; }
        public Scene CurrentScene { get; set; }
        public CombatAction CurrentCombat { get; set; }
        public UserSettings Settings { get; set; }
        public GameVariableStore Variables { get; set; }
        public List<Item> Items { get; private set; }
        public ActionGroup GlobalTree { get; set; }
        public List<Character> Characters { get; private set; }
        public List<Modifier> Modifiers { get; private set; }
        public List<Calculation> Calculations { get; private set; }
        public Translations Translations { get; set; }
        public List<Narrative> DisplayedNarratives { get; set; }
        public Choice[] CurrentChoices { get; set; }
        public Stack<FableActionPointer> CallStack { get; private set; }


        internal Dictionary<string, object> ExpressionCache { get; private set; }

        
        
        /// <summary>
        /// Only builds empty collections and loads user settings; StoryId, Translations and
        /// CurrentScene stay null, and Variables has no values, until CreateNew or Restore(save,
        /// progress) fills them.
        /// </summary>
        public Game(DeviceStorage storage, IDeviceHelper deviceHelper)
        {
	        _storage = storage;
	        _deviceHelper = deviceHelper;
	        Settings = storage.LoadUserSettings();
            Variables = new GameVariableStore(this);
            Items = new List<Item>();
            GlobalTree = new ActionGroup { Id = "game_global_actions" };
            Characters = new List<Character>();
            Calculations = new List<Calculation>();
            Modifiers = new List<Modifier>();
            DisplayedNarratives = new List<Narrative>();
            _progressIds = new List<string>();
            CurrentChoices = new Choice[] { };
			_saveQueue = new List<KeyValuePair<string, string>>();
            CallStack = new Stack<FableActionPointer>();
			_globalSearchCache = new Dictionary<string,FableAction>();
			_sceneSearchCache = new Dictionary<string,FableAction>();
            ExpressionCache = new Dictionary<string, object>();
        }




        /// <summary>
        /// The new store wraps story.InitialVariables directly, and every character and item gets
        /// Vars pointing at it, so their variable keys read and write game state. Clearing
        /// "current" means a later RestoreCurrent cannot load the previous game.
        /// </summary>
        public static Game CreateNew(DeviceStorage storage, IDeviceHelper helper)
        {
            var g = new Game(storage, helper);
            var story = storage.LoadStory();
            g.StoryId = story.Id;
            g.Variables = new GameVariableStore(g, story.InitialVariables);
            story.InitialCharacters.ForEach(c => g.Characters.Add(c));
            g.Characters.ForEach(c => c.Vars = g.Variables);
            story.InitialItems.ForEach(x => g.Items.Add(x));
            g.Items.ForEach(i => i.Vars = g.Variables);
            g.GlobalTree.Actions.AddRange(story.Tree.Actions);
            g.Calculations.AddRange(story.Calculations);
            g.Translations = story.Translations;
            g.CurrentScene = storage.LoadScene(story.StartSceneId);
            storage.ClearSave("current");
			g._freshGame = true;
            return g;
        }

        public static Game RestoreCurrent(DeviceStorage storage, IDeviceHelper helper)
        {
            return Restore(storage, helper, "current");
        }

        /// <summary>
        /// The key "start" is compared case-sensitively and rebuilds the game from the story
        /// instead of loading a save. For any other key the save and progress are only loaded here;
        /// nothing is applied until Start.
        /// </summary>
        public static Game Restore(DeviceStorage storage, IDeviceHelper helper, string key)
        {
			if (key == "start")
			{
				return Game.CreateNew(storage, helper);
			}
			else
			{
				var g = new Game(storage, helper);
				var save = storage.LoadGame(key);
				var progress = storage.LoadProgress(key);
				g._saveToRestoreOnStart = save;
				g._progressIdsToRestoreOnStart = progress;
				return g;
			}
		}

		/// <summary>
		/// updateList is false, so the "current" slot is written to storage but never added to the
		/// save list shown by GetSaveGameList.
		/// </summary>
		internal void SaveCurrent()
		{
			this.Save("current", "Current game", false);
		}

		internal void SaveOnNextChoose(string key, string name)
		{
			_saveQueue.Add(new KeyValuePair<string, string>(key, name));
		}

		/// <summary>
		/// Writes the snapshot, then prunes and stores progress under the same key. Example:
		/// progress [a, b] with only b still displayed is stored as [b]. With updateList, an entry
		/// with the same key (ignoring case) is renamed, otherwise a new entry is appended.
		/// </summary>
		internal void Save(string key, string name, bool updateList = true)
		{
			var sg = new SaveGame(this);
			_storage.SaveGame(key, sg);

			_progressIds = _progressIds.Where(pid => DisplayedNarratives.Any(dn => dn.Id.Equals(pid, StringComparison.InvariantCultureIgnoreCase)))
					.ToList();
			_storage.SaveProgress(key, _progressIds.ToArray());
			if (updateList)
			{
				var list = _storage.GetSaveGameList();
				// SingleOrDefault throws InvalidOperationException if two list entries share this
				// key ignoring case.
				var newitem = list.SingleOrDefault(x => x.Key.Equals(key, StringComparison.InvariantCultureIgnoreCase));
				if (newitem != null)
				{
					newitem.Name = name;
				}
				else
				{
					list.Add(new SaveGameReference { Key = key, Name = name });
				}
				_storage.StoreSaveGameList(list);
			}
		}

		internal void SaveProgress()
		{
			_storage.SaveProgress("current", _progressIds.ToArray());
		}

		internal List<SaveGameReference> GetSaveGameList()
		{
			return _storage.GetSaveGameList();
		}
		
		/// <summary>
		/// Save appends new keys and renames existing ones in place, so the last entry is the most
		/// recently added key. Last throws on an empty list. Progress is empty, so no narrative is
		/// replayed as progress.
		/// </summary>
		internal ActionResult RestoreLastCheckpoint()
        {
            var list = _storage.GetSaveGameList();
            var key = list.Last().Key;
            var save = _storage.LoadGame(key);
            return this.Restore(save, new string[0]);
        }

		internal ActionResult Restore(string saveKey)
        {
            var save = _storage.LoadGame(saveKey);
            return this.Restore(save, new string[0]);
        }
		
		/// <summary>
		/// Rebuilds state from the save combined with the current story, then returns a result that
		/// clears the stage and replays the saved narratives and choices. Story data that is
		/// missing from the save is added, and items are taken from the story rather than the save.
		/// </summary>
		internal ActionResult Restore(SaveGame save, string[] progress)
		{
			this.StoryId = save.StoryId;
			Story story = _storage.LoadStory();
			this.Variables = new GameVariableStore(this, save.Variables);
			// Get returns null both for a missing key and for a stored null, so saved variables
			// holding null are also reset to their initial value.
			foreach (var kv in story.InitialVariables.Where(x => Variables.Get(x.Key) == null))
			{
				Variables.Set(kv.Key, kv.Value);
			}
			Characters = new List<Character>(save.Characters);
			Characters.ForEach(c => c.Vars = Variables);
			
			// Story characters refresh the saved ones' names and pronouns and their player flag;
			// story characters absent from the save are added. SingleOrDefault throws if two saved
			// characters share an Id.
			foreach (var c in story.InitialCharacters)
			{
				var matchingc = this.Characters.SingleOrDefault(x => x.Id == c.Id);

				if (matchingc != null)
				{
					matchingc.IsPlayer = c.IsPlayer;
					matchingc.Name = c.Name;
					matchingc.NameDefinite = c.NameDefinite;
					matchingc.NameDefiniteObject = c.NameDefiniteObject;
					matchingc.Pronoun = c.Pronoun;
					matchingc.PronounObject = c.PronounObject;
					matchingc.PronounRetro = c.PronounRetro;
				}
				else
				{
					c.Vars = Variables;
					Characters.Add(c);
				}
			}

			this.Items = new List<Item>();
			foreach(var i in story.InitialItems)
			{
				i.Vars = this.Variables;
				this.Items.Add(i);
			}
			
			this.GlobalTree.Actions.Clear();
			this.GlobalTree.Actions.AddRange(story.Tree.Actions);
			this.Calculations.Clear();
			this.Calculations.AddRange(story.Calculations);
			this.Translations = story.Translations;
			this.CurrentScene = _storage.LoadScene(save.CurrentSceneId);
			// Both caches hold actions from the previous scene and tree objects, so they are
			// emptied before any lookup.
			_sceneSearchCache.Clear();
			_globalSearchCache.Clear();
			// Uses the same "@" + scene id form that ChangeScene writes.
			this.Variables.Set("current.scene", "@" + save.CurrentSceneId);
			this.CurrentCombat = save.CurrentCombat;
			if (this.CurrentCombat != null)
			{
				// Combatants are re-linked to the new store so their variable keys resolve against
				// the restored values.
				this.CurrentCombat.Combatants.ForEach(x => x.Character.Vars = Variables);
				this.CurrentCombat.Initialized = true;
			}
			// The save is read back into a Stack in reverse, and building a Stack from it reverses
			// it once more, which puts the saved top-of-stack on top again.
			this.CallStack = new Stack<FableActionPointer>(save.CallStack);
			this.DisplayedNarratives.Clear();
			this.DisplayedNarratives.AddRange(save.RecordedNarratives);
			this._progressIds.Clear();
			this._progressIds.AddRange(progress);
            this.CurrentChoices = save.CurrentChoices;

            //Build the action result:
            var res = new ActionResult();
            //Clear whatever has happened:
            res.Append(new ClearStage { StopAudio = true });
            //Profile icon:
            if(Variables.Get("fable.current_profile_icon_text") != null)
            {
                // The icon state comes from the variables that MarkNarrativeDisplayed sets; the
                // type was stored from bubble.Type and is read back as an int.
                res.AppendAsReplay(new ProfileNotification[] { new ProfileNotification { 
                    Text = Variables.GetAsString("fable.current_profile_icon_text"),
                    Type = (BubbleType)Variables.GetAsInt("fable.current_profile_icon_type")
                    } });
            }
            //Narrative:
            res.Append(new ActionResult(save.RecordedNarratives, save.CurrentChoices));
            //Progress:
            res.AppendAsReplay(save.RecordedNarratives.Where(n => progress.Any(p => p == n.Id)));
            this._saveToRestoreOnStart = null;
			this._progressIdsToRestoreOnStart = null;
			return res;
		}

        /// <summary>
        /// A pending restore returns its replay result without going through Choose, so restoring
        /// writes no save. Otherwise the current scene's first-time flag is set and its actions are
        /// run.
        /// </summary>
        public ActionResult Start()
		{
			if (this._saveToRestoreOnStart != null)
			{
				return this.Restore(this._saveToRestoreOnStart, this._progressIdsToRestoreOnStart);
			}


			
			//Initial action:
			Variables.Set(Constants.FirstTimeFlagPrefix + CurrentScene.Id, true);
			return Choose(CurrentScene.Actions.ExecuteOuter(this));
		}

		/// <summary>
		/// Saves happen only when the result has choices. The order is queued saves, then
		/// "current", then the one-time "start" save named by Translations.Start.
		/// </summary>
		public ActionResult Choose(ActionResult res)
		{
			this.DisplayedNarratives.AddRange(res.Narratives);
			CurrentChoices = res.Choices;
			if (res.HasChoices())
			{
				if (_saveQueue.Count > 0)
				{
					foreach (var saveKvp in _saveQueue)
					{
						Save(saveKvp.Key, saveKvp.Value);
					}
				}

				this.SaveCurrent();

				if (_freshGame)
				{
					Save("start", Translations.Start);
					_freshGame = false;
				}
			}
			return res;
        }

        /// <summary>
        /// Ids are matched ignoring case; an id with no displayed narrative is ignored and adds no
        /// progress.
        /// </summary>
        public void MarkNarrativeDisplayed(string id)
        {
            var narrative = DisplayedNarratives.FirstOrDefault(x => x.Id.Equals(id, StringComparison.InvariantCultureIgnoreCase));
            if (narrative != null)
            {
                if (narrative is ClearStage)
                {
                    //The stage will be cleared - so this narrative is no longer needed:
                    var toRemove = DisplayedNarratives.GetRange(0, DisplayedNarratives.IndexOf(narrative) + 1);
                    // Example: toRemove = [bg Sound tag a, bg Sound tag b, StopSound tag a, this
                    // ClearStage]. The first sound is dropped because a later StopSound names its
                    // tag, and the second is kept. A StopSound with a null tag stops every earlier
                    // sound, and a later Sound with the same tag whose Replace is not Queue also
                    // drops it.
                    List<Narrative> toRestoreBackPlay = new List<Narrative>();
                    var restoreBackPlayingMusicOnClear = !((ClearStage)narrative).StopAudio;
                    if (restoreBackPlayingMusicOnClear)//If the Clear() doesn't have StopAudio = true, manually play the intended background track
                    {
                        toRestoreBackPlay.AddRange(toRemove.Where((x, i) =>
                                                        x is Sound &&
                                                        ((Sound)x).IsBackgroundMusic &&
                                                        !toRemove.Where((x2, i2) => i2 > i
                                                                                    && x2 is StopSound
                                                                                    && (((StopSound)x2).Tag == null
                                                                                        || ((StopSound)x2).Tag.Equals(((Sound)x).Tag, StringComparison.InvariantCultureIgnoreCase)))
                                                                   .Any() //1. No subsequent StopSound target this Sound
                                                        &&
                                                        !toRemove.Where((x3, i3) => i3 > i
                                                                                    && x3 is Sound
                                                                                    && ((Sound)x3).Tag.Equals(((Sound)x).Tag, StringComparison.InvariantCultureIgnoreCase)
                                                                                    && ((Sound)x3).Replace != Narratives.ReplaceMode.Queue)
                                                                   .Any()) //2. No subsequent Sound target this Sound, and the play mode isn't queue

                                            .ToList());
                    }
                    //Adding the intended background music back:
                    DisplayedNarratives.RemoveRange(0, DisplayedNarratives.IndexOf(narrative) + 1);
                    // Keeps at most the last three kept sounds: with 5 it skips 2; with 2 it skips
                    // Math.Max(0, -1) = 0.
                    DisplayedNarratives.InsertRange(0, toRestoreBackPlay.Skip(Math.Max(0, toRestoreBackPlay.Count - 3)).ToList());
                    //Clear the current progress list:
                    _progressIds.Clear();
                    //Do the saves again!
                    foreach (var saveKvp in _saveQueue)
                    {
                        // The saves are written again after trimming, with progress emptied, so
                        // the stored narratives start at the cleared stage.
                        Save(saveKvp.Key, saveKvp.Value);
                    }
                    _saveQueue.Clear();
                    this.SaveCurrent();
                }

                //Handle profile icon notifications:
                if (narrative is Bubble bubble && bubble.AffectProfileIcon)
                {
                    // An empty text clears the icon and leaves the stored type as it was.
                    if (string.IsNullOrEmpty(bubble.ProfileIconText))
                    {
                        Variables.Set("fable.current_profile_icon_text", null);
                    }
                    else
                    {
                        Variables.Set("fable.current_profile_icon_text", bubble.ProfileIconText);
                        Variables.Set("fable.current_profile_icon_type", bubble.Type);
                    }
                }
                if(narrative is ClearProfileNotification)
                {
                    Variables.Set("fable.current_profile_icon_text", null);
                }

				// A ClearStage id is added here too, even though it was removed from
				// DisplayedNarratives, so the next Save prunes it.
				_progressIds.Add(id);
				_storage.SaveProgress("current", _progressIds.ToArray());
			}
		}
		/// <summary>
		/// Moving to a different scene clears combat, single-underscore scene variables,
		/// scene-scoped modifiers, the call stack and the scene cache, then loads the scene. With
		/// the same id nothing is reset or reloaded, but the scene's actions run again.
		/// </summary>
		public ActionResult ChangeScene(string sceneId, bool clearStage = true, bool stopAudio = true)
		{
            //Clear stuff:
			if (this.CurrentScene != null && this.CurrentScene.Id != sceneId)
			{
                //Scene & combat:
				this.CurrentCombat = null;
				Variables.Set("in_combat", false);
				Variables.ClearSceneVariables();

                // ToList copies the matches first so Remove does not change the list while it is
                // being enumerated.
                Modifiers.Where(x => x.Scope == ModifierScope.Scene).ToList().ForEach(m => Modifiers.Remove(m));

                //Reset the call stack:
                CallStack.Clear();

                //Clear the cache:
                _sceneSearchCache.Clear();
            }
			if (this.CurrentScene == null || this.CurrentScene.Id != sceneId)
			{
                // With no current scene the null-conditional gives "@" alone.
                Variables.Set("last.scene", "@" + this.CurrentScene?.Id);
                Variables.Set("current.scene", "@" + sceneId);
				this.CurrentScene = _storage.LoadScene(sceneId);
                //Flag to track if the scene has been loaded at least once before:
				Variables.Set(Constants.FirstTimeFlagPrefix + this.CurrentScene.Id, true);
			}
            //Build the action result:
            ActionResult res = new ActionResult();
            if (clearStage)
            {
                // Example: sceneId "forest" gives the ClearStage id "clear-before-forest".
                res.Append(new ClearStage { Id = "clear-before-" + sceneId, StopAudio = stopAudio });
            }
            return res.Append(this.CurrentScene.Actions.ExecuteOuter(this));
        }

        public Item[] GetUserItems()
        {
            return Items.Where(i => i.Location == Constants.InventoryLocation || i.Location == Constants.WornLocation).ToArray();
        }

		public Character GetPlayer()
		{
			return this.Characters.FirstOrDefault(x => x.IsPlayer);
		}

		/// <summary>
		/// An id that Find cannot resolve yields an empty ActionResult.
		/// </summary>
		public ActionResult Execute(string id)
        {
            var action = this.Find(id);
            if (action != null)
            {
                return action.ExecuteOuter(this);
            }
            return new ActionResult();
        }

        /// <summary>
        /// Searches combat, then scene actions, then item choices, then the global tree. The first
        /// pass over all four allows only exact ids and the second allows wildcards, so an exact
        /// match in a later source beats a wildcard in an earlier one. Example, uncached: scene
        /// "door_*" and global "door_open" return the global action for "door_open".
        /// </summary>
        public FableAction Find(string id)
        {
			//The first time through, try searching WITHOUT giving precedence to the wildcard (*) search:
			var allowWildcards = false;
			
			while (true)
			{
				FableAction foundAction = null;
				//If in combat, search the combat first:
				if (this.CurrentCombat != null)
				{
					// Combat and item searches pass isInScene true, so what they find goes to the
					// scene cache, which ChangeScene empties.
					foundAction = this.SearchRecursive(this.CurrentCombat, id, true, allowWildcards);
				}
				if (foundAction == null)
				{
					foundAction = this.SearchRecursive(this.CurrentScene.Actions, id, true, allowWildcards);
				}
				if (foundAction == null)
				{
					// Wraps the scene's item choices and every item's choices into one group so
					// that a single SearchRecursive call walks them all.
					foundAction = this.SearchRecursive(new ActionGroup { 
						Id = "___---",
						Actions = this.CurrentScene.ItemActionChoices.Concat(
                                        Items.SelectMany(i => i.Choices)).ToList<FableAction>()
					}, id, true, allowWildcards);
				}
				if (foundAction == null)
				{
					// Global results go to the global cache, which only Restore empties, so they
					// persist across scene changes.
					foundAction = this.SearchRecursive(this.GlobalTree, id, false, allowWildcards);
				}
				if (foundAction != null)
				{
					return foundAction;
				}
				else
				{
					if (allowWildcards)
					{
						break;
					}
					else
					{
						//Allow wildcards for next search:
						allowWildcards = true;
					}
				}
				
			}
			
            return null;
        }


		private Dictionary<string, FableAction> _globalSearchCache;
		private Dictionary<string, FableAction> _sceneSearchCache;

        /// <summary>
        /// Depth-first search. Both caches are checked first, scene before global, so a cached id
        /// is returned before this tree is examined. A wildcard Id ending in "*" matches any
        /// searched id that starts with its prefix: "door_*" matches "door_open". Every visited
        /// action is cached under its own Id.
        /// </summary>
        private FableAction SearchRecursive(FableAction action, string id, bool isInScene = false, bool allowWildcards = false)
        {
            if (action == null)
            {
                return null;
            }
            
            // The id is normalized by AsId and lowercased, and cache lookups use this lowered
            // form.
            var idToSearch = id.AsId().ToLowerInvariant();

			if (this._sceneSearchCache.ContainsKey(idToSearch) == true)
			{
				return this._sceneSearchCache[idToSearch];
			}
			if (this._globalSearchCache.ContainsKey(idToSearch) == true)
			{
				return this._globalSearchCache[idToSearch];
			}
			

			if (action.Id != null)
			{
				//Match:
				if (action.Id.Equals(idToSearch, StringComparison.InvariantCultureIgnoreCase)
					||
					(allowWildcards && action.Id.EndsWith("*") && idToSearch.StartsWith(action.Id.Substring(0, action.Id.Length - 1), StringComparison.InvariantCultureIgnoreCase)))
				{
					// A wildcard hit is cached under the searched id, so a later lookup of that id
					// returns it even in a pass that allows only exact ids.
					AddToSearchCache(idToSearch, action, isInScene);
					return action;
				}
			}
			//Cache this action under its own ID, to speed up other searches:
			AddToSearchCache(action.Id, action, isInScene);

			
			//Look in all the child actions, then all the grand-child actions, etc.:
			var childActions = action.GetChildActions().Where(a => a != null);
			foreach (var a in childActions)
			{
				if (a.Id != null)
				{
					//Match:
					if (a.Id.Equals(idToSearch, StringComparison.InvariantCultureIgnoreCase)
						||
					(allowWildcards && a.Id.EndsWith("*") && idToSearch.StartsWith(a.Id.Substring(0, a.Id.Length - 1), StringComparison.InvariantCultureIgnoreCase)))
					{
						AddToSearchCache(idToSearch, a, isInScene);
						return a;
					}
				}
				//Cache this action under its own ID, to speed up other searches:
				AddToSearchCache(a.Id, a, isInScene);

				//Look for grand-child:
				var innerA = this.SearchRecursive(a, idToSearch, isInScene, allowWildcards);
				if (innerA != null)
				{
					return innerA;
				}
			}
			return null;
        }

		/// <summary>
		/// Null or empty ids are skipped, and the first action stored under an id is kept; later
		/// actions with the same id never replace it.
		/// </summary>
		private void AddToSearchCache(string id, FableAction action, bool isInScene)
		{
			var cache = isInScene ? this._sceneSearchCache : this._globalSearchCache;
			if (!string.IsNullOrEmpty(id) && !cache.ContainsKey(id))
			{
				cache.Add(id, action);
			}
		}
		public void LogEvent(string text, Dictionary<string, string> properties = null)
		{
			_deviceHelper.LogEvent(text, properties);
		}

        internal bool HasPurchasedContent(string packName)
        {
            return _storage.HasPurchasedContent(packName);
        }
    }


	/// <summary>
	/// Base for objects whose state lives in the shared variable store. Key builds namespaced keys:
	/// Id "sword" gives Key("weight") = "sword.weight" and Key() = "sword", and a null Id gives "".
	/// Vars is not serialized; CreateNew and Restore point it at the game's store, and without a
	/// store the constructor gives one with no game.
	/// </summary>
	public class GameVariableBased
	{
		[JsonIgnore]
		public virtual GameVariableStore Vars { get; set; }

		public string Id { get; set; }

		public GameVariableBased(string id, GameVariableStore vars = null)
		{
			this.Id = id;
			this.Vars = vars ?? new GameVariableStore(null);
		}

		protected string Key(string name = null)
		{
			if (!string.IsNullOrEmpty(name))
			{
				return this.Id + "." + name;
			}
			return this.Id ?? "";
		}
	}

    /// <summary>
    /// Keys are lowercased and prefix-rewritten on Get, Set and Delete, and values may be of any
    /// type. The two-argument constructor uses the given dictionary itself, so changes show up in
    /// the caller's dictionary.
    /// </summary>
    public class GameVariableStore
    {
		private readonly Game _game;
        private Dictionary<string, object> _dict;
		public GameVariableStore(Game game)
        {
			this._game = game;
			this._dict = new Dictionary<string, object>();
        }
		public GameVariableStore(Game game, Dictionary<string,object> dict)
        {
			this._game = game;
            _dict = dict;
        }


		public KeyValuePair<string, object>[] GetAll()
		{
			return _dict.AsEnumerable().ToArray();
		}

        /// <summary>
        /// Example: "Player.HP" becomes "player.hp", then the Constants.PlayerCharacterId prefix
        /// with ".hp". Returns null when the key is missing.
        /// </summary>
        public object Get(string key)
        {
            key = HandleSmartKeys(key.ToLowerInvariant());
            if (_dict.ContainsKey(key))
            {
                return _dict[key];
            }
            else
            {
                return null;
            }
        }

        public void Set(string key, object value)
        {
            key = HandleSmartKeys(key.ToLowerInvariant());
            if (_dict.ContainsKey(key))
            {
                _dict[key] = value;
            }
            else
            {
                _dict.Add(key, value);
            }
        }

        public void Delete(string key)
        {
            key = HandleSmartKeys(key.ToLowerInvariant());
            if (_dict.ContainsKey(key))
            {
                _dict.Remove(key);
            }
        }

        /// <summary>
        /// Null gives "". Decimals and doubles use the invariant culture, so 1.5 gives "1.5"
        /// whatever the device locale.
        /// </summary>
        public string GetAsString(string key)
        {
            var val = Get(key);
            if (val == null)
            {
                return string.Empty;
            }

            if (val is string)
            {
                return (string)val;
            }
            else if (val is decimal)
            {
				return ((decimal)val).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            else if (val is double)
            {
				return ((double)val).ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            return val.ToString();
        }

        /// <summary>
        /// Doubles are rounded to 4 places (0.123456 gives 0.1235); strings and other types give
        /// zero and are not parsed.
        /// </summary>
        public decimal GetAsDecimal(string key)
        {
            var val = Get(key);
            if (val == null)
            {
                return decimal.Zero;
            }

            if (val is decimal)
            {
                return (decimal)val;
            }
            else if (val is double)
            {
                return Convert.ToDecimal(Math.Round((double)val, 4));
            }
            else if (val is int)
            {
                return Convert.ToDecimal((int)val);
            }
            else if (val is long)
            {
                return Convert.ToDecimal((long)val);
            }

            return decimal.Zero;
        }

        /// <summary>
        /// Decimals are rounded to 4 places before converting; unlisted types, strings included,
        /// give 0.
        /// </summary>
        public double GetAsDouble(string key)
        {
            var val = Get(key);
            if (val == null)
            {
                return 0d;
            }

            if (val is double)
            {
                return (double)val;
            }
            else if (val is decimal)
            {
                return Convert.ToDouble(Math.Round((decimal)val, 4));
            }
            else if (val is int)
            {
                return Convert.ToDouble((int)val);
            }
            else if (val is long)
            {
                return Convert.ToDouble((long)val);
            }

            return 0d;
        }

        /// <summary>
        /// Math.Round uses round-half-to-even, so 2.5 gives 2 and 3.5 gives 4. Convert.ToInt32
        /// throws OverflowException for values outside the int range.
        /// </summary>
        public int GetAsInt(string key)
        {
            var val = Get(key);
            if (val == null)
            {
                return 0;
            }

            if (val is int)
            {
                return (int)val;
            }
            else if (val is long)
            {
                return Convert.ToInt32((long)val);
            }
            else if (val is decimal)
            {
                return Convert.ToInt32(Math.Round((decimal)val, 0));
            }
            else if (val is double)
            {
                return Convert.ToInt32(Math.Round((double)val, 0));
            }

            return 0;
        }

        /// <summary>
        /// "TRUE" gives true; numbers count only when equal to 1. A double is rounded first: 0.6
        /// gives true, and 1.5 rounds to 2 and gives false.
        /// </summary>
        public bool GetAsBool(string key)
        {
            var val = Get(key);
            if (val == null)
            {
                return false;
            }

            if (val is bool)
            {
                return (bool)val;
            }
            else if (val is string)
            {
                return ((string)val).ToLowerInvariant() == "true";
            }
            else if (val is int)
            {
                return (int)val == 1;
            }
            else if (val is long)
            {
                return (long)val == 1;
            }
            else if (val is decimal)
            {
                return (decimal)val == 1m;
            }
            else if (val is double)
            {
                return Math.Round((double)val, 0) == 1d;
            }

            return false;
        }

        /// <summary>
        /// Keys are stored lowercased; "_hp" is removed, while "__hp" and "hp" are kept, so a
        /// double underscore marks a variable that outlives the scene.
        /// </summary>
        public void ClearSceneVariables()
        {
			var keysToRemove = this._dict.Keys.Where(k => k.StartsWith("_") && !k.StartsWith("__")).ToArray();
			foreach (var key in keysToRemove)
			{
				this._dict.Remove(key);
			}
        }

		/// <summary>
		/// opponent. and my. are rewritten only while there is both a scene and a combat. opponent.
		/// takes its target from the raw "opponent" value, or "n/a" if that is missing or not a
		/// string; my. takes the current turn combatant's CharacterId, which gives "." alone when
		/// there is none.
		/// </summary>
		private string HandleSmartKeys(string key)
		{
			key = key.ReplacePrefix("player.", Constants.PlayerCharacterId + ".");
			if (_game != null && _game.CurrentScene != null && _game.CurrentCombat != null)
			{
				var currentOpponent = _dict.ContainsKey("opponent") && _dict["opponent"] is string ? (string)_dict["opponent"] : "n/a";
                key = key.ReplacePrefix("opponent.", currentOpponent + ".")
				         .ReplacePrefix("my.", _game.CurrentCombat.CurrentTurnCombatant?.CharacterId + ".");
			}
			return key;
		}

        /// <summary>
        /// Returns a shallow copy, so adding or removing keys does not touch the store, though
        /// reference values stay shared.
        /// </summary>
        public Dictionary<string, object> GetDictionary()
        {
            return new Dictionary<string, object>(_dict);
        }

    }
}
