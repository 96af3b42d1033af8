using System;
using System.Collections.Generic;
using System.Linq;
using rpg;
using rpg.game;
using rpg.gameitem;
using UnityEngine;
using xlsdata;
using Xunit;
using Hero = rpg.gameitem.Hero;
using Shop = rpg.Shop;

namespace Tests
{
	public class ItemsTests
	{
		const Hero.BackpackType BACKPACK = Hero.BackpackType.Backpack;

		// a single game as the main menu starts it; the hero stands on the first location
		static Hero StartSingle()
		{
			GameHost.Start();
			EngineLoop.Run(1);
			App.StartSingle(-1, GameDifficulty.Normal, null);
			EngineLoop.Run(2);
			return App.game.firstHero;
		}

		// what the game gives the hero (dialogs, pickups): the master's put
		static void Give(Hero hero, string itemID, int amount)
		{
			QHEvents.SendM2P_PutToBackpack(hero.instanceID, QHEvents.PutToBackpackParams.Create(BACKPACK, GameItemManager.CreateGameItem(itemID), amount));
			EngineLoop.Step();
		}

		static int Slot(Hero hero, string itemID)
		{
			return System.Array.FindIndex(hero.backpack.slots, s => !s.empty && s.item.itemID == itemID);
		}

		[Fact]
		public void ItemDatabase_AfterStart()
		{
			GameHost.Start();
			var sword = Shop.GetStoreGameItem("weapon_sword") as Weapon;
			Assert.Equal(20, PriceOf(sword.price, "item_sc"));
			Assert.Equal(3, sword.upgradeCount);
			Assert.Equal(8, PriceOf(Shop.GetStoreGameItem("item_potion_heal").price, "item_sc"));
			Assert.True(Shop.GetStoreGameItem("hat_cap") is Hat);
			Assert.True(Shop.GetStoreGameItem("shield_wood") is Shield);
			Assert.Equal(3, Shop.GetStoreGameItem("hero_incognito").asHero.upgradeCount);
			Assert.Null(Shop.GetStoreGameItem("enemy_spider")); // not for sale, but still an item
			Assert.True(GameItemManager.IsValidItemID("enemy_spider"));
			Assert.True(GameItemManager.IsValidItemID("pet_skill_kotopes"));
			Assert.Same(GameItemManager.CreateGameItem("item_bomb"), GameItemManager.CreateGameItem("item_bomb")); // one item, many instances
			Assert.NotEqual(GameItemManager.CreateGameItem("weapon_axe").instanceID, GameItemManager.CreateGameItem("weapon_axe").instanceID);
		}

		[Fact]
		public void BackpackAndQuickPanel()
		{
			var hero = StartSingle();
			string id = hero.instanceID;
			Give(hero, "weapon_sword", 1); // the first weapon is the hero's own
			Assert.Equal("weapon_sword", hero.weapon.itemID);
			Give(hero, "item_potion_heal", 3);
			Give(hero, "weapon_axe", 1);
			Give(hero, "hat_cap", 1);
			Assert.Equal(new[] { "item_potion_heal", "weapon_axe", "hat_cap" }, hero.backpack.slots.Take(3).Select(s => s.item.itemID));

			// the inventory window: swap, sort, equip
			QHEvents.SendS2S_SwapBackpackSlots(id, new QHEvents.SwapBackpackSlotsParams { type1 = BACKPACK, slot1 = 0, type2 = BACKPACK, slot2 = 5 });
			EngineLoop.Step();
			Assert.Equal(5, Slot(hero, "item_potion_heal"));
			QHEvents.SendS2S_SortBackpackSlots(id, new QHEvents.SortBackpackSlotsParams { backpackType = BACKPACK, sortingType = Hero.BackpackSortingType.WHSI });
			EngineLoop.Step();
			Assert.Equal(new[] { "weapon_axe", "hat_cap", "item_potion_heal" }, hero.backpack.slots.Take(3).Select(s => s.item.itemID));
			var axe = hero.backpack.GetSlot(0).item;
			QHEvents.SendS2S_EquipItem(id, axe.instanceID);
			QHEvents.SendS2S_EquipFromBackpack(id, new QHEvents.EquipFromBackpack { slot = Slot(hero, "hat_cap"), equipped = hero.backpack.GetSlot(1).item.instanceID });
			EngineLoop.Step();
			Assert.Same(axe, hero.weapon);
			Assert.Equal("hat_cap", hero.hat.itemID);
			Assert.Equal(-1, Slot(hero, "weapon_axe"));
			QHEvents.SendS2S_UnequipItem(id, hero.hat.instanceID);
			EngineLoop.Step();
			Assert.Null(hero.hat);
			Assert.NotEqual(-1, Slot(hero, "hat_cap"));

			// the item window puts a potion on the quick panel; the panel's key uses it
			QHEvents.SendS2S_SetQuickPanelItem(id, new QHEvents.SetQuickPanelItemParams { slot = 1, enityID = "item_potion_heal" });
			EngineLoop.Step();
			Assert.Equal("item_potion_heal", hero.quickPanel.GetItem(1));
			QHEvents.SendS2S_UseItem(id, new QHEvents.UseItemParams { slot = 1, quickPanel = true });
			EngineLoop.Step();
			Assert.Equal(2, hero.GetItemAmount("item_potion_heal"));

			// and the master takes
			QHEvents.SendM2P_TakeFromBackpack(id, new QHEvents.TakeFromBackpackParams { type = BACKPACK, entityID = "item_potion_heal", amount = 2 });
			EngineLoop.Step();
			Assert.False(hero.HasItem("item_potion_heal"));
		}

