using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using UnityEngine;
using pellavel;
using pellavel.unity;

namespace rpg
{
  // The rest of App (games, saves, scenes, settings, server, social) comes in with the classes it drives.
  public static class App
  {
    public enum AntiAlliazingMode
    {
      Off,
      X2,
      X4,
      X8
    }

    public interface IGameSaveInfo
    {
      int heroLevel { get; }
      DateTime saveTime { get; }
      GameVersion gameVersion { get; }
      bool defaultHero { get; }
    }

    [DataContract]
    class GameSaveInfo : IGameSaveInfo
    {
      [DataMember] public int heroLevel { get; set; }
      [DataMember] public DateTime saveTime { get; set; }
      [DataMember] public GameVersion gameVersion { get; set; }
      [DataMember] public bool defaultHero { get; set; }
    }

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

      public Sale GetCurrentSale(Sale.SaleType type)
      {
        if (sales == null) return null;
        var now = DateTime.UtcNow;
        return sales.FirstOrDefault(s => s != null && s.type == type && s.start <= now && now < s.end);
      }
    }

    // what the player has done across all the saves
    [DataContract]
    public class GameData
    {
      [DataMember] List<string> gameEvents = new List<string>();
      [DataMember] public int rateUsPromptCount { get; private set; }

      public void SetGameEvent(string eventID)
      {
        if (gameEvents == null) gameEvents = new List<string>();
        if (!gameEvents.Contains(eventID)) gameEvents.Add(eventID);
      }

      public bool IsGameEventPassed(string eventID)
      {
        return gameEvents != null && gameEvents.Contains(eventID);
      }

      public void OnRateUsPrompt()
      {
        ++rateUsPromptCount;
        ForceSaveGameData();
      }
    }

    const string GAME_DATA_FILE = "game_data";
    const string CHANGELOG_PATH = "Core/Changelog";

    static bool m_initialized;

    public static GameData gameData { get; private set; }
    public static GameVersion gameVersion { get; private set; }
    public static ServerConfigData serverConfigData { get; private set; }
    public static string serverChangelog { get { return serverConfigData != null ? serverConfigData.changelog : null; } }

    public static bool isTouchMode { get { return Application.isMobilePlatform; } }
    public static bool isStrangeWoodBought { get; private set; }
    public static bool lockHeroControl { get; set; }

    //////////////////////////////////////////////////////////////////////////
    // start

    public static void Init()
    {
      // Main lives as long as the app; without it (a new start in the same process) the app starts anew
      if (m_initialized && Main.loaded)
        return;
      m_initialized = true;

      new GameObject("@main").AddComponent<Main>();

      gameVersion = new GameVersion(Application.version);
      gameData = LoadCustomData<GameData>(GAME_DATA_FILE) ?? new GameData();

      Plugins.Init();
      LoadBalancing.Init();

      LOG.Log("App initialized");
    }

    public static void OnBeginFrame()
    {
      GameTime.Update();
      if (!m_initialized)
        return;
      LoadBalancing.Update();
    }

    public static void OnEndFrame()
    {
    }

    public static void OnApplicationPause(bool pause)
    {
      if (!pause || !m_initialized)
        return;
      ForceSaveGameData();
    }

    public static void OnApplicationQuit()
    {
      if (!m_initialized)
        return;
      ForceSaveGameData();
    }

    public static void Error(string message)
    {
      LOG.Error(message);
    }

    //////////////////////////////////////////////////////////////////////////
    // data kept outside the saves

    public static void SaveCustomData<T>(string name, T data)
    {
      try
      {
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

    public static string LoadChangelog()
    {
      var ta = Resources.Load<TextAsset>(CHANGELOG_PATH);
      return ta ? ta.text : "";
    }

    public static void PurchaseStrangeWood()
    {
      // no store in this build: the level stays unbought
      LOG.Log("PurchaseStrangeWood: store is not available");
    }

    static string GetDataPath(string file)
    {
      Directory.CreateDirectory(Application.persistentDataPath);
      return Path.Combine(Application.persistentDataPath, file);
    }
  }
}
