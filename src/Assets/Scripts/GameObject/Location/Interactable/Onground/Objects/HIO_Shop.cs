/*
 * Opens the shop UI when the local hero interacts. It builds ShopParams from the serialized name,
 * icon and sell and upgrade flags, plus this object's loid and the hero id, and sends them as an
 * "open_shop" client event. Interactions by any other actor are ignored, and base OnInteraction is
 * never called.
 */
using UnityEngine;

using ui = rpg.ui;

namespace rpg.gameobject
{
    public class HIO_Shop : HeroInteractionObject
    {
        [SerializeField]
        string _ShopName = null;
        [SerializeField]
        string _NPCIcon = null;

        [SerializeField]
        bool _AllowSell = true;

        [SerializeField]
        bool _AllowUpgrades = false;
        [SerializeField]
        bool _CanUpgradeAllWeapons = false;
        [SerializeField]
        bool _CanUpgradeAllHats = false;
        [SerializeField]
        bool _CanUpgradeAllShields = false;

        protected override void OnInteraction(string actorID)
        {
            if (!App.game.IsLocalHero(actorID))
                return;

            var shopParams = new ui.HUD.ShopParams();
            shopParams.shopName = _ShopName;
            shopParams.npcID = loid;
            shopParams.npcIcon = _NPCIcon;
            shopParams.allowUpgrade = _AllowUpgrades;
            shopParams.canUpgradeAllWeapons = _CanUpgradeAllWeapons;
            shopParams.canUpgradeAllHats = _CanUpgradeAllHats;
            shopParams.canUpgradeAllShields = _CanUpgradeAllShields;
            shopParams.allowSell = _AllowSell;
            // The hero id goes along so the shop UI knows which hero is trading.
            shopParams.heroID = actorID;

            ClientEvents.SendEvent("open_shop", shopParams); //отправляется событие для открытия магазина с параметрами            
        }
    }
}
