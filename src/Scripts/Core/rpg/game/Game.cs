/*
 * Holds one playthrough: the saved mode, difficulty, current and previous location, quest
 * variables, journal, fog of war, quest items, survival scores and torch holders, plus the runtime
 * heroes and the loaded location and quest system. Init connects it to the save providers and game
 * events. After that, EnterLocation saves and leaves the old location, loads the new one from data
 * with its stored or supplied state, and places every hero at the entrance; StartQuests loads the
 * location's quests later. Most event handlers act only on the master and then broadcast the
 * result, and static helpers classify levels by substrings of their IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using pellavel;
using pellavel.store;
using rpg.gameitem;
using rpg.location;
using rpg.questsystem;

using Hero = rpg.gameitem.Hero;
using Location = rpg.location.Location;

namespace rpg.game
{
	[DataContract]
	public class Game
	{
		public const string MAP_LOCATION = "level_map";
		public const string CAMP_LOCATION = "level_camp";
		public const string TAVERN_LOCATION = "level_c2_interior_tavern";
		public const string SWAMP_LOCATION = "level_c3_swamp";
		public const string QUESTS_PATH = "Quests/";

		/// <summary>
		/// Only members marked DataMember go into the save; the runtime lists, the managers and the
		/// loaded location below are built again by Init and EnterLocation.
		/// </summary>
		[DataMember] public GameMode gameMode { get; private set; }
		[DataMember] public GameDifficulty difficulty { get; private set; }
		[DataMember] public bool survival { get; private set; }
		[DataMember] public string currentLocationID { get; private set; }
		[DataMember] public string currentEnterID { get; private set; }
		[DataMember] public string previousLocationID { get; private set; }
		/// <summary>
		/// Becomes true only at the end of a successful EnterLocation and is reset when a different
		/// location is entered.
		/// </summary>
		[DataMember] public bool currentLocationEntered { get; private set; }
		/// <summary>
		/// SaveCurrentLocation stores the first local hero's position here on random levels; it is
		/// cleared when another location is entered.
		/// </summary>
		[DataMember] public Transformation currentLocationSavePos { get; private set; }
		[DataMember] public GameVariables gameVariables { get; private set; }
		[DataMember] public Journal journal { get; private set; }
		[DataMember] public FogOfWarData fogOfWar { get; private set; }
		[DataMember] public int lastTipNumber { get; set; }
		/// <summary>
		/// Quest items are kept by item ID at game level, not in hero backpacks; AddQuestItem keeps
		/// each ID at most once.
		/// </summary>
		[DataMember] private List<string> questItems = new List<string>();
		/// <summary>
		/// Survival kill counts by hero ID, incremented in OnDead.
		/// </summary>
		[DataMember] private Dictionary<string, int> heroScores = new Dictionary<string, int>();
		/// <summary>
		/// Maps a hero ID to the ID of its torch; cleared on every EnterLocation.
		/// </summary>
		[DataMember] private Dictionary<string, string> heroesAtTorch = new Dictionary<string, string>();

		/// <summary>
		/// Every hero in the game; m_localHeroes is the subset added with local set, in the order
		/// they were added.
		/// </summary>
		private readonly List<Hero> m_heroes = new List<Hero>();
		private readonly List<Hero> m_localHeroes = new List<Hero>();
		/// <summary>
		/// Last attacker of each damaged object ID, set from damage events and consumed by OnDead
		/// to credit survival kills; cleared when a location is left.
		/// </summary>
		private readonly Dictionary<string, string> m_lastAttackers = new Dictionary<string, string>();
		/// <summary>
		/// Item ID that each hero holds in hand after OnTakeToHandFromBackpack, removed when the
		/// item is placed.
		/// </summary>
		private readonly Dictionary<string, string> m_inHand = new Dictionary<string, string>();
		/// <summary>
		/// Providers of saved location states and quest states, keyed by location ID and given in
		/// Init.
		/// </summary>
		private IDataProvider m_locationStates;
		private IDataProvider m_questStates;
		/// <summary>
		/// The location as first loaded, passed to location.GetState when the current state is
		/// taken.
		/// </summary>
		private Location m_initialLocation;
		private DropManager m_drops;
		private SpawnManager m_spawns;
		/// <summary>
		/// Hero who started the current dialog; OnDialogGiveItem puts given items in this hero's
		/// backpack.
		/// </summary>
		private string m_dialogHeroID;

		public List<Hero> heroes { get { return m_heroes; } }
		public List<Hero> localHeroes { get { return m_localHeroes; } }
		public int heroCount { get { return m_heroes.Count; } }
		public int localHeroCount { get { return m_localHeroes.Count; } }
		/// <summary>
		/// The first local hero, or null when no hero is local.
		/// </summary>
		public Hero firstHero { get { return m_localHeroes.Count > 0 ? m_localHeroes[0] : null; } }
		public string firstHeroID { get { return firstHero ? firstHero.instanceID : null; } }

		public Location location { get; private set; }
		public QuestSystem questSystem { get; private set; }
		/// <summary>
		/// True from a successful EnterLocation until LeaveLocation or Destroy.
		/// </summary>
		public bool onLocation { get { return location != null; } }
		public ExperienceData experience { get; private set; }
		public bool regenerateCurrentLocation { get; private set; }

		public IGameDifficulty difficultyParams { get { return GlobalParams.game.GetDifficulty(difficulty); } }
		public string[] questGameItems { get { return questItems.ToArray(); } }
		public bool storyComplete { get { return gameVariables.GetGlobalQuestVariable_Bool("story_complete"); } }
		public bool hasCurrentLocationSave { get { return HasLocationSave(currentLocationID); } }
		/// <summary>
		/// Torch ID of the last entry in heroesAtTorch, or null when no hero is at a torch.
		/// </summary>
		public string currentLocationTorchID { get { return heroesAtTorch.Values.LastOrDefault(); } }

		public bool currentLocationMap { get { return currentLocationID == MAP_LOCATION; } }
		/// <summary>
		/// Survival only counts while a location is loaded.
		/// </summary>
		public bool currentLocationSurvival { get { return survival && onLocation; } }
		/// <summary>
		/// The citadel is found by a substring anywhere in the ID, with no level_ prefix needed,
		/// unlike the level checks below.
		/// </summary>
		public bool currentLocationCitadel { get { return !string.IsNullOrEmpty(currentLocationID) && currentLocationID.Contains("citadel"); } }
		public bool currentLocationDungeon { get { return IsDungeonLevel(currentLocationID); } }
		public bool currentLocationRandom { get { return IsRandomLevel(currentLocationID); } }
		public bool currentLocationInterior { get { return IsInteriorLevel(currentLocationID); } }
		public int currentLocationChapterIndex { get { return GetChapterIndex(currentLocationID); } }

		private Game()
		{
			// The three types match questItems, heroScores and heroesAtTorch.
			AotHelper.EnsureList<string>();
			AotHelper.EnsureDictionary<string, int>();
			AotHelper.EnsureDictionary<string, string>();
		}

		/// <summary>
		/// A new game starts with empty quest variables and an empty journal; EnterLocation still
		/// needs the providers that Init supplies.
		/// </summary>
		public Game(GameMode gameMode, GameDifficulty difficulty, bool survival)
			: this()
		{
			this.gameMode = gameMode;
			this.difficulty = difficulty;
			this.survival = survival;
			gameVariables = new GameVariables();
			journal = new Journal();
		}

		// a game read from a save (or sent by the coop master) gets its data sources here
		public void Init(GameMode gameMode, IDataProvider locationStates, IDataProvider questStates, ExperienceData experience)
		{
			// gameMode is set here too, so the caller's mode replaces a saved one.
			this.gameMode = gameMode;
			m_locationStates = locationStates;
			m_questStates = questStates;
			this.experience = experience;
			// Collections missing from the deserialized data are created here, so later code needs
			// no null checks.
			if (gameVariables == null) gameVariables = new GameVariables();
			if (journal == null) journal = new Journal();
			if (questItems == null) questItems = new List<string>();
			if (heroScores == null) heroScores = new Dictionary<string, int>();
			if (heroesAtTorch == null) heroesAtTorch = new Dictionary<string, string>();
			GameEvents.Unsubscribe(this);
			// Each handler receives the subscribed game as me instead of capturing this.
			GameEvents.SubscribeForEvent(QHEventType.S2S_Damaged, this, (me, e) => me.OnDamaged(e));
			GameEvents.SubscribeForEvent(QHEventType.S2S_Dead, this, (me, e) => me.OnDead(e));
			GameEvents.SubscribeForEvent(QHEventType.M2M_SetQuestVariable, this, (me, e) => me.OnSetQuestVariable(e));
			GameEvents.SubscribeForEvent(QHEventType.M2M_QuestAddExperience, this, (me, e) => me.OnQuestAddExperience(e));
			GameEvents.SubscribeForEvent(QHEventType.M2M_DialogGiveItem, this, (me, e) => me.OnDialogGiveItem(e));
			GameEvents.SubscribeForEvent(QHEventType.M2M_DialogTakeItem, this, (me, e) => me.OnDialogTakeItem(e));
			GameEvents.SubscribeForEvent(QHEventType.M2A_GiveQuestItem, this, (me, e) => me.AddQuestItem(e.asString));
			// Taking a quest item only removes it from the game's list; an ID that isn't there is
			// ignored.
			GameEvents.SubscribeForEvent(QHEventType.M2A_TakeQuestItem, this, (me, e) => me.questItems.Remove(e.asString));
			GameEvents.SubscribeForEvent(QHEventType.M2M_LoadScene, this, (me, e) => me.OnLoadScene(e));
			GameEvents.SubscribeForEvent(QHEventType.A2A_Hit, this, (me, e) => me.OnHit(e));
			GameEvents.SubscribeForEvent(QHEventType.A2A_Heal, this, (me, e) => me.OnHeal(e));
			GameEvents.SubscribeForEvent(QHEventType.A2M_Interact, this, (me, e) => me.OnInteract(e, true));
			GameEvents.SubscribeForEvent(QHEventType.A2M_StopInteraction, this, (me, e) => me.OnInteract(e, false));
			GameEvents.SubscribeForEvent(QHEventType.A2M_PickItem, this, (me, e) => me.OnPickItem(e));
			// Only the master answers, sending the hero and the item back to everyone unchanged.
			GameEvents.SubscribeForEvent(QHEventType.A2M_TakeToHand, this, (me, e) => { if (App.isMaster) QHEvents.SendM2A_TakenToHand(e.receiver, e.asString); });
			GameEvents.SubscribeForEvent(QHEventType.A2M_DropFromHand, this, (me, e) => { if (App.isMaster) QHEvents.SendM2A_DroppedFromHand(e.receiver, e.asString); });
			// The dialog's hero is remembered so that OnDialogGiveItem knows whose backpack gets
			// the items.
			GameEvents.SubscribeForEvent(QHEventType.M2M_StartDialog, this, (me, e) => {
				var p = e.As<QHEvents.StartDialogParams>();
				me.m_dialogHeroID = p.heroID;
				QHEvents.SendM2A_DialogStart(p);
			});
			GameEvents.SubscribeForEvent(QHEventType.A2M_NextDialog, this, (me, e) => QHEvents.SendM2A_DialogNext(e.receiver));
			// The drop and spawn managers are built from game data on every Init, before their
			// events are subscribed.
			m_drops = new DropManager();
			m_drops.Init(GameParamManager.GetDropItems(), GameParamManager.GetDrops());
			m_spawns = new SpawnManager(App.dataReader.Load<SpawnsData>(GlobalParams.SPAWNS_PATH));
			GameEvents.SubscribeForEvent(QHEventType.M2M_Drop, this, (me, e) => me.OnDrop(e));
			GameEvents.SubscribeForEvent(QHEventType.M2M_Spawn, this, (me, e) => me.OnSpawn(e));
			GameEvents.SubscribeForEvent(QHEventType.M2A_OpenLocation, this, (me, e) => me.gameVariables.OpenLevel(e.asString));
			GameEvents.SubscribeForEvent(QHEventType.M2A_LocationCompleted, this, (me, e) => me.gameVariables.CompleteLevel(e.asString));
			GameEvents.SubscribeForEvent(QHEventType.A2A_Freeze, this, (me, e) => me.OnFreeze(e));
			// An interaction started by a quest is handled the same way as a hero starting one.
			GameEvents.SubscribeForEvent(QHEventType.M2M_InteractQuest, this, (me, e) => me.OnInteract(e, true));
			GameEvents.SubscribeForEvent(QHEventType.A2M_TakeToHandFromBackpack, this, (me, e) => me.OnTakeToHandFromBackpack(e));
			GameEvents.SubscribeForEvent(QHEventType.A2M_PlaceFromHand, this, (me, e) => me.OnPlaceFromHand(e));
		}

		/// <summary>
		/// Unlike LeaveLocation, Destroy doesn't save the current location; it only stops the
		/// listeners and drops the location and quests.
		/// </summary>
		public void Destroy()
		{
			GameEvents.Unsubscribe(this);
			DeinitLocation();
			location = null;
			questSystem = null;
		}

		//////////////////////////////////////////////////////////////////////////
		// heroes

		public void AddHero(Hero hero)
		{
			// This form adds a local hero and, when on a location, places it at a found add-hero
			// point.
			AddHero(hero, true, null);
		}

		public void AddHero(Hero hero, bool local, Transformation transform = null)
		{
			// A null hero, or one whose instance ID is already present, is ignored, so each ID
			// appears once.
			if (!hero || GetHero(hero.instanceID))
				return;
			if (App.heroSkills != null)
				hero.InitHero(App.heroSkills);
			m_heroes.Add(hero);
			if (local)
				m_localHeroes.Add(hero);
			// A hero joining during a location is placed at once, at transform or a found add-hero
			// point; otherwise EnterLocation places all heroes later.
			if (onLocation)
				AddToLocation(hero, transform ?? GameHelpers.FindAddHeroPoint(), hero.instanceID);
		}

		public void RemoveHero(Hero hero)
		{
			if (!hero)
				return;
			m_heroes.Remove(hero);
			m_localHeroes.Remove(hero);
			RemoveHeroAtTorch(hero.instanceID);
			if (onLocation && location.Exist(hero.instanceID))
				location.DeleteObject(hero.instanceID);
		}

		public Hero GetHero(string heroID)
		{
			// A linear scan that gives null when no hero has the ID.
			return m_heroes.FirstOrDefault(h => h.instanceID == heroID);
		}

		public Hero GetLocalHero(string heroID)
		{
			return m_localHeroes.FirstOrDefault(h => h.instanceID == heroID);
		}

		public Hero GetLocalHero(int index)
		{
			return index >= 0 && index < m_localHeroes.Count ? m_localHeroes[index] : null;
		}

		public bool IsLocalHero(string heroID)
		{
			return GetLocalHeroIndex(heroID) != -1;
		}

		public int GetLocalHeroIndex(string heroID)
		{
			return m_localHeroes.FindIndex(h => h.instanceID == heroID);
		}

		public void ResurrectHero(string heroID)
		{
			var hero = GetHero(heroID);
			// Only a dead hero is resurrected; it gets full health and every peer is told the new
			// value.
			if (!hero || hero.alive)
				return;
			hero.SetHealth(hero.maxHealth);
			QHEvents.SendM2A_Resurrected(heroID, hero.health);
		}

		public bool OnFallDeath(string heroID)
		{
			// falling in a survival level does not kill: the hero comes back at the spawn point
			var heroObject = rpg.gameobject.GameItemObject.GetByLOID<rpg.gameobject.Hero>(heroID);
			// Returns false, having done nothing, unless the location is survival, the hero is
			// local, and its scene object exists and is falling.
			if (!currentLocationSurvival || !IsLocalHero(heroID) || !heroObject || !heroObject.fall)
				return false;
			var point = GameHelpers.FindAddHeroPoint();
			// The location state is moved and every peer is told the new transform, so saves and
			// other machines agree.
			location.SetObjectState_Transform(heroID, point, true);
			QHEvents.SendM2A_Transform(heroID, point);
			return true;
		}

		public int GetHeroScore(string heroID)
		{
			int score;
			// A hero with no entry scores 0, since TryGetValue leaves score at its default.
			heroScores.TryGetValue(heroID, out score);
			return score;
		}

		public void SetHeroAtTorch(string torchID, string heroID)
		{
			// A hero is listed at one torch at a time; the new torch replaces the old one.
			heroesAtTorch.Remove(heroID);
			heroesAtTorch[heroID] = torchID;
		}

		public void RemoveHeroAtTorch(string torchID, string heroID)
		{
			string t;
			// The entry is removed only if the hero is still at this torch, so an old torch being
			// left doesn't clear a newer one.
			if (heroesAtTorch.TryGetValue(heroID, out t) && t == torchID)
				heroesAtTorch.Remove(heroID);
		}

		void RemoveHeroAtTorch(string heroID)
		{
			heroesAtTorch.Remove(heroID);
		}

		public bool CanInteract(string objectID, string heroID)
		{
			// Interaction needs a loaded location, a local hero, an active object and an
			// Interactable behavior that reports itself available.
			if (!onLocation || !IsLocalHero(heroID))
				return false;
			var lo = location.GetObject(objectID);
			if (lo == null || !lo.active)
				return false;
			var interactable = lo.behavior as rpg.location.Interactable;
			return interactable != null && interactable.availableForInteraction;
		}

		//////////////////////////////////////////////////////////////////////////
		// items

		public bool HasQuestItem(string itemID)
		{
			return questItems.Contains(itemID);
		}

		public void AddQuestItem(string itemID)
		{
			if (!questItems.Contains(itemID))
				questItems.Add(itemID);
		}

		/// <summary>
		/// The hero can afford as many as the scarcest price item allows. For each cost with an
		/// amount above zero, the hero's holding is divided by the cost, and the smallest result is
		/// kept. Example: prices of 3 wood and 2 stone with 10 wood and 5 stone held give min(3, 2)
		/// = 2.
		/// </summary>
		public int CanBuyItemAmount(string heroID, string itemID)
		{
			var hero = GetHero(heroID);
			var gi = GameItemManager.CreateGameItem(itemID);
			if (!hero || !gi)
				return 0;
			var price = gi.price as IStorePrice;
			// With no store price, or only zero costs, the amount stays int.MaxValue until it is
			// capped below.
			int amount = int.MaxValue;
			if (price != null)
			{
				foreach (var p in price.prices)
				{
					if (p.amount > 0)
						amount = Math.Min(amount, hero.GetItemAmount(p.itemID) / p.amount);
				}
			}
			// A quest item can be bought once at most, and not at all if the game already has it.
			if (IsQuestItem(itemID))
				return Math.Min(amount, HasQuestItem(itemID) ? 0 : 1);
			// Backpack room: the loop tries min(amount, 1000); when that doesn't fit, a count over
			// 1000 drops to 1000 and then falls by one until it fits or reaches 0. Example:
			// int.MaxValue tries 1000, then 999, and so on.
			while (amount > 0 && !hero.backpack.CanPut(gi, Math.Min(amount, 1000)))
				amount = amount > 1000 ? 1000 : amount - 1;
			return Math.Min(amount, 1000);
		}

		public ILocationObject AddToLocation(GameItem gameItem, Transformation transform, string loid = null)
		{
			// Gives null without a location or item, or when the location doesn't create the
			// object; only a created object is announced to peers.
			if (!onLocation || !gameItem)
				return null;
			var lo = location.AddRuntimeObject(gameItem, transform, null, loid);
			if (lo != null)
				QHEvents.SendM2A_GameItemAdded(new QHEvents.GameItemAddedParams { itemID = gameItem.itemID, hero = gameItem.type == GameItem.Type.Hero, gameItem = gameItem, loid = lo.loid, position = transform.position });
			return lo;
		}

		/// <summary>
		/// Loot is how much each backpack item's amount grew since entering, compared with the
		/// snapshot RememberLootAtEnter stored in the level variables. Example: 2 arrows on entry
		/// and 7 now give 5 arrows. Items whose amount stayed the same or fell are left out.
		/// </summary>
		public Dictionary<GameItem, int> GetCurrentLocationLoot(string heroID)
		{
			var loot = new Dictionary<GameItem, int>();
			var hero = GetHero(heroID);
			if (!hero || !onLocation)
				return loot;
			// Without a snapshot, every held item counts as loot.
			var before = gameVariables.GetLevelVariables(currentLocationID).GetVariable<Dictionary<string, int>>(LOOT_VARIABLE_NAME + heroID, null);
			var backpack = hero.backpack;
			for (int i = 0; i < backpack.slotCount; ++i)
			{
				var slot = backpack.GetSlot(i);
				if (slot == null || slot.empty)
					continue;
				int had = 0;
				if (before != null) before.TryGetValue(slot.item.itemID, out had);
				var got = backpack.GetAmount(slot.item.itemID) - had;
				// GetAmount covers every slot of the item, so a later slot with the same item ID
				// is skipped.
				if (got > 0 && !loot.Keys.Any(k => k.itemID == slot.item.itemID))
					loot.Add(slot.item, got);
			}
			return loot;
		}

		/// <summary>
		/// Prefix of the per-hero level variable holding the snapshot; the hero's instance ID
		/// follows it.
		/// </summary>
		const string LOOT_VARIABLE_NAME = "loot_at_enter_";

		/// <summary>
		/// Only local heroes get a snapshot, and each EnterLocation replaces it, re-entering the
		/// same location included.
		/// </summary>
		void RememberLootAtEnter()
		{
			var vars = gameVariables.GetLevelVariables(currentLocationID);
			foreach (var hero in m_localHeroes)
			{
				var amounts = new Dictionary<string, int>();
				var backpack = hero.backpack;
				for (int i = 0; i < backpack.slotCount; ++i)
				{
					var slot = backpack.GetSlot(i);
					if (slot != null && !slot.empty && !amounts.ContainsKey(slot.item.itemID))
						amounts[slot.item.itemID] = backpack.GetAmount(slot.item.itemID);
				}
				vars.SetVariable(LOOT_VARIABLE_NAME + hero.instanceID, amounts);
			}
		}

		//////////////////////////////////////////////////////////////////////////
		// game state

		public void SetDifficulty(GameDifficulty difficulty)
		{
			if (this.difficulty == difficulty)
				return;
			this.difficulty = difficulty;
			// In coop the master tells the server the new difficulty and every hero's level.
			if (App.isCoop && App.isMaster)
				App.server.UpdateCurrentGameParams(difficulty, m_heroes.Select(h => h.level).ToArray());
		}

		public void SetGameVariables(GameVariables variables)
		{
			// A null is ignored and the current variables are kept.
			if (variables != null)
				gameVariables = variables;
		}

		public void SetFogOfWar(FogOfWarData data)
		{
			fogOfWar = data;
		}

		public bool CanGoTavern()
		{
			return gameVariables.IsLevelOpen(TAVERN_LOCATION);
		}

		public bool CanGoSwamp()
		{
			return gameVariables.IsLevelOpen(SWAMP_LOCATION);
		}

		//////////////////////////////////////////////////////////////////////////
		// locations

		public bool HasLocationSave(string locationID)
		{
			// Always false before Init gives the providers.
			return !string.IsNullOrEmpty(locationID) && m_locationStates != null && m_locationStates.Exist(locationID);
		}

		public Location GetCurrentLocation()
		{
			return location;
		}

		// the location's changes, less the heroes: they travel with the game, not with the location
		public LocationState GetCurrentLocationState()
		{
			if (location == null)
				return null;
			var state = location.GetState(m_initialLocation);
			// Heroes are removed by instance ID, which EnterLocation also uses as their object ID
			// on the location.
			if (state.objects != null)
				foreach (var hero in m_heroes)
					state.objects.Remove(hero.instanceID);
			return state;
		}

		// Stores the state of the current location and its quests, then enters the new one.
		// state: a serialized location state to start from (the coop master's), or null to use the saved one.
		public bool EnterLocation(string locationID, string enterID, string state = null)
		{
			// The data is loaded first, so a missing location fails before the current one is left
			// and the game stays where it was.
			var initial = LoadLocation(locationID);
			if (initial == null)
			{
				LOG.Error("Game: no location data for ", locationID);
				return false;
			}

			// LeaveLocation saves the old location while currentLocationID still names it; after
			// the ID changes it would be saved under the new ID.
			LeaveLocation();

			// A random level is rebuilt only when coming from another location and it has no save;
			// re-entering it, or entering one that was saved, keeps its state. This is computed
			// before currentLocationID changes, because the test needs the old ID.
			regenerateCurrentLocation = IsRandomLevel(locationID) && currentLocationID != locationID && !HasLocationSave(locationID);
			// Moving to another location resets the entry flag, the random-level save position and
			// the fog of war; re-entering the same one keeps them.
			if (currentLocationID != locationID)
			{
				previousLocationID = currentLocationID;
				currentLocationSavePos = null;
				currentLocationEntered = false;
				fogOfWar = null;
			}
			currentLocationID = locationID;
			currentEnterID = enterID;
			// Torch holders never carry over, even when the same location is entered again.
			heroesAtTorch.Clear();

			var d = difficultyParams;
			// The enemy multipliers are static and are set from the difficulty on every entry; in
			// coop they are also scaled by the hero count. Example: a multiplier of 1.5 and a coop
			// factor of 1.2 give 1.8.
			rpg.gameitem.Enemy.healthMultilier = d.enemyHealthMultiplier * (App.isCoop ? d.GetCoopEnemyHealthMultiplier(heroCount) : 1);
			rpg.gameitem.Enemy.damageMultilier = d.enemyDamageMultiplier * (App.isCoop ? d.GetCoopEnemyDamageMultiplier(heroCount) : 1);
			m_initialLocation = initial;
			// Loaded again for the location that is played and changed; the first load is kept as
			// m_initialLocation.
			location = LoadLocation(locationID);
			// A state string, such as the coop master's, is used instead of the saved state; a
			// regenerated random level ignores both and starts from its data.
			var locationState = !string.IsNullOrEmpty(state) ? Serializer.Deserialize<LocationState>(state) : m_locationStates.Load<LocationState>(locationID);
			if (regenerateCurrentLocation)
				locationState = null;
			location.Init(locationID, locationState);
			// The previous location's texts are dropped before this one's are loaded.
			Localization.ClearLocationTexts();
			GameHelpers.LoadLocationTexts(locationID);

			gameVariables.OpenLevel(locationID);

			// Every hero, local or remote, starts at the named entrance object, else at the
			// location's start position, else at a default transformation.
			var startPoint = GetStartPosition(enterID);
			foreach (var hero in m_heroes)
				location.AddRuntimeObject(hero, startPoint, null, hero.instanceID);
			RememberLootAtEnter();
			currentLocationEntered = true;
			return true;
		}

		// the location's quests start once its level has connected the location's objects to their scene objects,
		// which hear from then on what the quests tell them (an NPC the node of its dialog)
		public void StartQuests()
		{
			// Does nothing without a location or once quests are loaded; LeaveLocation resets
			// questSystem so that the next location can start its own.
			if (location == null || questSystem != null)
				return;
			// A location without quest data gets an empty quest system.
			questSystem = App.LoadQuestSystem(currentLocationID) ?? new QuestSystem();
			questSystem.Init(m_questStates.Load<QuestSystemState>(currentLocationID), CreateQuestCallbacks(), currentLocationID);
			QHEvents.SendM2A_OnLocationEnter();
		}

		public void LeaveLocation()
		{
			if (location == null)
				return;
			// Saving comes before the teardown, because it reads the live location and quest
			// system.
			SaveCurrentLocation();
			DeinitLocation();
			location = null;
			questSystem = null;
			m_initialLocation = null;
			m_lastAttackers.Clear();
		}

		// the left location's behaviours stop listening
		void DeinitLocation()
		{
			if (location != null)
				location.ForEach(lo => { if (lo.behavior) lo.behavior.Deinit(); });
		}

		// writes the state of the current location and its quests into the save's providers
		public void SaveCurrentLocation()
		{
			if (location == null)
				return;
			if (currentLocationRandom && firstHero)
			{
				var lo = location.GetObject(firstHeroID);
				if (lo != null)
					currentLocationSavePos = lo.transform.asTransformation;
			}
			// The state and the quests are saved under the location ID, and
			// GetCurrentLocationState leaves the heroes out.
			m_locationStates.Save(currentLocationID, GetCurrentLocationState());
			if (questSystem != null)
				m_questStates.Save(currentLocationID, questSystem.GetState());
		}

		public void Update(float dt)
		{
			// Nothing runs between locations, and quests run only after StartQuests.
			if (location == null)
				return;
			location.Update(dt);
			if (questSystem != null)
				questSystem.Update(dt);
		}

		Transformation GetStartPosition(string enterID)
		{
			if (!string.IsNullOrEmpty(enterID))
			{
				// An enterID that names no object on the location falls through to the start
				// position.
				var enter = location.GetObject(enterID);
				if (enter != null)
					return enter.transform.asTransformation;
			}
			return location.startPosition ?? new Transformation();
		}

		static Location LoadLocation(string locationID)
		{
			// The path is LOCATIONS_PATH followed by the location ID; EnterLocation treats a null
			// result as a missing location.
			return App.dataReader.Load<Location>(GlobalParams.LOCATIONS_PATH + locationID);
		}

		/// <summary>
		/// The callbacks let the quest system read game state through the game: variables, items,
		/// state machines, triggers, life and interactions. They read location when they run, so
		/// they see null after it is left.
		/// </summary>
		QuestSystem.Callbacks CreateQuestCallbacks()
		{
			var callbacks = new QuestSystem.Callbacks();
			callbacks.gameMode = gameMode;
			// A sub-quest loads by the current location ID, a dot and the quest ID, read when the
			// callback runs; level_camp with quest q1 gives level_camp.q1.
			callbacks.loadQuestCallback = questID => App.LoadQuestSystem(currentLocationID + "." + questID);
			callbacks.getVariable = name => gameVariables.GetGlobalQuestVariable(name);
			// A quest item counts as 1 while the game has it; any other item is summed over all
			// heroes.
			callbacks.getItemAmount = itemID => HasQuestItem(itemID) ? 1 : m_heroes.Sum(h => h.GetItemAmount(itemID));
			// Only the weapon, hat and shield count as equipped.
			callbacks.isItemEquipped = itemID => m_heroes.Any(h => (h.weapon && h.weapon.itemID == itemID) || (h.hat && h.hat.itemID == itemID) || (h.shield && h.shield.itemID == itemID));
			callbacks.getSMState = loid => {
				var sm = location != null ? location.GetBehavior<Interactable_StateMachine>(loid) : null;
				return sm != null ? sm.state : null;
			};
			callbacks.inTrigger = (triggerID, objectID) => {
				var t = location != null ? location.GetBehavior<Interactable_Trigger>(triggerID) : null;
				return t != null && t.InTrigger(objectID);
			};
			callbacks.inTriggerRegex = (triggerID, regex) => {
				var t = location != null ? location.GetBehavior<Interactable_Trigger>(triggerID) : null;
				return t != null && t.InTrigger(regex);
			};
			callbacks.isAlive = loid => {
				// A missing object counts as dead; an object without an enemy, HP or hero behavior
				// counts as alive.
				if (location == null || !location.Exist(loid))
					return false;
				var b = location.GetObject(loid).behavior;
				if (b is rpg.location.Enemy) return ((rpg.location.Enemy)b).alive;
				if (b is rpg.location.HP) return ((rpg.location.HP)b).alive;
				if (b is rpg.location.Hero) return ((rpg.location.Hero)b).alive;
				return true;
			};
			callbacks.isInteracted = loid => {
				var i = location != null ? location.GetBehavior<rpg.location.Interactable>(loid) : null;
				return i != null && i.interacted;
			};
			return callbacks;
		}

		void OnDamaged(IEvent e)
		{
			var p = e.As<QHEvents.DamageParams>();
			// Remembers the latest attacker of each damaged object for OnDead; damage without an
			// attacker keeps the previous one.
			if (p != null && !string.IsNullOrEmpty(p.attacker))
				m_lastAttackers[e.receiver] = p.attacker;
		}

		// the master's side of a hit: the target's behavior takes the damage, then all learn of it and of a death
		void OnHit(IEvent e)
		{
			var p = e.As<QHEvents.HitParams>();
			if (p == null || location == null || !App.isMaster)
				return;
			var lo = location.GetObject(p.target);
			var target = lo != null ? lo.behavior as ITarget : null;
			// Hits on missing, non-target or already dead objects are dropped, so a target can't
			// die twice.
			if (target == null || !target.alive)
				return;
			// The attacker is the event's receiver; its transform, when it is on the location,
			// goes into CalculateReceivedDamage, which also reports the amount blocked.
			var attacker = location.GetObject(e.receiver);
			float blocked;
			var damage = target.CalculateReceivedDamage(p.damage, p.damageType, attacker != null ? attacker.transform : null, out blocked);
			target.OnDamage(damage, p.damageType);
			// Damaged is sent before Dead, because OnDead credits whoever OnDamaged last recorded.
			QHEvents.SendS2S_Damaged(p.target, new QHEvents.DamageParams { attacker = e.receiver, receivedDamage = damage, blockedDamage = blocked, damageType = p.damageType, pushBackImpulse = p.pushBackImpulse, targetPointID = p.targetPointID });
			if (!target.alive)
				QHEvents.SendS2S_Dead(p.target, p.damageType);
		}

		// the master's side of a heal (a potion, a healing point): the hero gets the health, all learn of it
		void OnHeal(IEvent e)
		{
			var p = e.As<QHEvents.HealParam>();
			var hero = App.isMaster && p != null ? GetHero(e.receiver) : null;
			if (hero)
				hero.Heal(p.value, p.healer);
		}

		// the master's side of a freeze: a living target is frozen for the freezer's time, all learn of it
		void OnFreeze(IEvent e)
		{
			var p = e.As<QHEvents.FreezeParams>();
			var target = p != null && location != null && App.isMaster ? location.GetBehavior<ITarget>(p.target) : null;
			if (target == null || !target.alive)
				return;
			target.OnFreeze(p.duration);
			QHEvents.S2S_SendFrozen(p.target, p.duration);
		}

		// the master's side of an item (a bomb, a torch) taken from the backpack into the hero's hands, then placed from them
		void OnTakeToHandFromBackpack(IEvent e)
		{
			var p = e.As<QHEvents.TakeToHandFromBackpackParams>();
			var hero = App.isMaster && p != null ? GetHero(e.receiver) : null;
			var slot = hero ? hero.GetBackpack(p.type).GetSlot(p.entityID) : null;
			if (slot == null || slot.empty)
				return;
			// The item ID is read before taking, since taking the last item can empty the slot.
			var itemID = slot.item.itemID;
			if (!hero.TakeFromBackpack(p.type, p.entityID, 1))
				return;
			// The item is held until OnPlaceFromHand puts it on the location.
			m_inHand[e.receiver] = itemID;
			QHEvents.SendM2A_TakenToHand(e.receiver, itemID);
		}

		void OnPlaceFromHand(IEvent e)
		{
			var p = e.As<QHEvents.PlaceFromHandParams>();
			string itemID;
			// Placing without a held item is ignored; a held item becomes a new location object at
			// the given position and rotation.
			if (p == null || !App.isMaster || !m_inHand.TryGetValue(e.receiver, out itemID))
				return;
			m_inHand.Remove(e.receiver);
			AddToLocation(GameItemManager.CreateGameItem(itemID), new Transformation(p.pos, p.rot));
		}

		// an interaction's param is the health the actor lacks (what a healing point heals)
		void OnInteract(IEvent e, bool start)
		{
			var interactable = location != null && App.isMaster ? location.GetBehavior<IInteractable>(e.asString) : null;
			if (interactable == null)
				return;
			var hero = GetHero(e.receiver);
			// An actor that isn't a hero passes 0; a hero at 80 of 100 health passes 20.
			if (start)
				interactable.Interact(e.receiver, hero ? hero.maxHealth - hero.health : 0f);
			else
				interactable.StopInteraction(e.receiver);
		}

		// the master's side of a pick: the drop goes to the hero's backpack (a quest item to the game's), leaves the location, all learn of it
		void OnPickItem(IEvent e)
		{
			var drop = location != null && App.isMaster ? location.GetBehavior<rpg.location.Drop>(e.asString) : null;
			var hero = GetHero(e.receiver);
			if (drop == null || !hero)
				return;
			// Quest items skip the backpack, so they can't fail to fit; when the backpack can't
			// take a drop, the drop stays on the location and the picker is told.
			if (IsQuestItem(drop.dropItem))
				AddQuestItem(drop.dropItem.itemID);
			else if (!hero.PutToBackpack(Hero.BackpackType.Backpack, drop.dropItem, drop.dropAmount))
			{
				QHEvents.SendM2P_PickItemFailed(e.receiver, e.asString);
				return;
			}
			location.DeleteObject(e.asString);
			QHEvents.SendM2P_ItemPicked(e.receiver, QHEvents.ItemPickedParams.Create(drop.dropItem, drop.dropAmount, drop.showPickedItem));
			QHEvents.SendM2A_ItemPicked(e.receiver, e.asString);
		}

		void OnDead(IEvent e)
		{
			string attacker;
			// Only deaths with a recorded attacker count, and that record is removed whatever
			// follows.
			if (!m_lastAttackers.TryGetValue(e.receiver, out attacker))
				return;
			m_lastAttackers.Remove(e.receiver);
			// In survival, a kill counts when the attacker is a hero and the dead object isn't
			// one; a hero with 3 kills then has 4.
			if (!currentLocationSurvival || !GetHero(attacker) || GetHero(e.receiver))
				return;
			heroScores[attacker] = GetHeroScore(attacker) + 1;
		}

		// the quests' master side: variables, experience, items given and taken in dialogs, scenes to load

		void OnSetQuestVariable(IEvent e)
		{
			var p = e.As<QHEvents.SetQuestVariableParams>();
			if (p != null)
				gameVariables.SetGlobalQuestVariable(p.variable, p.value);
		}

		void OnQuestAddExperience(IEvent e)
		{
			var id = e.As<string>();
			// The experience for the id goes to every hero, local or remote, and nothing happens
			// without experience data.
			if (experience == null || string.IsNullOrEmpty(id))
				return;
			var exp = experience.GetExperience(id);
			foreach (var hero in m_heroes)
				hero.AddExperience(exp);
		}

		void OnDialogGiveItem(IEvent e)
		{
			var p = e.As<QHEvents.DialogGiveItemParams>();
			if (p == null)
				return;
			// Quest items go to the game; other items go to the dialog's hero, and nothing happens
			// if that hero or the item is missing.
			if (IsQuestItem(p.itemID))
			{
				AddQuestItem(p.itemID);
				return;
			}
			var gi = GameItemManager.CreateGameItem(p.itemID);
			var hero = GetHero(m_dialogHeroID);
			if (gi && hero)
				hero.PutToBackpack(Hero.BackpackType.Backpack, gi, p.amount);
		}

		void OnDialogTakeItem(IEvent e)
		{
			var p = e.As<QHEvents.DialogTakeItemParams>();
			if (p == null)
				return;
			// A held quest item is removed from the game. Otherwise the first hero who has the
			// whole amount gives it all, and if no single hero has enough, nothing is taken.
			if (IsQuestItem(p.itemID) && questItems.Remove(p.itemID))
				return;
			var hero = m_heroes.FirstOrDefault(h => h.GetItemAmount(p.itemID) >= p.amount);
			if (hero)
				hero.TakeFromBackpack(Hero.BackpackType.Backpack, p.itemID, p.amount);
		}

		void OnLoadScene(IEvent e)
		{
			var sceneName = e.As<string>();
			if (string.IsNullOrEmpty(sceneName))
				return;
			// IDs starting with level_ load as game levels; others load as non-game scenes.
			if (IsLevel(sceneName))
				App.LoadLevel(sceneName);
			else
				App.LoadNonGameScene(sceneName);
		}

		// the loot's master side: a drop table rolled where the dropper was, an enemy of the spawn's level

		void OnDrop(IEvent e)
		{
			var p = e.As<QHEvents.DropParams>();
			// Each rolled item key and amount becomes its own drop object at the dropper's
			// position.
			var items = p != null && onLocation ? m_drops.Drop(p.dropID) : null;
			if (items == null)
				return;
			foreach (var item in items)
			{
				var lo = AddToLocation(GameItemManager.CreateGameItem("locobj_drop"), new Transformation(p.position, Rotation.ZERO));
				if (lo != null)
					lo.behavior.asDrop.SetDrop(GameItemManager.CreateGameItem(item.Key), item.Value);
			}
		}

		void OnSpawn(IEvent e)
		{
			var p = e.As<QHEvents.SpawnParams>();
			// The enemy is chosen from the spawn ID, the hero level sent and whether the location
			// is a dungeon, and the spawner is told the new object ID.
			var gi = p != null && onLocation ? GameItemManager.CreateGameItem(m_spawns.CalculateSpawn(p.spawnID, p.heroLevel, currentLocationDungeon)) : null;
			var lo = gi ? AddToLocation(gi, new Transformation(p.position, p.rotation)) : null;
			if (lo != null)
				QHEvents.SendM2M_Spawned(e.receiver, lo.loid);
		}

		//////////////////////////////////////////////////////////////////////////
		// level names

		public static bool IsLevel(string levelID)
		{
			// Every check below needs the level_ prefix and then looks for a substring anywhere,
			// so one ID can match several: level_road_encounter_1 is both a road level and a road
			// encounter.
			return !string.IsNullOrEmpty(levelID) && levelID.StartsWith("level_");
		}

		public static bool IsRoadLevel(string levelID)
		{
			return IsLevel(levelID) && levelID.Contains("road");
		}

		public static bool IsRoadEncounter(string levelID)
		{
			return IsLevel(levelID) && levelID.Contains("road_encounter");
		}

		public static bool IsRoadTreasure(string levelID)
		{
			return IsLevel(levelID) && levelID.Contains("road_treasure");
		}

		public static bool IsRandomLevel(string levelID)
		{
			return IsLevel(levelID) && levelID.Contains("random");
		}

		public static bool IsDungeonLevel(string levelID)
		{
			return IsLevel(levelID) && levelID.Contains("dungeon");
		}

		public static bool IsInteriorLevel(string levelID)
		{
			return IsLevel(levelID) && levelID.Contains("_interior");
		}

		public static bool IsStrangeWoodLevel(string levelID)
		{
			return IsLevel(levelID) && levelID.Contains("strange_wood");
		}

		static readonly Regex CHAPTER_REGEX = new Regex("^level_c(\\d+)_");

		// level_c2_... is chapter 2 (index 1); levels without a chapter belong to the first one
		public static int GetChapterIndex(string levelID)
		{
			if (string.IsNullOrEmpty(levelID))
				return 0;
			var m = CHAPTER_REGEX.Match(levelID);
			// Example: level_c3_swamp gives 3 - 1 = 2, level_c0_x gives 0 through the Max, and
			// level_camp doesn't match, so it gives 0.
			return m.Success ? Math.Max(0, int.Parse(m.Groups[1].Value) - 1) : 0;
		}

		public static bool IsQuestItem(string itemID)
		{
			// Quest items are recognized only by the item_quest_ prefix.
			return !string.IsNullOrEmpty(itemID) && itemID.StartsWith("item_quest_");
		}

		public static bool IsQuestItem(GameItem gameItem)
		{
			return gameItem && IsQuestItem(gameItem.itemID);
		}
	}
}