		[Fact]
		public void Shop_BuyAndSell()
		{
			var hero = StartSingle();
			string id = hero.instanceID;
			rpg.game.Shop.SetShopItems("huckster", GlobalParams.shop.hucksterItems); // as the HUD does when it opens the shop
			Give(hero, "item_sc", 30);
			// the amount window offers what the coins buy, then the shop window buys it
			Assert.Equal(3, App.game.CanBuyItemAmount(id, "item_potion_heal"));
			QHEvents.SendS2S_BuyItem(id, new QHEvents.SendBuyItemParams { entityID = "item_potion_heal", amount = 3 });
			EngineLoop.Step();
			Assert.Equal(3, hero.GetItemAmount("item_potion_heal"));
			Assert.Equal(6, hero.GetItemAmount("item_sc"));
			// too few coins: refused, nothing taken
			QHEvents.SendS2S_BuyItem(id, new QHEvents.SendBuyItemParams { entityID = "item_potion_heal", amount = 1 });
			EngineLoop.Step();
			Assert.Equal(3, hero.GetItemAmount("item_potion_heal"));
			Assert.Equal(6, hero.GetItemAmount("item_sc"));
			// sold back for 0.3 of the price in this shop: 8 * 0.3 = 2.4, rounded to 2 a potion
			QHEvents.SendS2S_SellItem(id, new QHEvents.SendSellItemParams { entityID = "item_potion_heal", shopName = "huckster", amount = 2 });
			EngineLoop.Step();
			Assert.Equal(1, hero.GetItemAmount("item_potion_heal"));
			Assert.Equal(10, hero.GetItemAmount("item_sc"));
		}

