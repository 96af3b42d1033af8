/*
 * Links the player's hero item to the location as a damage target and freezer. It carries out the
 * inventory, equipment, skill, point and shop requests that arrive as events addressed to the
 * hero's object. OnInit subscribes to those events and OnDeinit unsubscribes them. Each request is
 * checked against the hero item before the backpack changes, and several requests send a
 * confirming event afterwards. Health lives in the hero item, so this behavior is never saved or
 * marked changed.
 */
using rpg.game;
using rpg.gameitem;
using pellavel.store;
using System.Runtime.Serialization;

namespace rpg.location
{
	[DataContract]
	public class Hero : Behavior, ITarget, IFreezer, IActor
	{
		public override BehaviorType type { get { return BehaviorType.Hero; } }
		public override bool needSave { get { return false; } }
		public override bool changed { get { return false; } }

		public rpg.gameitem.Hero hero { get; private set; }
		public float health { get { return hero.health; } }
		public float maxHealth { get { return hero.maxHealth; } }
		public bool alive { get { return health > 0; } }
		public float radius { get { return hero.radius; } }
		public bool stationary { get { return false; } }

		/// <summary>
		/// Set through SetOnBlock and read only when damage is calculated.
		/// </summary>
		bool onBlock { get; set; }

		protected override void OnInit(LocationObjectParams param)
		{
			hero = me.gameItem.asHero;
			// The handler gets the behavior as its first argument, so the lambda captures nothing
			// from this instance.
			GameEvents.SubscribeForReceiver<Hero>(me.loid, this, (me, e) => me.OnHeroEvent(e));
		}

		protected override void OnDeinit()
		{
			// Matches the subscription made in OnInit, so events stop reaching this behavior after
			// deinit.
			GameEvents.UnsubscribeReceiver(me.loid, this);
		}

		// the master's side of what the hero's windows ask for
		void OnHeroEvent(IEvent e)
		{
			switch(e.eventType) {
			case QHEventType.M2P_PutToBackpack: {
				var p = e.As<QHEvents.PutToBackpackParams>();
				// Uses the item instance sent with the event when there is one, and otherwise
				// creates a new item from its ID.
				hero.PutToBackpack(p.type, p.gameItem ? p.gameItem : GameItemManager.CreateGameItem(p.itemID), p.amount);
				break;
			}
			case QHEventType.M2P_TakeFromBackpack: {
				var p = e.As<QHEvents.TakeFromBackpackParams>();
				hero.TakeFromBackpack(p.type, p.entityID, p.amount);
				break;
			}
			case QHEventType.S2S_SwapBackpackSlots: {
				var p = e.As<QHEvents.SwapBackpackSlotsParams>();
				// Within one backpack this is a plain swap. Across backpacks the item is put into
				// the target slot first and taken from the source only if the put succeeded, so a
				// failed put leaves the source slot untouched.
				if(p.type1 == p.type2) hero.SwapBackpackSlots(p.type1, p.slot1, p.slot2);
				else {
					var s = hero.GetBackpack(p.type1).GetSlot(p.slot1);
					if(s != null && !s.empty && hero.PutToBackpack(p.type2, s.item, s.amount, p.slot2)) hero.TakeFromBackpack(p.type1, s.item.instanceID, s.amount, p.slot1);
				}
				break;
			}
			case QHEventType.S2S_DropFromBackpack: {
				var p = e.As<QHEvents.DromFromBackpackParams>();
				var s = hero.GetBackpack(p.type).GetSlot(p.slot);
				var gi = s != null ? s.item : null;
				// An amount of 0 or less means the whole stack, so a slot of 5 with amount 0 drops
				// 5.
				int amount = p.amount > 0 ? p.amount : s != null ? s.amount : 0;
				// The item goes to the ground only after the backpack has given it up.
				if(gi && hero.TakeFromBackpack(p.type, gi.instanceID, amount, p.slot)) DropOnGround(gi, amount);
				break;
			}
			case QHEventType.S2S_DropEquipped: {
				var gi = hero.GetItem(e.asString);
				if(!gi) break;
				// After the drop call for the matching slot, the item is placed on the ground only
				// if the hero no longer holds it.
				if(gi == hero.weapon) hero.DropWeapon();
				else if(gi == hero.hat) hero.DropHat();
				else if(gi == hero.shield) hero.DropShield();
				if(!hero.GetItem(e.asString)) DropOnGround(gi, 1);
				break;
			}
			case QHEventType.S2S_SortBackpackSlots: {
				var p = e.As<QHEvents.SortBackpackSlotsParams>();
				hero.SortBackpack(p.backpackType, p.sortingType);
				break;
			}
			// Equips into the backpack slot where the item with this ID sits.
			case QHEventType.S2S_EquipItem: Equip(hero.GetItem(e.asString), hero.backpack.GetSlotIndex(e.asString)); break;
			case QHEventType.S2S_EquipFromBackpack: {
				var p = e.As<QHEvents.EquipFromBackpack>();
				Equip(hero.GetItem(p.equipped), p.slot);
				break;
			}
			case QHEventType.S2S_UnequipItem: {
				var gi = hero.GetItem(e.asString);
				if(!gi) break;
				// Unequipping picks the slot by item type; other types do nothing.
				if(gi.type == GameItem.Type.Weapon) hero.UnequipWeapon();
				else if(gi.type == GameItem.Type.Hat) hero.UnequipHat();
				else if(gi.type == GameItem.Type.Shield) hero.UnequipShield();
				break;
			}
			case QHEventType.S2S_UseItem: {
				var p = e.As<QHEvents.UseItemParams>();
				if(p.quickPanel) hero.UseQuickPanelItem(p.slot);
				else hero.UseBackpackItem(p.backpack, p.slot);
				break;
			}
			case QHEventType.S2S_SetQuickPanelItem: {
				var p = e.As<QHEvents.SetQuickPanelItemParams>();
				hero.SetQuickPanelItem(p.slot, p.enityID);
				break;
			}
			case QHEventType.S2S_SetQuickPanelSkill: {
				var p = e.As<QHEvents.SetQuickPanelSkillParams>();
				hero.SetQuickSkill(p.skillType, p.slot);
				break;
			}
			// The confirmation goes out only if the point was actually spent.
			case QHEventType.S2S_UseHeroPoint: if(hero.UsePoint(e.As<rpg.gameitem.Hero.PointType>())) QHEvents.SendS2S_HeroPointUsed(hero.instanceID, e.As<rpg.gameitem.Hero.PointType>()); break;
			case QHEventType.S2S_UpgradeHeroSkill: UpgradeSkill(e.As<rpg.gameitem.Hero.SkillType>()); break;
			case QHEventType.S2S_BuyItem: Buy(e.As<QHEvents.SendBuyItemParams>()); break;
			case QHEventType.S2S_SellItem: Sell(e.As<QHEvents.SendSellItemParams>()); break;
			case QHEventType.S2S_UpgradeItem: Upgrade(e.As<QHEvents.SendUpgradeItemParams>()); break;
			}
		}

