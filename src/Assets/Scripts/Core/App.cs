/*
 * Runs the game's app layer as one static hub. Init builds every subsystem once, loads the
 * settings and the cross-save game data, and opens the main menu; after that, OnBeginFrame and
 * OnEndFrame drive input, networking, the game, the current level and its HUD each frame in a
 * fixed order. Saves are zip files in the data folder, one per index. OpenSave reads and patches
 * them, the Start methods pick or create saves and build a Game, and SaveGame writes the game and
 * each local hero to their saves. Scene changes go through LoadScene, and InitLevel and
 * UpdateLevel set up the new level on later frames.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;
using UnityEngine.SceneManagement;
using pellavel;
using pellavel.unity;
using rpg.game;
using rpg.gameitem;
using rpg.patch;
using rpg.questsystem;

using Hero = rpg.gameitem.Hero;
using Object = UnityEngine.Object;

namespace rpg
{
  public static class App
  {
    public enum AntiAlliazingMode
    {
      Off,
      X2,
      X4,
      X8
    }

    /// <summary>
    /// What the menu entry of a save shows, read from the save's info record without loading the
    /// game.
    /// </summary>
    public interface IGameSaveInfo
    {
      int heroLevel { get; }
      DateTime saveTime { get; }
      GameVersion gameVersion { get; }
      bool defaultHero { get; }
    }

    /// <summary>
    /// Stored in each save under "info"; CreateSave writes it first and SaveHero keeps it current.
    /// </summary>
    [DataContract]
    class GameSaveInfo : IGameSaveInfo
    {
      [DataMember] public int heroLevel { get; set; }
      [DataMember] public DateTime saveTime { get; set; }
      [DataMember] public GameVersion gameVersion { get; set; }
      [DataMember] public bool defaultHero { get; set; }
    }

    /// <summary>
    /// Data fetched from the server config URL (news, timed sales and a changelog text), filled in
    /// by the JSON downloader that OnBeginFrame polls.
    /// </summary>
    public class ServerConfigData
    {
      public class News
      {
        public class Item
        {
          public class Localization
          {
            public string text;
            public string url;
          }

          public Dictionary<string, Localization> localizations;
        }

        public int newsNumber;
        public bool autoOpen;
        public Item[] items;
      }

      public class Sale
      {
        public enum SaleType
        {
          FullGame,
          StrangeWood
        }

        public SaleType type;
        public DateTime start;
        public DateTime end;
        public Dictionary<string, string[]> texts;
      }

      public News news;
      public Sale[] sales;
      public string changelog;

      /// <summary>
      /// Uses UTC time, with the start inclusive and the end exclusive: a sale from hour 10 to hour
      /// 12 is current at 10 but not at 12. Null entries are skipped, and the first match wins.
      /// </summary>
      public Sale GetCurrentSale(Sale.SaleType type)
      {
        if (sales == null) return null;
        var now = DateTime.UtcNow;
        return sales.FirstOrDefault(s => s != null && s.type == type && s.start <= now && now < s.end);
      }
    }

    [DataContract]
    public class StoryCompleteData
    {
      [DataContract]
      public class Hero
      {
        [DataMember] public string hat;
        [DataMember] public string weapon;
        [DataMember] public string shield;
        [DataMember] public gameitem.Hero.Customisation customisation;
        [DataMember] public int backpackUpgradeIndex;
      }

      [DataMember] public bool princessSaved;
      [DataMember] public Hero[] heroes;

      /// <summary>
      /// Built by SaveGame once the story is complete. An empty hat, weapon or shield slot is
      /// stored as null, and princessSaved comes from the global quest variable princess_protected.
      /// </summary>
      public static StoryCompleteData Create(Game game)
      {
        var data = new StoryCompleteData();
        data.princessSaved = game.gameVariables.GetGlobalQuestVariable_Bool("princess_protected");
        data.heroes = game.heroes.Select(h => new Hero {
          hat = h.hat ? h.hat.itemID : null,
          weapon = h.weapon ? h.weapon.itemID : null,
          shield = h.shield ? h.shield.itemID : null,
          customisation = h.customisation,
          backpackUpgradeIndex = h.backpackGameItem.upgradeIndex
        }).ToArray();
        return data;
      }
    }

    // what the player has done across all the saves
    [DataContract]
    public class GameData
    {
      [DataMember] List<string> gameEvents = new List<string>();
      [DataMember] public int rateUsPromptCount { get; private set; }
      [DataMember] public StoryCompleteData storyComplete { get; set; }

      public void SetGameEvent(string eventID)
      {
        // Creates the list on first use when it is null, and never adds an id that is already
        // there.
        if (gameEvents == null) gameEvents = new List<string>();
        if (!gameEvents.Contains(eventID)) gameEvents.Add(eventID);
      }

      public bool IsGameEventPassed(string eventID)
      {
        return gameEvents != null && gameEvents.Contains(eventID);
      }

      public void OnRateUsPrompt()
      {
        // The new count is written to the game data file at once, not at the next settings save.
        ++rateUsPromptCount;
        ForceSaveGameData();
      }
    }

    // typed data over a provider of strings (the save's zip)
    class SerializedDataProvider : IDataProvider
    {
      readonly IDataProviderExt m_data;
      readonly IDataSerializer<string> m_serializer;

      public SerializedDataProvider(IDataProviderExt data, IDataSerializer<string> serializer)
      {
        m_data = data;
        m_serializer = serializer;
      }

      public SerializedDataProvider GetSubprovider(string path)
      {
        return new SerializedDataProvider(m_data.GetSubprovider(path), m_serializer);
      }

      public bool Exist(string id)
      {
        return m_data.Exist(id);
      }

      public T Load<T>(string id)
      {
        var s = m_data.Load<string>(id);
        // A string comes back as stored, without parsing; any other type is deserialized, and a
        // missing or empty entry gives the type's default.
        if (typeof(T) == typeof(string)) return (T)(object)s;
        return string.IsNullOrEmpty(s) ? default(T) : m_serializer.Deserialize<T>(s);
      }

      public void Save<T>(string id, T data)
      {
        // Strings are stored as they are, so Load<string> returns exactly what Save<string> wrote.
        m_data.Save(id, data is string ? (string)(object)data : m_serializer.Serialize(data));
      }

      public void Delete(string id)
      {
        m_data.Delete(id);
      }
    }

    // vibration patterns for the gamepads, kept as binary assets
    class VibrationDataProvider : GameInput.IDataProvider
    {
      public byte[] GetVibrationData(string vibrationID)
      {
        // Looks the asset up by vibration id under Core/Vibrations/; a missing asset gives null.
        var ta = ResourceHelper.Load<TextAsset>(VIBRATIONS_PATH + vibrationID, true);
        return ta ? ta.bytes : null;
      }
    }

    /// <summary>
    /// An opened save file. The zip holds everything, and the providers are views onto that same
    /// zip, so a change made through any of them is in the bytes that WriteSave later takes from
    /// zip.Save().
    /// </summary>
    class Save
    {
      public int index;
      public DataProvider_Zip zip;
      public SerializedDataProvider data;
      public SerializedDataProvider locations;
      public SerializedDataProvider quests;
      public SerializedDataProvider custom;
      public GameSaveInfo info;

      public Save(int index, byte[] bytes)
      {
        this.index = index;
        // bytes is null when the save is only being created.
        zip = new DataProvider_Zip(bytes, SAVE_PASSWORD);
        data = new SerializedDataProvider(zip, m_serializer);
        // Location states and quest states share the zip's locations folder and differ by suffix:
        // an id such as forest is kept as forest.locationstate and as forest.queststate.
        locations = new SerializedDataProvider(zip.GetSubprovider("locations", p => p + ".locationstate"), m_serializer);
        quests = new SerializedDataProvider(zip.GetSubprovider("locations", p => p + ".queststate"), m_serializer);
        // Per-save custom data shares the main provider, so its names must not clash with game,
        // hero or info.
        custom = data;
        // A missing or unreadable info record leaves info null, and OpenSave treats that save as
        // damaged.
        info = data.Load<GameSaveInfo>("info");
      }
    }

    /// <summary>
    /// Save indices run from 0 to 99; -1 marks a save that is never written to disk.
    /// </summary>
    public const int MAX_SAVES = 100;
    const string SAVE_PASSWORD = null;
    const string SETTINGS_FILE = "settings";
    const string GAME_DATA_FILE = "game_data";
    const string FIRST_LOCATION = "level_tutorial_v2";
    const string CHANGELOG_PATH = "Core/Changelog";
    const string VIBRATIONS_PATH = "Core/Vibrations/";

    /// <summary>
    /// Maps region language codes, those that GetSystemLanguage returns among them, to the short
    /// codes handed to Localization.Init.
    /// </summary>
    static readonly Dictionary<string, string> LANGUAGE_MAPPING = new Dictionary<string, string> {
      { "en-US", "en" }, { "en-GB", "en" }, { "ru-RU", "ru" }, { "de-DE", "de" }, { "fr-FR", "fr" },
      { "es-ES", "es" }, { "it-IT", "it" }, { "pt-BR", "pt" }, { "pl-PL", "pl" }, { "zh-CN", "zh" },
    };

    static readonly DataSerializer_Json m_serializer = new DataSerializer_Json();
    static bool m_initialized;
    static Save m_save;
    /// <summary>
    /// Maps each hero's instance id to the save index that hero is written to; with -1, the hero
    /// reaches no file.
    /// </summary>
    static readonly Dictionary<string, int> m_heroSaves = new Dictionary<string, int>();
    static ExperienceData m_experience;

    public static Game game { get; private set; }
    public static Settings settings { get; private set; }
    public static GameData gameData { get; private set; }
    public static GameVersion gameVersion { get; private set; }
    public static PUNServer server { get; private set; }
    public static Coop coop { get; private set; }
    public static Social social { get; private set; }
    public static Aliases aliases { get; private set; }
    public static DataReader<string> dataReader { get; private set; }
    public static Hero.SkillsData heroSkills { get; private set; }
    public static ServerConfigData serverConfigData { get; private set; }
    static JsonObjectDownloader<ServerConfigData> m_serverConfigDownloader;
    public static string serverChangelog { get { return serverConfigData != null ? serverConfigData.changelog : null; } }

    public static bool isSingle { get { return game != null && game.gameMode == GameMode.Single; } }
    public static bool isCouch { get { return game != null && game.gameMode == GameMode.Couch; } }
    public static bool isCoop { get { return game != null && game.gameMode == GameMode.Coop; } }
    /// <summary>
    /// Outside a co-op game every machine counts as master; in co-op the server decides.
    /// </summary>
    public static bool isMaster { get { return !isCoop || server.isMaster; } }
    /// <summary>
    /// A co-op game with a single player is not multiplayer.
    /// </summary>
    public static bool isMultiplayer { get { return isCoop && coop != null && coop.playerCount > 1; } }
    public static bool isTouchMode { get { return Application.isMobilePlatform; } }
    public static bool giveUs5Stars { get { return Platform.ios; } }
    public static bool isStrangeWoodBought { get; private set; }
    public static bool autoAttack { get { return settings.game.autoAttack; } }
    public static bool lockHeroControl { get; set; }

    // the UI state that the HUD keeps; heroes and gameplay read it from here
    public static OnUIType onUI
    {
      get
      {
        // The scene is searched each time this is read; without a HUD the answer is None.
        var hud = Object.FindObjectOfType<ui.HUD>();
        return hud ? hud.onUI : OnUIType.None;
      }
    }

    //////////////////////////////////////////////////////////////////////////
    // start

    public static void Init()
    {
      // Main lives as long as the app; without it (a new start in the same process) the app starts anew
      if (m_initialized && Main.loaded)
        return;
      m_initialized = true;

      new GameObject("@main").AddComponent<Main>();

      QHLogger.Init();
      // Built from Application.version; the server's network version and the info of new saves
      // both come from it.
      gameVersion = new GameVersion(Application.version);

      // A missing or unreadable file gives null here, and defaults are used instead.
      settings = LoadCustomData<Settings>(SETTINGS_FILE) ?? new Settings();
      gameData = LoadCustomData<GameData>(GAME_DATA_FILE) ?? new GameData();

      Plugins.Init();
      GlobalParams.Init();
      Layers.Init();
      Shaders.Init();
      NavMeshAreas.Init();
      NavMeshHelpers.Init();
      LoadBalancing.Init();

      // Game data assets are read with the same JSON serializer as the saves, from paths in
      // GlobalParams, which is initialized above.
      dataReader = new DataReader<string>(new AssetDataReader(string.Empty), m_serializer);
      aliases = dataReader.Load<Aliases>(GlobalParams.ALIASES_PATH) ?? new Aliases();
      m_experience = dataReader.Load<ExperienceData>(GlobalParams.EXPERIENCE_PATH);
      heroSkills = dataReader.Load<Hero.SkillsData>(GlobalParams.HERO_SKILLS_PATH);

      // An empty language setting is filled in from the system language, and it is kept by the
      // next settings save.
      if (string.IsNullOrEmpty(settings.language))
        settings.language = GetSystemLanguage();
      Localization.Init(settings.language, LANGUAGE_MAPPING, null);

      GameParamManager.Init();
      GameItemManager.Init(UniqueIDGenerator.GenerateID);
      Shop.Init();

      GameInput.Init(new VibrationDataProvider());
      // The input state kept in the settings is applied once GameInput has been set up.
      GameInput.Reinit(settings.input);

      // Sound and music start only when the global parameters asset exists, because the mixer
      // comes from it.
      if (GlobalParams.instance)
      {
        Sound.Init(GlobalParams.sound.mixer);
        MusicManager.Init(Sound.musicGroup);
        Sound.soundVolume = settings.soundVolume;
        Sound.musicVolume = settings.musicVolume;
      }
      STAT.Init();
      STAT.InitEvents();
      RichPresence.Init();
      pellavel.ads.AdManager.Init();

      server = new GameObject("@server").AddComponent<PUNServer>();
      server.Init(gameVersion.networkVersion);
      QHEvents.sendEvent = server.SendGameEvent;
      // Runs after Localization.Init because an unset player name falls back to the localized hero
      // name.
      server.SetPlayerName(string.IsNullOrEmpty(settings.playerName) ? Localization.heroName : settings.playerName);

      social = new Social();
      social.Init(null, settings.social, error => {
        if (error != null) LOG.Log("social: ", error);
      });
      social.InitEvents();

      // Reports each finished scene load to QHLogger, matching the StartLoadScene call in
      // LoadScene.
      SceneManager.sceneLoaded += (scene, mode) => QHLogger.SceneLoadingComplete(scene.name);
      // OnBeginFrame polls this downloader each frame until its Update reports that it has
      // finished.
      m_serverConfigDownloader = new JsonObjectDownloader<ServerConfigData>(settings.serverConfigUrl);

      ApplyGraphicsSettings();
      LOG.Log("App initialized");
      LoadMainMenu();
    }

    public static void OnBeginFrame()
    {
      // Game time advances even before Init, so timers based on it keep counting.
      GameTime.Update();
      if (!m_initialized)
        return;
      // The steps run in a fixed order: thread helpers and input, then network events, co-op and
      // server, game events and the game itself, then the level with its gameplay and HUD, then
      // the remaining managers. Each step sees what the earlier ones changed this frame.
      ThreadHelper.Run();
      GameInput.Update();
      server.ProcessEvents();
      if (coop != null)
        coop.ManualUpdate();
      server.ManualUpdate();
      GameEvents.SendAllEvents();
      if (game != null)
        game.Update(GameTime.gameDeltaTime);
      // While the game is on a location and no level is set up, InitLevel looks for one, every
      // frame until it finds it. StopLevel clears m_level, so this runs again after each scene
      // change.
      if (game != null && game.onLocation && !m_level)
        InitLevel();
      UpdateLevel();
      LoadBalancing.Update();
      gameobject.EnemyPriorityManager.Update();
      AnimatorState.Update();
      MusicManager.Update(GameTime.realDeltaTime);
      RichPresence.Update();
      social.Update();
      // Once the server config has arrived it is kept and the downloader is disposed, which ends
      // this check.
      if (m_serverConfigDownloader != null && m_serverConfigDownloader.Update())
      {
        serverConfigData = m_serverConfigDownloader.GetObject();
        m_serverConfigDownloader.Dispose();
        m_serverConfigDownloader = null;
      }
    }

    public static void OnEndFrame()
    {
      if (!m_initialized)
        return;
      // Events raised during the frame are delivered before the server sends its outgoing events,
      // and dead subscribers are dropped last.
      GameEvents.SendAllEvents();
      server.SendEvents();
      GameEvents.RemoveDeadSubscribers();
    }

    public static void OnApplicationPause(bool pause)
    {
      // Only going into pause saves; resuming does nothing.
      if (!pause || !m_initialized)
        return;
      UpdateSettings();
      SaveSettings();
    }

    public static void OnApplicationQuit()
    {
      if (!m_initialized)
        return;
      // The settings are refreshed from the live systems before they are written, and the social
      // data is flushed after.
      UpdateSettings();
      SaveSettings();
      social.Flush();
    }

    public static void Error(string message)
    {
      LOG.Error(message);
    }

    //////////////////////////////////////////////////////////////////////////
    // settings

    public static void UpdateSettings()
    {
      // Copies the live state of each system into settings. SaveSettings writes what is there, so
      // call this first when the live values should be kept.
      settings.language = Localization.currentLanguage;
      settings.input = GameInput.GetState();
      settings.social = social.GetState();
      settings.soundVolume = Sound.soundVolume;
      settings.musicVolume = Sound.musicVolume;
    }

    public static void SaveSettings()
    {
      // Also writes the game data file.
      SaveCustomData(SETTINGS_FILE, settings);
      ForceSaveGameData();
    }

    public static void SetLanguage(string languageCode)
    {
      // The new language takes effect at once and is saved at once.
      settings.language = languageCode;
      Localization.Init(languageCode, LANGUAGE_MAPPING, null);
      SaveSettings();
    }

    public static void SetResolution(int index)
    {
      var resolutions = settings.graphics.availableResolutions;
      // An index out of range is ignored. A valid one is only stored; ApplyGraphicsSettings is
      // what applies the graphics settings.
      if (index < 0 || index >= resolutions.Length)
        return;
      settings.graphics.resolutionIndex = index;
    }

    public static void ApplyGraphicsSettings()
    {
      settings.graphics.Apply();
    }

    static string GetSystemLanguage()
    {
      // Any system language not listed, Traditional Chinese among them, falls back to en-US.
      switch (Application.systemLanguage)
      {
        case SystemLanguage.Russian: return "ru-RU";
        case SystemLanguage.German: return "de-DE";
        case SystemLanguage.French: return "fr-FR";
        case SystemLanguage.Spanish: return "es-ES";
        case SystemLanguage.Italian: return "it-IT";
        case SystemLanguage.Portuguese: return "pt-BR";
        case SystemLanguage.Polish: return "pl-PL";
        case SystemLanguage.Chinese:
        case SystemLanguage.ChineseSimplified: return "zh-CN";
        default: return "en-US";
      }
    }

    //////////////////////////////////////////////////////////////////////////
    // data kept outside the saves

    public static void SaveCustomData<T>(string name, T data)
    {
      try
      {
        // Writes name.json in the data folder, so settings become settings.json; a failure is
        // logged, not thrown.
        File.WriteAllText(GetDataPath(name + ".json"), Serializer.Serialize(data));
      }
      catch (Exception e)
      {
        LOG.Exception("SaveCustomData " + name, e);
      }
    }

    public static T LoadCustomData<T>(string name)
    {
      var path = GetDataPath(name + ".json");
      // A missing file and an unreadable one both give default, which the callers replace with a
      // new object.
      if (!File.Exists(path))
        return default(T);
      try
      {
        return Serializer.Deserialize<T>(File.ReadAllText(path));
      }
      catch (Exception e)
      {
        LOG.Exception("LoadCustomData " + name, e);
        return default(T);
      }
    }

    public static void ForceSaveGameData()
    {
      SaveCustomData(GAME_DATA_FILE, gameData);
    }

    public static StoryCompleteData GetStoryCompleteData()
    {
      return gameData.storyComplete;
    }

    public static string LoadChangelog()
    {
      var ta = Resources.Load<TextAsset>(CHANGELOG_PATH);
      // Gives an empty string, not null, when the asset is missing.
      return ta ? ta.text : "";
    }

    public static void PurchaseStrangeWood()
    {
      // no store in this build: the level stays unbought
      LOG.Log("PurchaseStrangeWood: store is not available");
    }

    static string GetDataPath(string file)
    {
      // Creates the data folder on every call, so the first write also works when the folder
      // doesn't exist yet.
      Directory.CreateDirectory(Application.persistentDataPath);
      return Path.Combine(Application.persistentDataPath, file);
    }

    //////////////////////////////////////////////////////////////////////////
    // saves

    static string GetSavePath(int index)
    {
      // Save n is the file saven.zip, such as save3.zip.
      return GetDataPath("save" + index + ".zip");
    }

    // a save that can't be read (no info) is not there for the menu
    public static bool HasSave(int index)
    {
      // Opening reads the whole file and may patch and rewrite an old save.
      return OpenSave(index) != null;
    }

    public static bool HasGameSave(int index)
    {
      var save = OpenSave(index);
      // A save can hold a hero without a game, as SaveGame and SaveCoop write for the heroes of
      // other players.
      return save != null && save.data.Exist("game");
    }

    public static IGameSaveInfo GetSaveInfo(int index)
    {
      var save = OpenSave(index);
      return save != null ? save.info : null;
    }

    public static Hero LoadHeroFromSave(int index)
    {
      var save = OpenSave(index);
      return save != null ? LoadHero(save.data, "hero") : null;
    }

    public static void DeleteSave(int index)
    {
      if (index < 0 || !File.Exists(GetSavePath(index)))
        return;
      File.Delete(GetSavePath(index));
      // Dropping the current save stops a later OpenSave from returning the deleted save from
      // memory.
      if (m_save != null && m_save.index == index)
        m_save = null;
    }

    public static byte[] GetSaveData()
    {
      return m_save != null ? m_save.zip.Save() : null;
    }

    public static void CurrentSave_SaveCustomData<T>(string name, T data)
    {
      // Changes only the save in memory; the change reaches the file with the next WriteSave.
      if (m_save != null)
        m_save.custom.Save(name, data);
    }

    public static T CurrentSave_LoadCustomData<T>(string name)
    {
      return m_save != null ? m_save.custom.Load<T>(name) : default(T);
    }

    public static string LoadLocationState(string locationID)
    {
      // Returns the state as stored text, or null when there is no current save.
      return m_save != null ? m_save.locations.Load<string>(locationID) : null;
    }

    public static QuestSystem LoadQuestSystem(string questID)
    {
      return dataReader.Load<QuestSystem>(Game.QUESTS_PATH + questID);
    }

    // reads a save file; an old save is brought up to date; a damaged one (no info) is refused
    static Save OpenSave(int index)
    {
      // Only the current save is kept in memory; any other index is read from its file again on
      // every call.
      if (m_save != null && m_save.index == index)
        return m_save;
      if (index < 0 || !File.Exists(GetSavePath(index)))
        return null;
      byte[] bytes;
      try
      {
        bytes = File.ReadAllBytes(GetSavePath(index));
      }
      catch (Exception e)
      {
        LOG.Exception("OpenSave " + index, e);
        return null;
      }
      var save = new Save(index, bytes);
      if (save.info == null)
      {
        LOG.Error("save ", index, " is damaged");
        return null;
      }
      // An old save is patched in place. Quest definitions come from the game's assets and the
      // quest states from the save. After each patch is applied, its version is recorded in info
      // and the file is rewritten, so the file holds the newest version patched.
      if (SavePatcher.IsPatchNeeded(save.info.gameVersion))
      {
        SavePatcher.PatchSave(new Params {
          gameVersion = save.info.gameVersion,
          saveProvider = save.data,
          locationStateProvider = save.locations,
          questProvider = new DataReader<string>(new AssetDataReader(Game.QUESTS_PATH), m_serializer),
          questStateProvider = save.quests,
          onPatchApplied = v => {
            LOG.Log("save ", index, " patched to ", v.fullVersion);
            save.info.gameVersion = v;
            save.data.Save("info", save.info);
            WriteSave(save);
          }
        });
      }
      return save;
    }

    static Save CreateSave(int index)
    {
      // A new save exists only in memory until WriteSave; its info describes a level 1 default
      // hero of the current version.
      var save = new Save(index, null);
      save.info = new GameSaveInfo { heroLevel = 1, saveTime = DateTime.UtcNow, gameVersion = gameVersion, defaultHero = true };
      save.data.Save("info", save.info);
      return save;
    }

    static void WriteSave(Save save)
    {
      // Saves with index -1, as for survival games and a co-op client's copy of the game, are
      // never written.
      if (save.index < 0)
        return;
      try
      {
        File.WriteAllBytes(GetSavePath(save.index), save.zip.Save());
      }
      catch (Exception e)
      {
        LOG.Exception("WriteSave " + save.index, e);
      }
    }

    static int GetFreeSaveIndex(params int[] taken)
    {
      // Opens each save in turn, so the indices of readable saves are skipped; taken holds indices
      // already handed out but not yet on disk. With saves 0 and 1 present and taken {2}, the
      // result is 3; with every index used, it is -1.
      for (int i = 0; i < MAX_SAVES; ++i)
        if (!HasSave(i) && !taken.Contains(i))
          return i;
      return -1;
    }

    static Hero LoadHero(IDataReader data, string id)
    {
      var hero = data.Load<Hero>(id);
      // Hero skills are attached after loading, when Init found the skills data.
      if (hero && heroSkills != null)
        hero.InitHero(heroSkills);
      return hero;
    }

    static void SaveHero(Save save, Hero hero)
    {
      // Updates the menu info together with the hero; a hero saved this way no longer counts as
      // the default one.
      save.data.Save("hero", hero);
      save.info.heroLevel = hero.level;
      save.info.saveTime = DateTime.UtcNow;
      save.info.gameVersion = gameVersion;
      save.info.defaultHero = false;
      save.data.Save("info", save.info);
    }

    public static void SaveGame()
    {
      if (game == null || m_save == null)
        return;
      // A co-op client saves through SaveCoop instead.
      if (!isMaster)
      {
        SaveCoop();
        return;
      }
      game.SaveCurrentLocation();
      m_save.data.Save("game", game);
      // Each local hero goes to the save it came from. A hero with no recorded index, or with the
      // current save's index, is stored in the current save; any other is opened (or created) and
      // written to its own file. In a couch game in save 3 with heroes from saves 3 and 7, the
      // save 7 hero goes to save7.zip and the other into the current save.
      foreach (var hero in game.localHeroes)
      {
        int index;
        if (!m_heroSaves.TryGetValue(hero.instanceID, out index) || index == m_save.index)
        {
          SaveHero(m_save, hero);
          continue;
        }
        var heroSave = OpenSave(index) ?? CreateSave(index);
        SaveHero(heroSave, hero);
        WriteSave(heroSave);
      }
      // The current save is written after the heroes, holding the game and its own hero.
      WriteSave(m_save);

      // Every save made after the story is complete updates the cross-save record of how the story
      // ended.
      if (game.storyComplete)
      {
        gameData.storyComplete = StoryCompleteData.Create(game);
        ForceSaveGameData();
      }
    }

    // a coop client keeps only its hero, in the save it came with
    public static void SaveCoop()
    {
      if (game == null || !game.firstHero)
        return;
      int index;
      // A hero with no recorded save, or with index -1, is not saved.
      if (!m_heroSaves.TryGetValue(game.firstHeroID, out index) || index < 0)
        return;
      var save = OpenSave(index) ?? CreateSave(index);
      SaveHero(save, game.firstHero);
      WriteSave(save);
    }

    //////////////////////////////////////////////////////////////////////////
    // games

    // the save of a single or co-op game (a new one when there is none) and its hero
    static Hero OpenHero(int saveIndex, Hero.Customisation? customisation, out Save save)
    {
      // With index -1, or a save that can't be opened, a new save is made at that index, or at the
      // first free one for -1. A save without a hero gets a new hero, and a given customisation
      // replaces the loaded one.
      save = saveIndex != -1 ? OpenSave(saveIndex) : null;
      if (save == null)
        save = CreateSave(saveIndex != -1 ? saveIndex : GetFreeSaveIndex());
      var hero = LoadHero(save.data, "hero") ?? GameHelpers.CreateHero();
      if (customisation.HasValue)
        hero.SetCustomisation(customisation.Value);
      return hero;
    }

    public static void StartSingle(int saveIndex, GameDifficulty difficulty, Hero.Customisation? customisation)
    {
      Save save;
      var hero = OpenHero(saveIndex, customisation, out save);
      // A save without a stored game starts a new one, and a difficulty of None becomes Normal.
      var g = save.data.Load<Game>("game") ?? new Game(GameMode.Single, NormalizeDifficulty(difficulty), false);
      StartGame(g, GameMode.Single, save, new[] { hero }, new[] { save.index });
      // The save is written at once, so a new game shows in the menu before its first level loads.
      SaveGame();
      LoadFirstLevel();
    }

    public static void StartCouch(int saveIndex, Tuple<int, IInputActions, Hero.Customisation?>[] players, GameDifficulty difficulty = GameDifficulty.None)
    {
      var heroes = new List<Hero>();
      var heroSaves = new List<int>();
      // Each player brings a hero from their own save, or a new hero. A player without a save gets
      // a free index that skips the ones already handed to earlier players: with saves 0 and 1 on
      // disk and two players without saves, they get 2 and 3.
      foreach (var p in players)
      {
        var heroSave = p.Item1 != -1 ? OpenSave(p.Item1) : null;
        var hero = heroSave != null ? LoadHero(heroSave.data, "hero") : null;
        if (!hero)
          hero = GameHelpers.CreateHero();
        if (p.Item3.HasValue)
          hero.SetCustomisation(p.Item3.Value);
        heroes.Add(hero);
        heroSaves.Add(heroSave != null ? heroSave.index : GetFreeSaveIndex(heroSaves.ToArray()));
      }
      // a new couch game has its own save: the first player's while that holds no game, else a free one
      var save = saveIndex != -1 ? OpenSave(saveIndex) : null;
      if (save == null)
        save = !HasGameSave(heroSaves[0]) ? OpenSave(heroSaves[0]) ?? CreateSave(heroSaves[0]) : CreateSave(GetFreeSaveIndex(heroSaves.ToArray()));
      var g = save.data.Load<Game>("game") ?? new Game(GameMode.Couch, NormalizeDifficulty(difficulty), false);
      // Input is reset to the players' actions, in player order.
      GameInput.ResetInput(players.Select(p => p.Item2).ToArray());
      StartGame(g, GameMode.Couch, save, heroes.ToArray(), heroSaves.ToArray());
      STAT.OnCouchGameStarted(heroes.Count);
      SaveGame();
      LoadFirstLevel();
    }

    public static void StartSurvival(string levelID, Tuple<int, IInputActions, Hero.Customisation?>[] players, Hero.Customisation? customisation = null)
    {
      var heroes = new List<Hero>();
      // Survival leaves the saves alone: every hero is new, the save has index -1 and each hero
      // maps to -1, so SaveGame writes nothing to disk. Without a players list, the game is single
      // player.
      if (players == null)
      {
        var hero = GameHelpers.CreateHero(true, true);
        if (customisation.HasValue) hero.SetCustomisation(customisation.Value);
        heroes.Add(hero);
      }
      else
      {
        foreach (var p in players)
        {
          var hero = GameHelpers.CreateHero(true, true);
          if (p.Item3.HasValue) hero.SetCustomisation(p.Item3.Value);
          heroes.Add(hero);
        }
        GameInput.ResetInput(players.Select(p => p.Item2).ToArray());
      }
      var mode = players == null ? GameMode.Single : GameMode.Couch;
      var g = new Game(mode, GameDifficulty.Normal, true);
      StartGame(g, mode, CreateSave(-1), heroes.ToArray(), heroes.Select(h => -1).ToArray());
      LoadLevel(levelID);
    }

    public static bool StartCoop(int saveIndex, Hero.Customisation? customisation, GameDifficulty difficulty)
    {
      // Fails when the server reports that it is not in a game.
      if (!server.inGame)
        return false;
      Save save;
      var hero = OpenHero(saveIndex, customisation, out save);

      coop = new Coop();
      if (server.isMaster)
      {
        var g = save.data.Load<Game>("game") ?? new Game(GameMode.Coop, NormalizeDifficulty(difficulty), false);
        StartGame(g, GameMode.Coop, save, new[] { hero }, new[] { save.index });
        coop.Init(server, hero);
        STAT.OnCreatedCoopGame();
        SaveGame();
        LoadFirstLevel();
      }
      else
      {
        // the master sends the game (Coop_LoadGame), then the level to load
        m_heroSaves.Clear();
        // Records the hero's save index now, so that Coop_LoadGame, which gets only the hero's
        // data, can find it again.
        m_heroSaves[hero.instanceID] = save.index;
        coop.Init(server, hero);
      }
      return true;
    }

    public static void Coop_LoadGame(string hero, string gameState, Transformation transform, string[] otherHeroes)
    {
      var h = Serializer.Deserialize<Hero>(hero);
      var g = Serializer.Deserialize<Game>(gameState);
      if (!h || g == null)
      {
        LOG.Error("Coop_LoadGame: bad game data");
        return;
      }
      int index;
      // The index is read before StartGame clears m_heroSaves and is put back just after. A hero
      // without one gets -1, and SaveCoop doesn't save it.
      if (!m_heroSaves.TryGetValue(h.instanceID, out index))
        index = -1;
      // the master's game lives only while it is played: the client's save keeps its hero
      StartGame(g, GameMode.Coop, CreateSave(-1), new Hero[0], new int[0]);
      m_heroSaves[h.instanceID] = index;
      // Only this client's own hero is local and placed at the sent transform; the others are
      // added as remote heroes, and any that can't be read are skipped.
      game.AddHero(h, true, transform);
      foreach (var oh in otherHeroes)
      {
        var other = Serializer.Deserialize<Hero>(oh);
        if (!other) continue;
        game.AddHero(other, false);
      }
      STAT.OnJoinedCoopGame(game.heroCount);
    }

    public static bool Coop_LoadLevel(string locationID, string enterID, string state)
    {
      if (game == null)
        return false;
      // Unlike LoadLevel, this works without being master and enters the location with the
      // received state; the scene loads only if entering succeeds.
      if (!game.EnterLocation(locationID, enterID, state))
        return false;
      STAT.OnLocationEntered();
      LoadScene(locationID);
      return true;
    }

    static void StartGame(Game g, GameMode mode, Save save, Hero[] heroes, int[] heroSaves)
    {
      // A running game is destroyed first, and all hero save links are cleared, so any a caller
      // needs must be read before this call.
      if (game != null)
        game.Destroy();
      m_save = save;
      m_heroSaves.Clear();
      // Every mode except co-op plays on an offline server game.
      if (mode != GameMode.Coop)
        server.CreateGameOffline();
      g.Init(mode, save.locations, save.quests, m_experience);
      game = g;
      // heroSaves must be as long as heroes: entry i is the save index of hero i.
      for (int i = 0; i < heroes.Length; ++i)
      {
        game.AddHero(heroes[i], true);
        m_heroSaves[heroes[i].instanceID] = heroSaves[i];
      }
    }

    static GameDifficulty NormalizeDifficulty(GameDifficulty difficulty)
    {
      return difficulty == GameDifficulty.None ? GameDifficulty.Normal : difficulty;
    }

    static void LoadFirstLevel()
    {
      // A stored game resumes at its saved location and entry; a new game starts in the tutorial.
      if (!string.IsNullOrEmpty(game.currentLocationID))
        LoadLevel(game.currentLocationID, game.currentEnterID);
      else
        LoadLevel(FIRST_LOCATION);
    }

    public static void ReinitServer()
    {
      if (coop != null)
      {
        coop.Destroy();
        coop = null;
      }
      // the menu's co-op paths disconnect before they connect: a single game plays on the offline server
      server.Disconnect(() => server.ConnectOffline());
    }

    //////////////////////////////////////////////////////////////////////////
    // scenes

    public static void LoadLevel(string locationID, string enterID = null)
    {
      if (game == null || string.IsNullOrEmpty(locationID))
        return;
      // Only the master changes levels; clients follow through Coop_LoadLevel.
      if (!isMaster)
        return;
      // The current location is left before co-op clients hear of the new level. If entering the
      // new location fails, the game stays out of any location and no scene loads.
      game.LeaveLocation();
      if (coop != null)
        coop.OnLoadLevel(locationID, enterID);
      if (!game.EnterLocation(locationID, enterID))
        return;
      STAT.OnLocationEntered();
      LoadScene(locationID);
    }

    public static void LoadMap()
    {
      LoadLevel(Game.MAP_LOCATION);
    }

    public static void LoadCamp(bool resurrect = true)
    {
      LoadHub(Game.CAMP_LOCATION, resurrect);
    }

    public static void LoadTavern(bool resurrect = true)
    {
      LoadHub(Game.TAVERN_LOCATION, resurrect);
    }

    public static void LoadSwamp(bool resurrect = true)
    {
      LoadHub(Game.SWAMP_LOCATION, resurrect);
    }

    public static void LoadTutorial()
    {
      LoadLevel(FIRST_LOCATION);
    }

    static void LoadHub(string locationID, bool resurrect)
    {
      if (game == null)
        return;
      // Every hero is resurrected, working over a copy of the list, before the hub loads.
      if (resurrect)
        game.heroes.ToList().ForEach(h => game.ResurrectHero(h.instanceID));
      LoadLevel(locationID);
    }

    public static void LoadMainMenu()
    {
      // The level is stopped and the game destroyed before the scene changes, so nothing of the
      // old game runs on the menu; a co-op session returns to the offline server.
      StopLevel();
      if (game != null)
      {
        game.Destroy();
        game = null;
      }
      if (coop != null)
        ReinitServer();
      m_save = null;
      m_heroSaves.Clear();
      LoadScene(GlobalParams.mainMenuSceneName);
    }

    public static void LoadChooseUser()
    {
      LoadNonGameScene(GlobalParams.chooseUserSceneName);
    }

    public static void LoadNonGameScene(string sceneName)
    {
      if (coop != null)
        coop.OnLoadScene(sceneName);
      // The game is left but kept, unlike with LoadMainMenu, so play can go back to a location
      // later.
      if (game != null)
        game.LeaveLocation();
      StopLevel();
      LoadScene(sceneName);
    }

    // the level, its objects, its HUD and gameplay are gone with its scene: none of them ticks on without the game
    static void StopLevel()
    {
      var level = m_level as LevelBase;
      if (level)
      {
        level.enabled = false;
        level.runtimeObjectsRoot.gameObject.SetActive(false);
      }
      // Clearing m_level lets OnBeginFrame set up the next level once the game is on a location
      // again.
      m_level = null;
      m_gameplay = null;
      m_hud = null;
      m_map = null;
    }

    // the scene's level (its object was the editor's) starts once the scene is there;
    // a location's quests, gameplay and HUD once its level is ready (its objects connected), the world map's at once
    static SceneEditorLoader m_level;
    static bool m_levelStarted;
    static Gameplay m_gameplay;
    static ui.HUD m_hud;
    static ui.Map m_map;
    static ui.Loading m_loading;

    static void InitLevel()
    {
      // Finds the level in the loaded scene; while there is none, OnBeginFrame calls this again
      // next frame.
      m_level = Object.FindObjectOfType<SceneEditorLoader>();
      m_levelStarted = false;
      var level = m_level as LevelBase;
      if (level)
        level.Init();
      var mapLevel = m_level as Level_Map;
      // The world map needs no waiting: quests start, the game is saved, the loading screen goes
      // and the map UI opens at once, and co-op is told that the location is loaded and ready.
      if (mapLevel)
      {
        mapLevel.Init();
        game.StartQuests();
        SaveGame();
        ObjectHelper.Destroy(m_loading);
        m_map = ObjectCreator.CreateMap();
        if (m_map)
          m_map.Init(mapLevel);
        if (coop != null)
        {
          coop.OnLocationLoaded();
          coop.OnReadyToPlay();
        }
      }
    }

    static void UpdateLevel()
    {
      var level = m_level as LevelBase;
      // A location level starts once, on the first frame it reports ready; m_levelStarted keeps it
      // from starting again until InitLevel resets it.
      if (level && level.ready && !m_levelStarted)
      {
        m_levelStarted = true;
        game.StartQuests();
        ObjectHelper.Destroy(m_loading);
        if (coop != null)
          coop.OnLocationLoaded();
        m_gameplay = ObjectCreator.CreateGameplay();
        m_hud = ObjectCreator.CreateHUD();
        // Gameplay is set up before the HUD, because the HUD takes the gameplay it shows.
        if (m_gameplay)
          m_gameplay.Init(level, ObjectCreator.CreateWorldCanvas());
        if (m_hud)
          m_hud.Init(m_gameplay, level);
        // Only the master spawns the level's objects.
        if (isMaster)
          level.Spawn();
        SaveGame(); // the location entered is kept once its level has placed its objects (a new tutorial's hero lay down then)
        if (coop != null)
          coop.OnReadyToPlay();
      }
      // Gameplay follows game time and stops in a pause, while the HUD and map follow real time
      // and keep working.
      if (m_gameplay)
        m_gameplay.ManualUpdate(GameTime.gameDeltaTime);
      if (m_hud)
        m_hud.ManualUpdate(GameTime.realDeltaTime);
      if (m_map)
        m_map.ManualUpdate(GameTime.realDeltaTime);
    }

    static void LoadScene(string sceneName)
    {
      QHLogger.StartLoadScene(sceneName);
      // the loading screen stays while a level loads
      if (game == null || !game.onLocation)
        ObjectHelper.Destroy(m_loading);
      else if (!m_loading)
        m_loading = ObjectCreator.CreateLoading("");
      Time.timeScale = 1; // the paused game is gone with its scene
      SceneManager.LoadScene(sceneName);
    }
  }
}