		[Fact]
		public void Progression_LevelSkillAndUpgrade()
		{
			var hero = StartSingle();
			string id = hero.instanceID;
			// experience raises the level (100 to level 2) and gives its points
			hero.AddExperience(120);
			Assert.Equal(2, hero.level);
			Assert.Equal(20, hero.levelExperience);
			Assert.Equal(120, hero.maxHealth);
			QHEvents.SendS2S_UseHeroPoint(id, Hero.PointType.Damage);
			EngineLoop.Step();
			Assert.Equal(7, hero.damage);

			// the skill window raises a skill, paid from the backpack
			Give(hero, "item_sc", 100);
			QHEvents.SendS2S_UpgradeHeroSkill(id, Hero.SkillType.RoundAttack);
			EngineLoop.Step();
			var skill = hero.GetSkill(Hero.SkillType.RoundAttack);
			Assert.Equal(1, skill.skillLevel);
			Assert.Equal(80, hero.GetItemAmount("item_sc"));
			Assert.Equal(Hero.SkillType.RoundAttack, hero.GetQuickSkill(0)); // a new skill goes to the quick panel
			// used, it waits its cooldown on game time
			Assert.True(hero.UseSkill(Hero.SkillType.RoundAttack));
			Assert.False(hero.UseSkill(Hero.SkillType.RoundAttack));
			EngineLoop.Run((int)(6 / EngineLoop.deltaStep) + 1);
			Assert.True(hero.UseSkill(Hero.SkillType.RoundAttack));

			// the shop's upgrade tab: the sword to its second level for 40 coins and 2 metal
			Give(hero, "weapon_sword", 1);
			Give(hero, "item_metal", 2);
			QHEvents.SendS2S_UpgradeItem(id, new QHEvents.SendUpgradeItemParams { entityID = hero.weapon.instanceID, parameterID = hero.weapon.upgradeParameterName });
			EngineLoop.Step();
			Assert.Equal(1, hero.weapon.upgradeIndex);
			Assert.Equal(14, hero.weapon.damage);
			Assert.Equal(0, hero.GetItemAmount("item_metal"));
			Assert.Equal(40, hero.GetItemAmount("item_sc"));
		}

		static int PriceOf(pellavel.store.IPrice price, string item)
		{
			var p = ((Price)price).prices.FirstOrDefault(x => x.itemID == item);
			return p == null ? 0 : p.amount;
		}

		[Fact]
		public void Loot_SpawnAndDrop()
		{
			var hero = StartSingle();
			var location = App.game.location;
			// a spawn point of the level picks an enemy of the hero's level
			var spawn = (rpg.location.Spawn)App.game.AddToLocation(GameItemManager.CreateGameItem("locobj_spawn"), new Transformation()).behavior;
			spawn.spawnID = "spawn_forest";
			spawn.DoSpawn(hero.level);
			EngineLoop.Step();
			var enemy = location.GetRuntimeObjects().Single(o => o.gameItem.itemID == "enemy_spider");
			// killed, it drops from its table: 1-3 coins or a skin, or nothing (0.8)
			int drops = 0;
			for (int i = 0; i < 20; i++)
			{
				QHEvents.SendM2M_Drop(enemy.loid, new QHEvents.DropParams { dropID = "drop_spider", position = new Position(1, 0, 2) });
				EngineLoop.Step();
			}
			foreach (var lo in location.GetRuntimeObjects().Where(o => o.behavior is rpg.location.Drop))
			{
				var d = lo.behavior.asDrop;
				Assert.Contains(d.dropItem.itemID, new[] { "item_sc", "item_skin" });
				Assert.InRange(d.dropAmount, 1, 3);
				Assert.Equal(2, lo.transform.position.z);
				drops++;
			}
			Assert.InRange(drops, 1, 20);
		}

		static void Upgrade(Hero hero, string entityID, string parameterID)
		{
			QHEvents.SendS2S_UpgradeItem(hero.instanceID, new QHEvents.SendUpgradeItemParams { entityID = entityID, parameterID = parameterID });
			EngineLoop.Step();
		}