		// the dropped item lies where the hero stands; the level throws it off his feet
		void DropOnGround(GameItem gi, int amount)
		{
			// Creates a new drop object at the hero's transform and hands it the item and amount.
			var lo = App.game.AddToLocation(GameItemManager.CreateGameItem("locobj_drop"), me.transform.asTransformation);
			if(lo == null) return;
			lo.behavior.asDrop.SetDrop(gi, amount);
			QHEvents.SendS2S_ItemDropped(lo.loid, new QHEvents.DropItemParams() { position = me.transform.position, dropType = QHEvents.DropItemParams.DropType.HeroDrop, playSound = true, sendOther = true });
		}

		void Equip(GameItem gi, int slot)
		{
			if(!gi) return;
			if(gi.type == GameItem.Type.Weapon) hero.EquipWeapon(slot);
			else if(gi.type == GameItem.Type.Hat) hero.EquipHat(slot);
			else if(gi.type == GameItem.Type.Shield) hero.EquipShield(slot);
		}

		void UpgradeSkill(rpg.gameitem.Hero.SkillType skillType)
		{
			// The cost is captured before UpgradeSkill runs and charged only after it succeeds;
			// each entry pairs an item ID with the amount taken.
			if(!hero.CanUpgradeSkill(skillType)) return;
			var cost = hero.GetSkill(skillType).GetNextLevelParams().upgradeCost;
			if(!hero.UpgradeSkill(skillType)) return;
			foreach(var c in cost) hero.TakeFromBackpack(rpg.gameitem.Hero.BackpackType.Backpack, c.Key, c.Value);
			QHEvents.SendS2S_HeroSkillUpgraded(hero.instanceID, skillType);
		}

		// takes the price times amount from the backpack, or nothing if the hero has not enough of any part
		bool Pay(IStorePrice price, int amount)
		{
			if(price == null) return true;
			// Runs in two passes, checking every part first and taking only afterwards. For
			// example, a part costing 3 bought 4 times needs 12 of that item.
			foreach(var p in price.prices)
				if(hero.GetItemAmount(p.itemID) < p.amount * amount) return false;
			foreach(var p in price.prices)
				if(p.amount > 0) hero.TakeFromBackpack(rpg.gameitem.Hero.BackpackType.Backpack, p.itemID, p.amount * amount);
			return true;
		}

