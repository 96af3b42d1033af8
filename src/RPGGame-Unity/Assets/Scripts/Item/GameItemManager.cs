/*
 * Creates game items from item IDs. Plain items and location objects are kept as one shared
 * instance per ID. Weapons, hats, shields and heroes are built fresh each time, with an instance
 * ID taken from the generator set by Init. CreateGameItem is the single factory that the other
 * public methods go through. GetAllGameItems walks the ID lists from GameParamManager and swaps
 * the generator for a while so those catalog entries get empty instance IDs.
 */
using System;
using System.Collections.Generic;
using pellavel;
using UnityEngine;
using xlsdata;

namespace rpg.gameitem
{
    public static class GameItemManager
    {
        /// <summary>
        /// Cache filled only by GetCreate, holding the shared Item and LocObject instances keyed by
        /// item ID; nothing in this class removes entries.
        /// </summary>
        private static Dictionary<string, GameItem>  m_items = new Dictionary<string, GameItem>();

        //////////////////////////////////////////////////////////////////////////
        private static Func<string> m_generateInstanceID;
        /// <summary>
        /// Must run before any Weapon, Hat, Shield or Hero is created, because GenerateInstanceID
        /// invokes the stored delegate directly.
        /// </summary>
        public static void Init(Func<string> generateInstanceID)
        {
            m_generateInstanceID = generateInstanceID;
        }
        public static bool IsInstanceItem(string itemID)
        {
            if (string.IsNullOrEmpty(itemID))
                return false;

            // Decides by prefix alone, so "hat_wool" is an instance item and "hatwool" is not;
            // null or empty IDs are rejected before StartsWith is reached.
            return itemID.StartsWith("weapon_") || itemID.StartsWith("hat_") || itemID.StartsWith("shield_") || itemID.StartsWith("hero_");
        }

        public static bool IsValidItemID(string itemID)
        {
            // Answers by building a real item, so checking an Item or LocObject ID also fills the
            // cache, and checking an instance type draws an ID from the generator.
            return CreateGameItem(itemID);
        }
        public static T CreateGameItem<T>(string itemID) where T : GameItem
        {
            return CreateGameItem(itemID) as T;
        }
        public static GameItem CreateGameItem(string itemID)
        {
            if (string.IsNullOrEmpty(itemID))
                return null;

            // Item and LocObject come from the cache, so repeated calls return the same object;
            // every other type gets a new object per call, and Weapon, Hat, Shield and Hero also
            // get a fresh instance ID.
            switch (GameItem.GetGameItemType(itemID))
            {
            case GameItem.Type.Item:
                return GetCreate<Item>(itemID);
            case GameItem.Type.LocObject:
                return GetCreate<LocObject>(itemID);
            case GameItem.Type.Weapon:      return new Weapon(itemID, GenerateInstanceID(itemID));
            case GameItem.Type.Hat:         return new Hat(itemID, GenerateInstanceID(itemID));
            case GameItem.Type.Shield:      return new Shield(itemID, GenerateInstanceID(itemID));
            case GameItem.Type.Hero:        return new Hero(itemID, GenerateInstanceID(itemID));
            case GameItem.Type.Enemy:       return new Enemy(itemID);
            case GameItem.Type.Pet:         return new Pet(itemID);
            case GameItem.Type.HP:          return new HP(itemID);
            case GameItem.Type.Interactable: return new Interactable(itemID);
            }
            // Reached when the type lookup yields a value with no case above; the error is logged
            // and null returned rather than thrown.
            LOG.ErrorF("GameItemManager.CreateGameItem: invalid itemID '{0}'", itemID);
            return null;
        }
        private static GameItem GetCreate<T>(string itemID) where T : GameItem
        {
            GameItem gi;
            if (m_items.TryGetValue(itemID, out gi) == true)
                return gi;

            // Reflection requires T to have a public constructor taking a single string; without
            // one Activator throws instead of returning null.
            gi = (GameItem)Activator.CreateInstance(typeof(T), new object[] { itemID });
            m_items.Add(itemID, gi);
            return gi;
        }

        public static GameItem[] GetAllGameItems()
        {
            // The previous generator is put back once the lists are walked, so instance items
            // built here carry an empty instance ID without affecting later calls.
            Func<string> savedGenerateInstanceID = m_generateInstanceID;
            m_generateInstanceID = () => ""; // no instanceID for gameitems

            List<GameItem> items = new List<GameItem>();

            AddGameItem(items, GameParamManager.GetWeapons());
            AddGameItem(items, GameParamManager.GetHats());
            AddGameItem(items, GameParamManager.GetShields());
            AddGameItem(items, GameParamManager.GetHeroes());

            AddGameItem(items, GameParamManager.GetItems());

            m_generateInstanceID = savedGenerateInstanceID;
            return items.ToArray();
        }

        //////////////////////////////////////////////////////////////////////////
        private static string GenerateInstanceID(string itemID)
        {
            return m_generateInstanceID();
        }
        private static void AddGameItem(List<GameItem> gameItems, string[] itemIDs)
        {
            foreach(string itemID in itemIDs)
            {
                // Blank entries in an ID list are skipped rather than logged as invalid IDs.
                if (string.IsNullOrEmpty(itemID))
                    continue;
                GameItem gi = CreateGameItem<GameItem>(itemID);
                if (gi)
                    gameItems.Add(gi);
            }
        }
        private static void AddGameItem(List<GameItem> gameItems, XLSDataParam[] param)
        {
            foreach (XLSDataParam p in param)
            {
                // Each row's gameItemType value is used as the item ID; rows that fail to build an
                // item are dropped.
                GameItem gi = CreateGameItem<GameItem>(p.gameItemType);
                if (gi)
                    gameItems.Add(gi);
            }
        }
    }
}