		[Fact]
		public void Shop_SellPrices()
		{
			var hero = StartSingle();
			rpg.game.Shop.SetShopItems("huckster", GlobalParams.shop.hucksterItems);
			rpg.game.Shop.SetShopItems("smith", GlobalParams.shop.smithItems);
			var bomb = GameItemManager.CreateGameItem("item_bomb");
			// 0.3 of the price where the shop sells it, 0.2 elsewhere, rounded
			Assert.Equal(3, PriceOf(rpg.game.Shop.CreateSellPrice(bomb, "huckster"), "item_sc"));
			Assert.Equal(2, PriceOf(rpg.game.Shop.CreateSellPrice(bomb, "smith"), "item_sc"));
			Assert.Null(rpg.game.Shop.CreateSellPrice(GameItemManager.CreateGameItem("item_wood"), "smith")); // worth nothing: not sold
			Assert.Null(rpg.game.Shop.CreateSellPrice(bomb, "nobody"));
			Assert.Null(rpg.game.Shop.CreateSellPrice(GameItemManager.CreateGameItem("item_key"), "huckster")); // no price
			// an upgradable item is worth all its upgrades so far; resources count at their coin price
			Give(hero, "weapon_sword", 1);
			Give(hero, "weapon_axe", 1);
			var axe = hero.backpack.GetSlot(Slot(hero, "weapon_axe")).item;
			Assert.Equal(19, PriceOf(rpg.game.Shop.CreateSellPrice(axe, "smith"), "item_sc")); // (60 + 3 wood at 2) * 0.3: wood counted once
			Assert.Equal(6, PriceOf(rpg.game.Shop.CreateSellPrice(hero.weapon, "smith"), "item_sc"));
			Give(hero, "item_sc", 40);
			Give(hero, "item_metal", 2);
			Upgrade(hero, hero.weapon.instanceID, hero.weapon.upgradeParameterName);
			Assert.Equal(20, PriceOf(rpg.game.Shop.CreateSellPrice(hero.weapon, "smith"), "item_sc")); // (20 + 40 + metal at 5) * 0.3
			// what is not in the backpack is not sold
			QHEvents.SendS2S_SellItem(hero.instanceID, new QHEvents.SendSellItemParams { entityID = "item_bomb", shopName = "huckster", amount = 1 });
			EngineLoop.Step();
			Assert.Equal(0, hero.GetItemAmount("item_sc"));
		}

		[Fact]
		public void Shop_BuyLimits()
		{
			var hero = StartSingle();
			string id = hero.instanceID;
			Give(hero, "item_sc", 1000);
			Give(hero, "item_wood", 2);
			// a price in two parts: bought while both last
			Assert.Equal(0, App.game.CanBuyItemAmount(id, "weapon_axe"));
			Give(hero, "item_wood", 1);
			Assert.Equal(1, App.game.CanBuyItemAmount(id, "weapon_axe"));
			// an instance takes a slot of its own: no more than the free slots
			foreach (var item in new[] { "item_bomb", "item_torch", "item_metal", "item_skin", "item_leather", "item_stone", "item_potion_heal", "item_key", "item_mushroom_poison", "item_hc" })
				Give(hero, item, 1);
			Assert.Equal(0, App.game.CanBuyItemAmount(id, "hat_cap"));
			QHEvents.SendS2S_BuyItem(id, new QHEvents.SendBuyItemParams { entityID = "hat_cap", amount = 1 });
			EngineLoop.Step();
			Assert.Equal(-1, Slot(hero, "hat_cap"));
			Assert.Equal(1000, hero.GetItemAmount("item_sc"));
			Assert.Equal(125, App.game.CanBuyItemAmount(id, "item_potion_heal")); // a stack joins its slot: as many as the coins pay
		}

		[Fact]
		public void Upgrade_PricesAndLimits()
		{
			var hero = StartSingle();
			Give(hero, "weapon_sword", 1);
			Give(hero, "item_sc", 100);
			// too few resources: refused, nothing taken
			Upgrade(hero, hero.weapon.instanceID, hero.weapon.upgradeParameterName);
			Assert.Equal(0, hero.weapon.upgradeIndex);
			Assert.Equal(100, hero.GetItemAmount("item_sc"));
			// the backpack: the worker's upgrade of the hero's own parameter gives slots
			Give(hero, "item_leather", 3);
			Upgrade(hero, hero.instanceID, Hero.BACKPACK_UPGRADE_PARAMETER_NAME);
			Assert.Equal(16, hero.backpack.slotCount);
			Assert.Equal(1, hero.backpackGameItem.upgradeIndex);
			Assert.Equal(0, hero.GetItemAmount("item_sc"));
			Assert.Equal(0, hero.GetItemAmount("item_leather"));
			// past the last level: refused
			Give(hero, "item_sc", 1000);
			Give(hero, "item_metal", 10);
			Upgrade(hero, hero.weapon.instanceID, hero.weapon.upgradeParameterName);
			Upgrade(hero, hero.weapon.instanceID, hero.weapon.upgradeParameterName);
			Upgrade(hero, hero.weapon.instanceID, hero.weapon.upgradeParameterName);
			Assert.Equal(2, hero.weapon.upgradeIndex);
			Assert.Equal(1000 - 40 - 80, hero.GetItemAmount("item_sc"));
			Upgrade(hero, "weapon_none", "weapon");
			Assert.Equal(880, hero.GetItemAmount("item_sc"));
		}

