/*
 * Builds the store catalog once in Init from every game item whose type is weapon, hat, shield,
 * item or hero, with no packs, and keeps an id lookup of those items. The currency ids pair the
 * descriptive names with the short constants, and GetItemIDFromProductID strips the same product
 * prefix that IAPPrice adds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using rpg.gameitem;
using pellavel;
using pellavel.store;
using pellavel.store.helpers;

namespace rpg
{
    public static class Shop
    {
        public const string CURRENCY_SC_ID = "item_sc";
        public const string CURRENCY_HC_ID = "item_hc";
        public const string CURRENCY_R1_ID = "item_wood";
        public const string CURRENCY_R2_ID = "item_stone";

        public const string CURRENCY_COIN_ID = CURRENCY_SC_ID;
        public const string CURRENCY_CRYSTAL_ID = CURRENCY_HC_ID;
        public const string CURRENCY_WOOD_ID = CURRENCY_R1_ID;
        public const string CURRENCY_STONE_ID = CURRENCY_R2_ID;

        public const string PRODUCT_PREFIX = "com.galrenex.quest_hunter.";

        private const string GENERATOR_ID = "shop";

        private static StoreItems m_storeItems = new StoreItems();
        private static Dictionary<string, GameItem> m_storeGameItems = new Dictionary<string, GameItem>();

        #region properties
        public static IStoreItems storeItems { get { return m_storeItems; } }
        #endregion

        #region public methods

        /// <summary>
        /// True only when the item view exists and has a type other than None.
        /// </summary>
        public static bool IsUsableItem(GameItem gi)
        {
            var item = gi.asItem;
            return (item != null && 
                    (item.itemType != Item.ItemType.None));
        }

        public static void Init()
        {
            var gameItems = GameItemManager.GetAllGameItems();
            var items = new List<IGood>(gameItems.Length);

            foreach (var gi in gameItems)
            {
                switch (gi.type)
                {
                    case GameItem.Type.Weapon:
                    case GameItem.Type.Hat:
                    case GameItem.Type.Shield:
                    case GameItem.Type.Item:
                    case GameItem.Type.Hero:
                        items.Add(gi);
                        break;
                    default:
                        break;
                }
            }

            // Entries must all be GameItem instances, since the lookup below casts back to
            // GameItem.
            m_storeItems.Set(items.ToArray(), new IPack[0]);

            // If two items share an id, the later one wins in the lookup.
            foreach (var i in items)
                m_storeGameItems[i.id] = i as GameItem;
        }

        /// <summary>
        /// Returns null for an unknown id, because TryGetValue leaves the default value.
        /// </summary>
        public static GameItem GetStoreGameItem(string itemID)
        {
            GameItem gi;
            m_storeGameItems.TryGetValue(itemID, out gi);
            return gi;
        }

        /// <summary>
        /// Returns an empty string when the prefix is absent; for example, the prefix followed by
        /// "sword" gives "sword".
        /// </summary>
        public static string GetItemIDFromProductID(string productID)
        {
            if (!productID.StartsWith(PRODUCT_PREFIX))
                return "";

            return productID.Substring(PRODUCT_PREFIX.Length);
        }
        #endregion
    }
}