		void Buy(QHEvents.SendBuyItemParams p)
		{
			var gi = GameItemManager.CreateGameItem(p.entityID);
			// Rejects unknown IDs, amounts of zero or less, and amounts above the game's buy limit
			// for this hero. Payment is checked last, so a rejected buy charges nothing.
			if(!gi || p.amount <= 0 || App.game.CanBuyItemAmount(hero.instanceID, p.entityID) < p.amount || !Pay(gi.price as IStorePrice, p.amount)) return;
			hero.PutToBackpack(rpg.gameitem.Hero.BackpackType.Backpack, gi, p.amount);
			QHEvents.SendS2S_ItemBought(hero.instanceID, QHEvents.ItemBoughtParams.Create(gi, p.amount));
		}

		void Sell(QHEvents.SendSellItemParams p)
		{
			// The sell price is derived from the backpack item and the shop name; a missing slot
			// gives a null item.
			var gi = hero.backpack.GetSlot(p.entityID) != null ? hero.backpack.GetSlot(p.entityID).item : null;
			var price = rpg.game.Shop.CreateSellPrice(gi, p.shopName);
			// Nothing is paid unless the item was taken. Each price part is multiplied by the sold
			// amount, so a part of 5 for 2 items gives 10.
			if(price == null || !hero.TakeFromBackpack(rpg.gameitem.Hero.BackpackType.Backpack, p.entityID, p.amount)) return;
			foreach(var pp in price.prices)
				hero.PutToBackpack(rpg.gameitem.Hero.BackpackType.Backpack, GameItemManager.CreateGameItem(pp.itemID), pp.amount * p.amount);
			QHEvents.SendS2S_ItemSold(hero.instanceID, new QHEvents.SendItemSoldParams { entityID = p.entityID, amount = p.amount });
		}

		void Upgrade(QHEvents.SendUpgradeItemParams p)
		{
			// When entityID is the hero's own instance ID, the hero itself is upgraded; otherwise
			// it is a held item. Anything that is not upgradable becomes null and stops here.
			var gi = (p.entityID == hero.instanceID ? hero : hero.GetItem(p.entityID)) as UpgradableGameItem;
			var param = gi ? gi.GetParameter(p.parameterID) : null;
			if(param == null) return;
			// Asks for the upgrade after the current one, so a current index of 2 asks for upgrade
			// 3.
			int index = gi.GetUpgradeIndex(p.parameterID) + 1;
			var upgrade = param.GetUpgrade(index);
			// The upgrade must exist, then payment is taken, and only then is the new index set.
			if(upgrade == null || !Pay(upgrade.price as IStorePrice, 1) || !gi.SetUpgradeIndex(p.parameterID, index)) return;
			// Hero stats are refreshed after any successful upgrade, whether of the hero or of an
			// item.
			hero.UpdateAfterUpgrade();
			QHEvents.SendA2A_ItemUpgraded(hero.instanceID, p);
		}

		public void SetOnBlock(bool onBlock)
		{
			this.onBlock = onBlock;
		}
		
		rpg.gameitem.Hero.SkillType GetSkillFromAttackParams(object attackParam)
		{
			// The attack parameter may arrive boxed as the enum, an int or a long; anything else
			// means no skill.
			if(attackParam is rpg.gameitem.Hero.SkillType) {
				return (rpg.gameitem.Hero.SkillType)attackParam;
			} else if(attackParam is int) {
				return (rpg.gameitem.Hero.SkillType)((int)attackParam);
			} else if(attackParam is long) {
				return (rpg.gameitem.Hero.SkillType)((int)((long)attackParam));
			} else {
				return rpg.gameitem.Hero.SkillType.None;
			}
		}

		float IFreezer.GetFreezeDuration()
		{
			var skill = hero.GetSkill(rpg.gameitem.Hero.SkillType.Freeze);
			// Without a freeze skill the freeze lasts zero.
			if(skill == null) return 0;
			return skill.duration;
		}

		float ITarget.CalculateReceivedDamage(float damage, DamageType damageType, ITransformation attackerTransform, out float blockedDamage)
		{
			blockedDamage = 0;
			// Blocking applies only to Hit damage from a known attacker while blocking is on and
			// GameUtils judges the hit blocked. The full block value is subtracted first: 12
			// damage against block 5 leaves 7, and against block 15 it returns 0.
			if(onBlock && damageType == DamageType.Hit && attackerTransform != null && GameUtils.IsDamageBlocked(me.transform, attackerTransform.position)) {
				blockedDamage = hero.fullBlock;
				damage -= blockedDamage;
				if(damage <= 0) return 0;
			}

			var aura = hero.GetSkill(rpg.gameitem.Hero.SkillType.Aura);
			// An active aura is applied to the damage before armor is.
			if(aura != null && aura.onSkill) {
				damage = GameUtils.CalculateDamage(damage, aura.value);
			}
			return GameUtils.CalculateDamage(damage, damageType, hero.fullArmor);
		}
		
		void ITarget.OnDamage(float damage, DamageType damageType)
		{
			// Damage goes straight to the hero item together with its type.
			hero.ChangeHealth(-damage, damageType);
		}
		
		void ITarget.OnFreeze (float duration)
		{
		}
	}
}