		[Fact]
		public void Progression_LevelAndSkillRules()
		{
			var hero = StartSingle();
			string id = hero.instanceID;
			Give(hero, "item_sc", 1000);
			Action<Hero.SkillType> raise = st => { QHEvents.SendS2S_UpgradeHeroSkill(id, st); EngineLoop.Step(); };
			// Aura needs the round attack first, and the hero's level 2
			raise(Hero.SkillType.Aura);
			Assert.Equal(0, hero.GetSkill(Hero.SkillType.Aura).skillLevel);
			raise(Hero.SkillType.RoundAttack);
			raise(Hero.SkillType.RoundAttack); // its second level needs level 2 too
			raise(Hero.SkillType.Aura);
			Assert.Equal(1, hero.GetSkill(Hero.SkillType.RoundAttack).skillLevel);
			Assert.Equal(0, hero.GetSkill(Hero.SkillType.Aura).skillLevel);
			Assert.False(hero.UseSkill(Hero.SkillType.Aura)); // not learned
			// levels stop at the table's last one, with the experience kept
			hero.AddExperience(1000);
			Assert.Equal(3, hero.level);
			Assert.Equal(650, hero.levelExperience);
			Assert.Equal(6, hero.unusedPoints);
			// a level the backpack can't pay (a metal) stays unlearned
			raise(Hero.SkillType.RoundAttack);
			Assert.Equal(1, hero.GetSkill(Hero.SkillType.RoundAttack).skillLevel);
			Give(hero, "item_metal", 1);
			raise(Hero.SkillType.RoundAttack);
			raise(Hero.SkillType.RoundAttack); // past its last level
			Assert.Equal(2, hero.GetSkill(Hero.SkillType.RoundAttack).skillLevel);
			Assert.Equal(0, hero.GetItemAmount("item_metal"));
			raise(Hero.SkillType.Aura);
			Assert.Equal(1000 - 20 - 50 - 40, hero.GetItemAmount("item_sc"));
			Assert.Equal(Hero.SkillType.Aura, hero.GetQuickSkill(1));
		}

		[Fact]
		public void GameParamManager_LoadsTables()
		{
			GameHost.Start();
			GameParamManager.Init();
			var sword = GameParamManager.GetWeapon("weapon_sword");
			Assert.Equal(3, sword.upgradeCount);
			Assert.Equal(14, sword.GetUpgrade(1).damage);
			Assert.Equal(40, PriceOf(sword.GetUpgrade(1).price, "item_sc"));
			Assert.Equal(2, PriceOf(sword.GetUpgrade(1).price, "item_metal"));
			Assert.Null(sword.GetUpgrade(3));
			Assert.Equal(new[] { "weapon_axe", "weapon_sword" }, GameParamManager.GetWeapons().OrderBy(x => x));
			Assert.Equal(250, GameParamManager.GetHero("hero_incognito").GetUpgrade(2).experience);
			Assert.Equal(5, GameParamManager.GetShield("shield_wood").GetUpgrade(1).block);
			Assert.Equal(4, GameParamManager.GetHat("hat_cap").GetUpgrade(1).armor);
			Assert.Equal(30, GameParamManager.GetItem("item_potion_heal").value);
			Assert.Equal(40, GameParamManager.GetEnemy("enemy_skeleton").health);
			Assert.Equal("item_key", GameParamManager.GetInteractable("inter_door_locked").needed_item);
			Assert.Equal(15, GameParamManager.GetHP("hp_barrel").health);
			Assert.NotNull(GameParamManager.GetPet("pet_skill_kotopes"));
		}

