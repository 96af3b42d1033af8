/*
 * Works out what a shop pays for an item, as a Price made only of coins. Each shop's stock list is
 * kept by shop name in shared static state, and SetShopItems must run for a shop before its prices
 * resolve. The multiplier is 0.3 for items the shop stocks and 0.2 otherwise. Costs in other items
 * are turned into coins through each ingredient's own price.
 */
using System.Collections.Generic;
using System.Linq;

namespace rpg.game {
	using rpg.gameitem;

	public static class Shop {
		private static Dictionary<string, string[]> m_shopItems = new Dictionary<string, string[]>();
		private const string coinID = "item_sc";

		public static void SetShopItems(string shopName, string[] shopItems) {
			m_shopItems[shopName] = shopItems;
		}

		public static pellavel.store.IStorePrice CreateSellPrice(GameItem gi, string shopName) {
			if(!gi || string.IsNullOrEmpty(shopName))
				return null;

			string[] shopItems;
			if(!m_shopItems.TryGetValue(shopName, out shopItems))
				return null;

			// An upgradable item is valued at the sum of the prices of every upgrade step, up to
			// and including the current one.
			UpgradableGameItem ugi = gi as UpgradableGameItem;

			if(!ugi) {
				Price price0 = gi.price as Price;
				return price0 == null ? null : CreateSellPrice(price0, shopItems.Any(v => v == gi.itemID) ? 0.3f : 0.2f);
			}

			Price price = new Price();
			pellavel.store.IUpgradeParameter param = ugi.GetParameter(ugi.upgradeParameterName);
			for(int i = 0; i <= ugi.upgradeIndex; ++i) {
				Price upgradePrice = param.GetUpgrade(i).price as Price;
				if(upgradePrice != null)
					price += upgradePrice;
			}

			return price.priceCount == 0 ? null : CreateSellPrice(price, shopItems.Any(v => v == gi.itemID) ? 0.3f : 0.2f);
		}

		private static Price CreateSellPrice(Price price, float multiplier) {
			if(price == null)
				return null;

			int costInCoins = GetCostInCoins(price, true);
			// This rounds half up: 17 coins at 0.3 gives 5.1 + 0.5, truncated to 5. Two coins at
			// 0.2 gives 0.9, truncated to 0, which yields no price.
			costInCoins = (int)(costInCoins * multiplier + 0.5f);
			if(costInCoins <= 0)
				return null;

			Price sellPrice = new Price();
			sellPrice.AddPrice(coinID, costInCoins);

			return sellPrice;
		}

		private static int GetCostInCoins(Price price, bool subprices) {
			if(price == null)
				return 0;

			int costInCoins = 0;

			foreach(var v in price.prices) {
				var itemID = v.itemID;
				if(itemID == coinID)
					costInCoins += v.amount;
				else if(subprices) {
					// This goes only one level deep, because the recursive call passes false and
					// so counts just the ingredient's own coin entries.
					var item = GameItemManager.CreateGameItem(v.itemID);
					if(item)
						costInCoins += GetCostInCoins(item.price as Price, false);
				}
			}

			return costInCoins;
		}
	}
}