		[Fact]
		public void GameParamManager_UpgradesPricesAndDrops()
		{
			GameHost.Start();
			GameParamManager.Init();
			var backpack = GameParamManager.GetHerobackpack("Backpack");
			Assert.Equal(new[] { 12, 16, 20 }, Enumerable.Range(0, 3).Select(i => backpack.GetUpgrade(i).slotCount));
			Assert.Null(backpack.GetUpgrade(0).price); // nothing to pay: no price
			Assert.Equal(2, ((Price)backpack.GetUpgrade(1).price).priceCount);
			// unknown or empty ids give nothing
			Assert.Null(GameParamManager.GetWeapon("weapon_none"));
			Assert.Null(GameParamManager.GetItem(""));
			// prices scale by the multiplier, rounded up
			Price.priceMultiplier = 1.5f;
			try
			{
				Assert.Equal(5, PriceOf(GameParamManager.GetWeapon("weapon_axe").GetUpgrade(0).price, "item_wood"));
			}
			finally
			{
				Price.priceMultiplier = 1f;
			}
			// drops: a row with an id starts a drop, the rows after it are its items
			var drops = GameParamManager.GetDrops();
			Assert.Equal(new[] { "drop_spider", "drop_skeleton" }, drops.Select(d => d[0].id));
			Assert.Equal(new[] { "item_sc", "item_potion_heal", "item_metal" }, drops[1].Select(d => d.item));
			Assert.Equal("item_potion_heal", GameParamManager.GetDropItems().Single().item);
		}

		[Fact]
		public void Price_AddAndSum()
		{
			GameHost.Start();
			var a = new Price();
			a.AddPrice("item_sc", 5);
			a.AddPrice("item_sc", 3);
			a.AddPrice("item_wood", 0); // ignored
			a.AddPrice("", 4); // ignored
			var b = new Price();
			b.AddPrice("item_wood", 2);
			var sum = a + b;
			Assert.Equal(2, sum.priceCount);
			Assert.Equal(8, PriceOf(sum, "item_sc"));
			Assert.Equal(2, PriceOf(sum, "item_wood"));
		}

		[Fact]
		public void DropManager_DropWithExclusions()
		{
			GameHost.Start();
			GameParamManager.Init();
			var dm = new DropManager();
			dm.Init(GameParamManager.GetDropItems(), GameParamManager.GetDrops());
			bool potionSeen = false;
			for (int i = 0; i < 200; i++)
			{
				var drop = dm.Drop("drop_skeleton");
				Assert.InRange(drop["item_sc"], 2, 5); // always dropped
				Assert.Equal(2, drop.Count); // and one of the others
				if (potionSeen)
				{
					Assert.False(drop.ContainsKey("item_potion_heal")); // excluded for the next drop
					Assert.InRange(drop["item_metal"], 1, 2);
					break;
				}
				potionSeen = drop.ContainsKey("item_potion_heal");
			}
			Assert.True(potionSeen);
			Assert.Null(dm.Drop("drop_none"));
		}

		static Drops.Params Row(string id, float prob, string item, int count, int count2, float subProb, int always = 0)
		{
			return new Drops.Params { id = id, prob = prob, item = item, count = count, count2 = count2, sub_prob = subProb, always = always };
		}

		[Fact]
		public void DropManager_ExclusionCountsAndCrystals()
		{
			GameHost.Start();
			var dm = new DropManager();
			dm.Init(
				new[] { new DropItems.Params { item = "item_potion_heal", next_drop = 2, next_drop2 = 2 } },
				new[] {
					new[] { Row("d_potion", 1, "item_potion_heal", 1, 1, 1) },
					new[] { Row("d_never", 0, "item_sc", 1, 1, 1) },
					new[] { Row("d_crystal", 1, "item_crystal_red", 3, 0, 1) },
				});
			// skipped for exactly the next two drops, then back
			Assert.Equal(1, dm.Drop("d_potion")["item_potion_heal"]);
			Assert.Null(dm.Drop("d_potion"));
			Assert.Null(dm.Drop("d_potion"));
			Assert.NotNull(dm.Drop("d_potion"));
			// without exclusions it always drops
			dm.enableExclusions = false;
			Assert.NotNull(dm.Drop("d_potion"));
			Assert.Null(dm.Drop("d_never"));
			// count2 below count means count; crystals scale by the multiplier
			Assert.Equal(3, dm.Drop("d_crystal")["item_crystal_red"]);
			Drop.crystalDropMultiplier = 2f;
			try
			{
				Assert.Equal(6, dm.Drop("d_crystal")["item_crystal_red"]);
			}
			finally
			{
				Drop.crystalDropMultiplier = 1f;
			}
		}

		[Fact]
		public void SpawnManager_SpawnLevels()
		{
			GameHost.Start();
			var reader = new DataReader<string>(new AssetDataReader("Core"), new DataSerializer_Json());
			var spawns = new SpawnManager(reader.Load<SpawnsData>("Spawns"));
			Assert.Equal("enemy_spider", spawns.CalculateSpawn("spawn_forest", 1, false));
			for (int i = 0; i < 20; i++)
				Assert.Contains(spawns.CalculateSpawn("spawn_forest", 9, false), new[] { "enemy_spider", "enemy_skeleton" });
			Assert.Null(spawns.CalculateSpawn("spawn_none", 1, false));
			Assert.Null(spawns.CalculateSpawn(null, 1, false));
		}

		[Fact]
		public void SpawnManager_LevelChoiceAndDungeon()
		{
			GameHost.Start();
			var data = Serializer.Deserialize<SpawnsData>(@"{ ""spawns"": { ""s"": { ""spawnLevels"": [
				{ ""heroLevel"": 2, ""items"": [ { ""itemID"": ""low"", ""itemIDDun"": ""low_dun"", ""prob"": 1 } ] },
				{ ""heroLevel"": 5, ""items"": [ { ""itemID"": ""off"", ""prob"": 0 } ] },
				{ ""heroLevel"": 8, ""items"": [ { ""itemID"": ""high"", ""prob"": 1 } ] } ] } } }");
			var spawns = new SpawnManager(data);
			Assert.Equal("low", spawns.CalculateSpawn("s", 2, false));
			Assert.Equal("low_dun", spawns.CalculateSpawn("s", 2, true));
			Assert.Null(spawns.CalculateSpawn("s", 3, false)); // the first level at or above the hero's: nothing with a probability
			Assert.Equal("high", spawns.CalculateSpawn("s", 6, true)); // no dungeon id: the usual one
			Assert.Equal("high", spawns.CalculateSpawn("s", 20, false)); // above the table: its last level
		}

		[Fact]
		public void ExperienceData_Levels()
		{
			GameHost.Start();
			var reader = new DataReader<string>(new AssetDataReader("Core"), new DataSerializer_Json());
			var exp = reader.Load<ExperienceData>("Experience");
			Assert.Equal(50, exp.GetExperience("exp_quest_small"));
			Assert.Equal(200, exp.GetExperience("exp_quest_big"));
			Assert.Equal(0, exp.GetExperience("exp_none"));
		}

		[Fact]
		public void QuickPanel_SetAndClearSlots()
		{
			GameHost.Start();
			var panel = new QuickPanel(3);
			Assert.True(panel.SetSlot(0, "potion"));
			Assert.True(panel.SetSlot(2, "potion")); // an item stands in one slot only
			Assert.Null(panel.GetItem(0));
			Assert.Equal("potion", panel.GetItem(2));
			Assert.False(panel.SetSlot(3, "bomb"));
			Assert.Null(panel.GetItem(-1));
			panel.SetSlot(1, "bomb");
			var back = Serializer.Deserialize<QuickPanel>(Serializer.Serialize(panel));
			Assert.Equal(new[] { null, "bomb", "potion" }, back.slots);
			back.SetSlot(1, null);
			back.ClearSlot(2);
			Assert.All(back.slots, Assert.Null);
		}

		[Fact]
		public void MoneyData_EnoughAndArithmetic()
		{
			GameHost.Start();
			var wallet = new MoneyData(10, 5, 0);
			var cost = new MoneyData(MoneyData.Type.Wood, 6);
			Assert.True(wallet.Insufficient(cost));
			Assert.True(wallet.Enough(new MoneyData(10, 5, 0)));
			var left = wallet - new MoneyData(4, 9, 0);
			Assert.Equal(6, left.coins);
			Assert.Equal(0, left.wood); // never below zero
			Assert.Equal(new MoneyData(20, 10, 0), wallet * 2);
			Assert.True((wallet + cost) == new MoneyData(10, 11, 0));
			Assert.True(new MoneyData(MoneyData.Type.HC, -3) == MoneyData.ZERO);
			Assert.False(wallet == null);
		}
	}
}
