/*
 * Models a player hero as an upgradable game item: level and experience, health and stat points,
 * equipment, a main backpack plus a camp chest created on first use, a quick panel, and a tree of
 * upgradable skills with cooldowns. Both the constructor and deserialization run Init, which
 * builds the upgrade parameters and fills in any missing collections. The skills dictionary stays
 * empty until InitHero binds it to SkillsData, so skill queries only work after that call. Methods
 * that change a backpack go through GetBackpackInt and, for the main backpack, refresh the
 * better-item and skill-upgrade notice flags. Many state changes finish by sending a QHEvents
 * message keyed by the hero's instanceID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using rpg.game;
using pellavel;
using pellavel.store;
using pellavel.store.helpers;
using pellavel.utils;
using UnityEngine;

namespace rpg.gameitem 
{
    [DataContract]
	public class Hero: UpgradableGameItem
	{
		/// <summary>
		/// Plain value holder for appearance choices; SetCustomisation stores a copy of the whole
		/// struct.
		/// </summary>
		public struct Customisation
		{
			public int hair { get; set; }
			public int glasses { get; set; }
			public int mask { get; set; }
			public int body { get; set; }
		}
		public interface ICustomisation
		{
			int hair { get; }
			int glasses { get; }
			int mask { get; }
			int body { get; }
		}
		public interface ISkill
		{
			SkillType skillType { get;}
			bool hasSkill { get; }
			int skillLevel { get; }
			bool onCooldown { get; }
			bool onSkill {get ;}
			float cooldownNormalized { get; }
			float value { get; }
			float value2{ get; }
			float pushBack { get; }
			float duration { get; }
			SkillsData.Skill.SkillLevelParams GetNextLevelParams ();
		}
		/// <summary>
		/// Runtime state of one hero skill: the serialized level plus the data row for that level,
		/// and the cooldown and active-effect end times measured on GameTime.gameTime.
		/// </summary>
		[DataContract]
		private class Skill : ISkill
		{
			private SkillsData.Skill m_skillData;
			/// <summary>
			/// Row of m_skillData.levels for the current level. At level 0 it holds levels[0], so
			/// heroLevel then reports what the first level requires.
			/// </summary>
			private SkillsData.Skill.SkillLevelParams m_skillParams;

			[DataMember]
			public int skillLevel { get; private set; }
			/// <summary>
			/// Level 0 means the skill has not been learned; learned levels start at 1.
			/// </summary>
			public bool hasSkill { get { return this.skillLevel > 0; } }
			public int heroLevel { get { return this.m_skillParams.hero_level; } }
			public SkillType skillType { get; private set; }
			public float pushBack { get { return this.m_skillParams.pushBack; } }
			public float value { get { return this.m_skillParams.value; } }
			public float value2 { get { return this.m_skillParams.value2; } }
			public float duration { get { return this.m_skillParams.duration; } }
			public double cooldownDuration { get { return this.m_skillParams.cooldown; } }
			public double cooldownEndTime { get; private set; }
			public double skillEndTime { get;  set; }
			/// <summary>
			/// Both timers compare an absolute end time with the current game time, so they expire
			/// without any update call.
			/// </summary>
			public bool onCooldown { get { return this.cooldownEndTime > GameTime.gameTime; } }
			public bool onSkill { get { return this.skillEndTime > GameTime.gameTime; } }

			/// <summary>
			/// Fraction of the cooldown still left: 1 right after ResetCooldown, falling to 0.
			/// Example: a cooldown of 10 with 4 seconds left gives 0.4. Once the end time has
			/// passed it returns 0.
			/// </summary>
			public float cooldownNormalized
			{
				get
				{
					double delta = this.cooldownEndTime - GameTime.gameTime;
					if (delta <= 0)
						return 0;
					return (float)(delta / this.cooldownDuration);
				}
			}

			private Skill() { }
			public Skill(SkillType sk, SkillsData.Skill skill)
			{
				this.skillLevel = 0;
				this.Init(sk, skill);
			}
			/// <summary>
			/// Called by the constructor and again by InitHero after deserialization, because the
			/// data row and parameters are not serialized. It keeps skillLevel and picks
			/// levels[skillLevel - 1], or levels[0] when skillLevel is 0.
			/// </summary>
			public void Init(SkillType sk, SkillsData.Skill skill)
			{
				this.skillType = sk;
				this.m_skillData = skill;
				m_skillParams = this.skillLevel > 0 ? this.m_skillData.levels[this.skillLevel - 1] : this.m_skillData.levels[0];
			}

			/// <summary>
			/// Takes a 1-based level. Example: with 3 level rows, SetSkillLevel(3) uses levels[2]
			/// and sets skillLevel to 3. SetSkillLevel(4) and SetSkillLevel(0) return false and
			/// change nothing.
			/// </summary>
			public bool SetSkillLevel(int newLevel)
			{
				--newLevel; // 0 - нет скила
				if (newLevel < 0 || newLevel >= this.m_skillData.levels.Length)
					return false;
				this.skillLevel = newLevel + 1; // 0 - нет скила
				this.m_skillParams = this.m_skillData.levels[newLevel];
				return true;
			}

			public void ResetCooldown()
			{
				// Starts a full cooldown from the current game time; UseSkill calls this before
				// setting the effect end time.
				this.cooldownEndTime = GameTime.gameTime + this.cooldownDuration;
			}

			public void ClearCooldown()
			{
				// Sets the end time to now, so onCooldown is false immediately and
				// cooldownNormalized returns 0.
				this.cooldownEndTime = GameTime.gameTime;
			}

			/// <summary>
			/// Because levels is 0-based and skillLevel is 1-based, levels[skillLevel] is the row
			/// for the next level. Example: skillLevel 0 gives levels[0]. At the last level it
			/// returns null.
			/// </summary>
			public SkillsData.Skill.SkillLevelParams GetNextLevelParams()
			{
				if (this.skillLevel >= this.m_skillData.levels.Length)
					return null;
				return this.m_skillData.levels[this.skillLevel];
			}
		}
		/// <summary>
		/// Static skill table keyed by SkillType. Inside this class the name Skill refers to the
		/// nested data class, not the hero's private runtime Skill.
		/// </summary>
		[DataContract]
		public class SkillsData
		{
			[DataMember]
			public Dictionary<SkillType, Skill> skills { get; private set; }
			
			public SkillsData()
			{

			}

			[DataContract]
			public class Skill
			{
				[DataMember]
				public SkillType skillType { get; private set; }
				[DataMember]
				public Skill.SkillLevelParams[] levels { get; private set; }

				public Skill()
				{
					AotHelper.EnsureList<Skill.SkillLevelParams>();
				}

				[DataContract]
				public class SkillLevelParams
				{
					[DataMember]
					public int hero_level { get; private set; }
					[DataMember]
					public float value { get; private set; }
					[DataMember]
					public float value2 { get; private set; }
					[DataMember]
					public float duration { get; private set; }
					[DataMember]
					public float cooldown { get; private set; }
					[DataMember]
					public float pushBack { get; private set; }
					[DataMember]
					public Dictionary<string, int> upgradeCost { get; private set; }
				}
			}
		}
		public enum PointType
		{
			Health,
			Damage,
			Armor,
			Block
		}
		public enum SkillType
		{
			None,
			PowerAttack,
			RoundAttack,
			Aura,
			Freeze,
			LightingAttack,
			TornadoAttack,
			FireAttack,
			PoisonAttack,
			Speed,
			Invisible,
			UnleashHounds,
			Ghosts,
			Duplicate,
			Invul
		}
		public enum BackpackType
		{
			None,
			Backpack,
			CampChest
		}
		public enum BackpackSortingType
		{
			None,
			Packing,
			IWHS,
			WHSI

		}
		/// <summary>
		/// These names equal the enum's ToString results, so CheckBackpackSlotCount and
		/// GetBackpackInt can build parameter names from a BackpackType and GetParameter will match
		/// them.
		/// </summary>
		public static readonly string BACKPACK_UPGRADE_PARAMETER_NAME = BackpackType.Backpack.ToString();
		public static readonly string CAMPCHEST_UPGRADE_PARAMETER_NAME = BackpackType.CampChest.ToString();
		/// <summary>
		/// Each health point adds this much to maxHealth; see maxHealth.
		/// </summary>
		public const int HEALTH_POINT_COST = 5;
		public const int DAMAGE_POINT_COST = 1;
		public const int ARMOR_POINT_COST = 1;
		public const int BLOCK_POINT_COST = 1;
		public const int QUICK_SKILL_SLOT_COUNT = 3;
		public const int QUICK_SLOT_COUNT = 4;

		public const string UNEQUIPPED_SHIELD_ITEMID = "no_shield";
		public const string UNEQUIPPED_HAT_ITEMID = "no_hat";

		[DataMember]
		public float health { get; private set; }
		[DataMember]
		public int levelExperience { get; private set; }
		[DataMember]
		public bool newLevel { get; private set; }
		[DataMember]
		public bool betterItem { get; private set; }
		[DataMember]
		public bool newSkillUpgrade { get; private set; }

		/// <summary>
		/// Skill types that can currently be upgraded, kept in step by UpdateNewSkills;
		/// newSkillUpgrade is its UI notice flag.
		/// </summary>
		[DataMember]
		public List<SkillType> newSkillUpgrades = new List<SkillType>();

		/// <summary>
		/// Weapon used whenever no other weapon is equipped; PutToBackpack sets it from the first
		/// weapon picked up.
		/// </summary>
		[DataMember]
		public Weapon defaultWeapon { get; private set; }

		/// <summary>
		/// Main backpack, kept apart from the backpacks dictionary, which holds only the other
		/// backpack types (in practice the camp chest).
		/// </summary>
		[DataMember]
		private Backpack m_backpack;
		[DataMember]
		private Dictionary<BackpackType, Backpack> backpacks;
		[DataMember]
		private QuickPanel m_quickPanel;

		[DataMember]
		private Weapon equippedWeapon;
		[DataMember]
		private Hat equippedHat;
		[DataMember]
		private Shield equippedShield;

		/// <summary>
		/// Points spent through UsePoint, added on top of the per-level base values from
		/// heroParams.
		/// </summary>
		[DataMember]
		private int healthPoints { get; set; }
		[DataMember]
		private int damagePoints { get; set; }
		[DataMember]
		private int armorPoints { get; set; }
		[DataMember]
		private int blockPoints { get; set; }
		[DataMember]
		public int unusedPoints { get; private set; }

		[DataMember]
		private Dictionary<SkillType, Skill> skills { get; set; }
		/// <summary>
		/// Three quick skill slots, where SkillType.None marks an empty slot; SetQuickSkill keeps
		/// each skill in at most one slot.
		/// </summary>
		[DataMember]
		private SkillType[] quickSkills { get; set; }

		/// <summary>
		/// Holds the hero-level, camp-chest and backpack parameters in that order; it is not
		/// serialized and Init rebuilds it.
		/// </summary>
		private IUpgradeParameter[] m_upgrades;
		private UpgradeParameter<GameParamManager.HeroUpgrade> m_heroUpgrades;
		private GameParamManager.BackpackUpgradeParameter m_campChestUpgrades;
		private GameParamManager.BackpackUpgradeParameter m_backpackUpgrades;
		/// <summary>
		/// Sort-order tables shared by all heroes and filled once by InitBackpackSorting. They are
		/// indexed by an enum's integer value, which assumes those values run from zero without
		/// gaps.
		/// </summary>
		private static int[] m_sortOrderIWHS = new int[Enum.GetValues(typeof(GameItem.Type)).Length];
		private static int[] m_sortOrderWHSI = new int[Enum.GetValues(typeof(GameItem.Type)).Length];
		private static int[] m_itemTypeSortOrder = new int[Enum.GetValues(typeof(Item.ItemType)).Length];
		private SkillsData m_skillsData;
		private static bool m_sortingInitialized = false;

		[DataMember]
		public Customisation customisation { get; private set; }

		/// <summary>
		/// The cast to GameItem uses its bool conversion to test whether a weapon is equipped;
		/// otherwise the default weapon stands in.
		/// </summary>
		public Weapon weapon { get { return (GameItem)this.equippedWeapon ? this.equippedWeapon : this.defaultWeapon; } }
		public Hat hat { get { return this.equippedHat; } }
		public Shield shield { get { return this.equippedShield; } }
		public UpgradableGameItem campChestGameItem { get; private set; }
		public UpgradableGameItem backpackGameItem { get; private set; }

		public float damage { get { return this.heroParams.damage + this.damagePoints; } }
		public float fullDamage { get { return this.damage + ((GameItem)this.weapon ? this.weapon.damage : 0); } }
		public float armor { get { return this.heroParams.armor + this.armorPoints; } }
		public float fullArmor { get { return this.armor + ((GameItem)this.hat ? this.hat.armor : 0); } }
		/// <summary>
		/// Block has a base of 1 rather than a per-level value from heroParams.
		/// </summary>
		public float block { get { return 1f + this.blockPoints; } }
		public float fullBlock { get { return this.block + ((GameItem)this.shield ? this.shield.block : 0); } }
		public bool alive { get { return this.health > 0; } }

		public float radius { get { return 0.35f; } }
		public float meleeAttackDistance { get { return 0.35f; } }
		/// <summary>
		/// Example: base health 100 with 3 health points gives 100 + 3 * 5 = 115.
		/// </summary>
		public int maxHealth { get { return this.heroParams.health + this.healthPoints * HEALTH_POINT_COST; } }
		/// <summary>
		/// upgradeIndex is 0-based, so level starts at 1.
		/// </summary>
		public int level { get { return upgradeIndex + 1; } }
		public IBackpack backpack { get { return this.m_backpack; } }
		public IQuickPanel quickPanel { get { return this.m_quickPanel; } }
		/// <summary>
		/// Rounds up so a hero with a fraction of health left shows at least 1, and shows 0 for
		/// negative health. Example: 0.2 becomes 1, and -3.5 becomes -3, which is then clamped to
		/// 0.
		/// </summary>
		public int uiHealth
		{
			get
			{
				int result = (int)Math.Ceiling(health);
				return result < 0 ? 0 : result;
			}
		}

		/// <summary>
		/// Levels up as many times as the added experience allows, carrying leftover experience
		/// forward. Example: with 80 stored, adding 50 gives 130. If the next level needs 100, the
		/// hero levels up with 30 left; if the level after needs 200, the loop stops. The loop also
		/// stops when there is no next level (cost 0) or SetUpgradeIndex refuses. Each level-up
		/// refills health only if the hero is alive, grants that level's points and raises
		/// newLevel.
		/// </summary>
		public void AddExperience(int experience)
		{
			if (experience <= 0)
				return;
			levelExperience += experience;
			QHEvents.SendS2S_ExperienceAdded(instanceID, experience);

			while (true)
			{
				// Called on each pass because level changes after every successful
				// SetUpgradeIndex.
				int nextLevelExperience = GetNextLevelExperience();
				if (nextLevelExperience > 0 && levelExperience >= nextLevelExperience && SetUpgradeIndex(UPGRADE_PARAMETER_NAME, upgradeIndex + 1))
				{
					levelExperience -= nextLevelExperience;
					if (alive)
						health = maxHealth;
					AddHeroPoints(heroParams.points);
					newLevel = true;
				}
				else
					break;
			}
		}
		
		/// <summary>
		/// GetHeroLevel(level + 1) reads upgrade index upgradeIndex + 1. That next row's experience
		/// is the amount needed to reach it; 0 means the hero is at the top level.
		/// </summary>
		public int GetNextLevelExperience()
		{
			GameParamManager.HeroUpgrade nextLevel = GetHeroLevel (level + 1);
			if (nextLevel == null)
				return 0;
			return nextLevel.experience;
		}

		public bool HasItem(string entityID)
		{
			return GetItemAmount(entityID) > 0;
		}

		/// <summary>
		/// Checks the main backpack first. Otherwise an equipped weapon, hat or shield whose
		/// instanceID matches counts as 1, and the weapon check includes the default weapon. The
		/// camp chest is not searched.
		/// </summary>
		public int GetItemAmount(string entityID)
		{
			if(string.IsNullOrEmpty(entityID))
				return 0;

			int amount = m_backpack.GetAmount(entityID);
			if (amount > 0)
				return amount;

			if ((GameItem)this.weapon && this.weapon.instanceID == entityID)
				return 1;
			if ((GameItem)this.hat && this.hat.instanceID == entityID)
				return 1;
			if ((GameItem)this.shield && this.shield.instanceID == entityID)
				return 1;

			return 0;
		}

		/// <summary>
		/// Same search order as GetItemAmount: a non-empty main-backpack slot, then the effective
		/// weapon, the hat and the shield.
		/// </summary>
		public GameItem GetItem(string entityID)
		{
			if(string.IsNullOrEmpty(entityID))
				return null;

			IBackpackSlot slot = m_backpack.GetSlot(entityID);
			if (slot != null && !slot.empty)
				return slot.item;

			if ((GameItem)this.weapon && this.weapon.instanceID == entityID)
				return this.weapon;
			if ((GameItem)this.hat && this.hat.instanceID == entityID)
				return this.hat;
			if ((GameItem)this.shield && this.shield.instanceID == entityID)
				return this.shield;

			return null;
		}

		public IBackpack GetBackpack(BackpackType backpackType)
		{
			return GetBackpackInt(backpackType);
		}

		/// <summary>
		/// The quick panel stores entity IDs, not slot indexes, so the ID is found in the main
		/// backpack again on each use; an item that has left the backpack makes this return false.
		/// </summary>
		public bool UseQuickPanelItem(int slotIndex)
		{
			if (!this.alive)
				return false;

			string entityID = m_quickPanel.GetItem(slotIndex);
			if (string.IsNullOrEmpty(entityID))
				return false;

			int backpackIndex = m_backpack.GetSlotIndex(entityID);
			if (backpackIndex == -1)
				return false;

			return UseBackpackItem(BackpackType.Backpack, backpackIndex);
		}

		/// <summary>
		/// Only Item-type entries can be used. Heal items lose one unit first and heal only if that
		/// take succeeds. Bombs and torches stay in the backpack and instead trigger a take-to-hand
		/// event. Every other type returns false.
		/// </summary>
		public bool UseBackpackItem(BackpackType backpackType, int backpackSlotIndex)
		{
			if (!this.alive)
				return false;

			Backpack backpack = GetBackpackInt(backpackType);
			if (backpack == null)
				return false;

			IBackpackSlot slot = backpack.GetSlot(backpackSlotIndex);
			if (slot == null || slot.empty)
				return false;
			
			GameItem gi = slot.item;
			switch (gi.type)
			{
				case GameItem.Type.Item:
					Item.ItemType itemType = gi.asItem.itemType;
					switch (itemType)
					{
						case Item.ItemType.Heal:
							if (!TakeFromBackpack(backpackType, gi.instanceID, 1))
								return false;
							return Heal(gi);
						case Item.ItemType.Bomb:
						case Item.ItemType.Torch:
							QHEvents.SendA2M_TakeToHandFromBackpack(instanceID, new QHEvents.TakeToHandFromBackpackParams() { type = backpackType, entityID = gi.instanceID });
							QHEvents.SendS2S_ItemUsed(instanceID, gi.instanceID);
							return true;
					}

					return false;
			}

			return false;
		}

		/// <summary>
		/// An empty or null entityID clears the slot. A non-empty ID must be in the main backpack
		/// and pass GameUtils.IsQuickPanelItem before it is stored.
		/// </summary>
		public bool SetQuickPanelItem(int slotIndex, string entityID)
		{
			// Clear item
			if (string.IsNullOrEmpty(entityID))
			{
				if (!m_quickPanel.SetSlot(slotIndex, entityID))
					return false;

				QHEvents.SendS2S_QuickPanelItemSet(instanceID, new QHEvents.SetQuickPanelItemParams() { slot = slotIndex, enityID = entityID });
				return true;
			}

			// Set item
			IBackpackSlot slot = m_backpack.GetSlot(entityID);
			if (slot == null || !GameUtils.IsQuickPanelItem(slot.item))
				return false;

			if (!m_quickPanel.SetSlot(slotIndex, entityID))
				return false;

			QHEvents.SendS2S_QuickPanelItemSet(instanceID, new QHEvents.SetQuickPanelItemParams() { slot = slotIndex, enityID = entityID });
			return true;
		}

		/// <summary>
		/// A slotIndex of -1 takes from any slot holding the entity. Changes to the main backpack
		/// re-check the better-item flag and skill-upgrade notices, because skill upgrade costs are
		/// counted in that backpack.
		/// </summary>
		public bool TakeFromBackpack(BackpackType backpackType, string entityID, int amount, int slotIndex = -1)
		{
			Backpack backpack = GetBackpackInt(backpackType);
			if (backpack == null)
				return false;

			if (slotIndex != -1)
			{
				if (!backpack.Take(entityID, amount, slotIndex))
					return false;
			}
			else
			{
				if (!backpack.Take(entityID, amount))
					return false;
			}

			if (backpackType == BackpackType.Backpack)
			{
				UpdateBetterItemsOnTake();
				UpdateNewSkills();
			}

			QHEvents.SendS2S_TakenFromBackpack(instanceID, new QHEvents.TakeFromBackpackParams() { type = backpackType, entityID = entityID, amount = amount });
			return true;
		}

		/// <summary>
		/// Rejects missing items, non-positive amounts and quest items before choosing a backpack.
		/// </summary>
		public bool PutToBackpack(BackpackType backpackType, GameItem gi, int amount, int slotIndex = -1)
		{
			if (!gi || amount <= 0 || Game.IsQuestItem(gi))
				return false;

			Backpack backpack = GetBackpackInt(backpackType);
			if (backpack == null)
				return false;

			// Hardcode logic: if there is no any weapon, put first weapon as default weapon
			if (backpackType == BackpackType.Backpack &&
				!(GameItem)this.defaultWeapon && gi.type == GameItem.Type.Weapon)
			{
				this.defaultWeapon = (Weapon)gi;
				QHEvents.SendS2S_ItemEquipped(instanceID, this.defaultWeapon.instanceID);
				return true;
			}

			if (slotIndex >= 0)
			{
				if (!backpack.Put(gi, amount, slotIndex))
					return false;
			}
			else
			{
				if (!backpack.Put(gi, amount))
					return false;
				slotIndex = backpack.GetSlotIndex(gi.instanceID);
			}

			if (backpackType == BackpackType.Backpack)
			{
				UpdateBetterItemsOnPut(gi.instanceID);
				UpdateNewSkills();
			}

			QHEvents.SendS2S_OnPutToBackpack(instanceID, QHEvents.PutToBackpackParams.Create(backpackType, gi, amount));

			return true;
		}

		/// <summary>
		/// Swapping a slot with itself, or two empty slots, returns false and sends no event.
		/// </summary>
		public bool SwapBackpackSlots(BackpackType backpackType, int slot1, int slot2)
		{
			if (slot1 == slot2)
				return false;

			Backpack backpack = GetBackpackInt(backpackType);
			if (backpack == null)
				return false;

			IBackpackSlot s1 = backpack.GetSlot(slot1);
			IBackpackSlot s2 = backpack.GetSlot(slot2);
			if (s1 == null || s2 == null)
				return false;
			if (s1.empty && s2.empty)
				return false;

			// When both slots hold the same item, the stack is moved with Put into slot2 and Take
			// from slot1 instead of swapped with SwapSlots.
			if (s1.item == s2.item)
			{
				backpack.Put(s1.item, s1.amount, slot2);
				backpack.Take(s1.item, s1.amount, slot1);
			}
			else if (!backpack.SwapSlots(slot1, slot2))
				return false;
			
			QHEvents.SendS2S_BackpackSlotsSwapped(this.instanceID, new QHEvents.SwapBackpackSlotsParams()
			{
				type1 = backpackType,
				slot1 = slot1,
				type2 = backpackType,
				slot2 = slot2
			});

			return true;
		}

		/// <summary>
		/// After a camp-chest or backpack upgrade, copies the hero's upgrade indexes onto the two
		/// proxy items and grows the backpacks to match.
		/// </summary>
		public void UpdateAfterUpgrade()
		{
			CheckBackpackSlotCount(BackpackType.CampChest, campChestGameItem);
			CheckBackpackSlotCount(BackpackType.Backpack, backpackGameItem);
		}

		/// <summary>
		/// Raises slotCount to the configured count for the current upgrade index and never lowers
		/// it. Example: a backpack with 8 slots and an upgrade entry of 12 grows to 12; an entry of
		/// 6 leaves it at 8.
		/// </summary>
		private void CheckBackpackSlotCount(BackpackType type, UpgradableGameItem gameItem)
		{
			string paramName = type.ToString();
			int upgradeIndex = GetUpgradeIndex(paramName);
			gameItem.SetUpgradeIndex(paramName, upgradeIndex);

			IUpgradeParameter param = GetParameter(paramName);
			if (param != null)
			{
				GameParamManager.BackpackUpgrade paramsUpgrade = param.GetUpgrade(upgradeIndex) as GameParamManager.BackpackUpgrade;
				Backpack backpack = GetBackpackInt(type);
				if (paramsUpgrade != null && backpack.slotCount < paramsUpgrade.slotCount)
					backpack.IncreaseSlotCount(paramsUpgrade.slotCount);
			}
		}

		/// <summary>
		/// Returns m_backpack for Backpack. Other types come from the backpacks dictionary, and
		/// only CampChest is created on demand; None or any other missing type gives null.
		/// </summary>
		private Backpack GetBackpackInt(BackpackType backpackType)
		{
			if (backpackType == BackpackType.Backpack)
				return m_backpack;

			Backpack backpack;

			if (!this.backpacks.TryGetValue(backpackType, out backpack))
			{
				if (backpackType != BackpackType.CampChest)
					return null;

				IUpgradeParameter campParam = GetParameter(backpackType.ToString());
				// Capacity falls back to 6 when the camp-chest parameter or its first upgrade row
				// is missing.
				int campCapacity = 6;
				if (campParam != null)
				{
					GameParamManager.BackpackUpgrade paramsUpgrade = campParam.GetUpgrade(0) as GameParamManager.BackpackUpgrade;
					if (paramsUpgrade != null)
						campCapacity = paramsUpgrade.slotCount;
				}

				backpack = new Backpack(campCapacity);
				// The chest is stored before it is seeded, and seeding happens only once, on this
				// first creation: one torch, two heal potions and one skin.
				this.backpacks.Add(backpackType, backpack);
				backpack.Put(GameItemManager.CreateGameItem("item_torch"), 1);
				backpack.Put(GameItemManager.CreateGameItem("item_potion_heal"), 2);
				backpack.Put(GameItemManager.CreateGameItem("item_skin"), 1);
			}

			return backpack;
		}

		/// <summary>
		/// Reads the main backpack only; returns null for a missing slot or an item that is not a
		/// T.
		/// </summary>
		private T GetFromBackpack<T>(int slotIndex) where T: GameItem
		{
			IBackpackSlot slot = m_backpack.GetSlot(slotIndex);
			if(slot == null)
				return null;

			return slot.item as T;
		}

		/// <summary>
		/// Static and run once for all heroes. Types not listed here keep int.MaxValue and so sort
		/// after the listed ones. The two schemes differ only in whether items come before or after
		/// weapon, hat and shield.
		/// </summary>
		private void InitBackpackSorting()
		{
			if (m_sortingInitialized)
				return;

			pellavel.utils.Array.Fill(m_sortOrderIWHS, int.MaxValue);
			m_sortOrderIWHS[(int)GameItem.Type.Item] = 0;
			m_sortOrderIWHS[(int)GameItem.Type.Weapon] = 1;
			m_sortOrderIWHS[(int)GameItem.Type.Hat] = 2;
			m_sortOrderIWHS[(int)GameItem.Type.Shield] = 3;

			pellavel.utils.Array.Fill(m_sortOrderWHSI, int.MaxValue);
			m_sortOrderWHSI[(int)GameItem.Type.Weapon] = 1;
			m_sortOrderWHSI[(int)GameItem.Type.Hat] = 2;
			m_sortOrderWHSI[(int)GameItem.Type.Shield] = 3;
			m_sortOrderWHSI[(int)GameItem.Type.Item] = 4;

			pellavel.utils.Array.Fill(m_itemTypeSortOrder, int.MaxValue);
			m_itemTypeSortOrder[(int)Item.ItemType.Heal] = 0;
			m_itemTypeSortOrder[(int)Item.ItemType.Craft] = 1;

			m_sortingInitialized = true;
		}
		/// <summary>
		/// BackpackSortingType.None returns false without an event. Packing uses the backpack's own
		/// Pack, and the other two sort with the matching static order table.
		/// </summary>
		public bool SortBackpack(BackpackType backpackType, BackpackSortingType sortingType)
		{
			Backpack backpack = GetBackpackInt(backpackType);
			if (backpack == null)
				return false;

			switch (sortingType)
			{
				case BackpackSortingType.None:
					return false;
				case BackpackSortingType.Packing:
					backpack.Pack();
					break;
				case BackpackSortingType.IWHS:
					backpack.Sort((IBackpackSlot s1, IBackpackSlot s2) => { return Sort(s1, s2, m_sortOrderIWHS); });
					break;
				case BackpackSortingType.WHSI:
					backpack.Sort((IBackpackSlot s1, IBackpackSlot s2) => { return Sort(s1, s2, m_sortOrderWHSI); });
					break;
			}

			QHEvents.SendS2S_BackpackSlotsSorted(instanceID, backpackType);
			return true;
		}

		/// <summary>
		/// Comparator for Backpack.Sort. Empty slots go last. Two equal items are ordered by
		/// amount, smallest first. Otherwise order by type rank, then for two Items by
		/// CompareItems, then by itemID. Example under IWHS: a heal potion (Item, rank 0) comes
		/// before a weapon (rank 1); under WHSI the weapon comes first.
		/// </summary>
		private int Sort(IBackpackSlot s1, IBackpackSlot s2, int[] sortOrder)
		{
			GameItem item1 = s1.item;
			GameItem item2 = s2.item;

			if(!item1 || !item2)
			{
				if (!item1 && !item2)
					return 0;
				if(!item1)
					return 1;
				return -1;
			}

			if (item1 == item2)
				return s1.amount.CompareTo(s2.amount);

			int order1 = sortOrder[(int)item1.type];
			int order2 = sortOrder[(int)item2.type];
			if(order1 != order2)
				return order1.CompareTo(order2);

			if (item1.type == GameItem.Type.Item && item2.type == GameItem.Type.Item)
			{
				(bool, int) result = CompareItems(item1.asItem, item2.asItem);
				if (result.Item1)
					return result.Item2;
			}

			return item1.itemID.CompareTo(item2.itemID);
		}

		(bool, int) CompareItems(Item item1, Item item2)
		{
			int order1 = m_itemTypeSortOrder[(int)item1.itemType];
			int order2 = m_itemTypeSortOrder[(int)item2.itemType];
			if (item1.itemType == Item.ItemType.Heal && item1.itemValue < 0)
				order1 = int.MaxValue;
			if (item2.itemType == Item.ItemType.Heal && item2.itemValue < 0)
				order2 = int.MaxValue;
			if (order1 != order2)
				return (true, order1.CompareTo(order2));

			int w1 = CalculateItemSortWeight(item1);
			int w2 = CalculateItemSortWeight(item2);
			if (w1 != w2)
				return (true, w1.CompareTo(w2));

			return (false, 0);
		}
		/// <summary>
		/// Fixed weights for known item IDs, smallest first; unlisted IDs get int.MaxValue and
		/// therefore sort after all of them.
		/// </summary>
		private int CalculateItemSortWeight(Item item)
		{
			switch (item.itemID)
			{
				case "item_torch":
					return -1;
				case "item_bomb":
					return  0;
				case "item_crystal_blue":
					return  1;
				case "item_crystal_green":
					return  2;
				case "item_crystal_yellow":
					return  3;
				case "item_crystal_red":
					return  4;
				case "item_crystal_purple":
					return 5;
				case "item_crystal_red_purple":
					return 6;
				case "item_hc":
					return 7;
				case "item_sc":
					return 8;
				case "item_gold":
					return 9;
				case "item_silver":
					return 10;
				case "item_metal":
					return 11;
				case "item_skin":
					return 12;
				case "item_cloth":
					return 13;
				case "item_leather":
					return 14;
				case "item_wood":
					return 15;
				case "item_stone":
					return 16;
				case "item_shell":
					return 100;
				case "item_plume":
					return 101;
			}

			return int.MaxValue;
		}

		public override GameItem.Type type { get { return GameItem.Type.Hero; } }
		/// <summary>
		/// Price comes from the entry at index 1 of the first parameter in m_upgrades, which Init
		/// fills with the hero-level upgrades.
		/// </summary>
		public override IPrice price { get { return this.m_upgrades[0].upgrades[1].price; } }
		public override IUpgradeParameter[] parameters { get { return this.m_upgrades; } }
		/// <summary>
		/// Maps the three parameter names to the upgrade tables built in Init; any other name gives
		/// null.
		/// </summary>
		public override IUpgradeParameter GetParameter(string parameterID)
		{
			if (parameterID == UPGRADE_PARAMETER_NAME)
				return this.m_heroUpgrades;
			if (parameterID == CAMPCHEST_UPGRADE_PARAMETER_NAME)
				return this.m_campChestUpgrades;
			if (parameterID == BACKPACK_UPGRADE_PARAMETER_NAME)
				return this.m_backpackUpgrades;
			return null;
		}
		public override string upgradeParameterName { get { return UPGRADE_PARAMETER_NAME; } }
		public override int upgradeIndex { get { return GetUpgradeIndex(UPGRADE_PARAMETER_NAME); } }
		public GameParamManager.HeroUpgrade heroParams { get { return GetHeroLevel(this.level); } }

		/// <summary>
		/// Levels are 1-based and upgrade rows 0-based, so level 1 reads row 0.
		/// </summary>
		public GameParamManager.HeroUpgrade GetHeroLevel(int level)
		{
			return this.m_heroUpgrades.GetUpgrade(level - 1);
		}

		/// <summary>
		/// health can only be set after Init, because maxHealth reads heroParams from the upgrade
		/// tables that Init loads.
		/// </summary>
		public Hero(string itemID, string instanceID)
			: base(itemID, instanceID)
		{
			AotHelper.EnsureDictionary<BackpackType, Backpack>();
			AotHelper.EnsureDictionary<SkillType, Skill>();
			AotHelper.EnsureList<SkillType>();
			Init();
			this.health = this.maxHealth;
		}

		/// <summary>
		/// Does no setup of its own; the deserialized path relies on OnDeserialized calling Init.
		/// </summary>
		private Hero()
		{
		}

		protected override void OnDeserialized()
		{
			Init();
		}

		/// <summary>
		/// Safe to run more than once: each part is built only when missing. That lets deserialized
		/// data without some collections still end up complete. The proxy camp-chest and backpack
		/// items start at the hero's stored upgrade indexes, and a new main backpack gets the slot
		/// count from backpack upgrade 0.
		/// </summary>
		private void Init()
		{
			InitBackpackSorting();
			if (m_upgrades == null)
			{
				m_heroUpgrades = GameParamManager.GetHero(itemID);
				m_campChestUpgrades = GameParamManager.GetHerobackpack(CAMPCHEST_UPGRADE_PARAMETER_NAME);
				m_backpackUpgrades = GameParamManager.GetHerobackpack(BACKPACK_UPGRADE_PARAMETER_NAME);
				m_upgrades = new IUpgradeParameter[] { m_heroUpgrades, m_campChestUpgrades, m_backpackUpgrades };

				campChestGameItem = new CustomUpgradableGameItem(CAMPCHEST_UPGRADE_PARAMETER_NAME, instanceID, m_campChestUpgrades, GameItem.Type.Hero);
				int campUpgradeIndex = GetUpgradeIndex(CAMPCHEST_UPGRADE_PARAMETER_NAME);
				campChestGameItem.SetUpgradeIndex(CAMPCHEST_UPGRADE_PARAMETER_NAME, campUpgradeIndex);

				backpackGameItem = new CustomUpgradableGameItem(BACKPACK_UPGRADE_PARAMETER_NAME, instanceID, m_backpackUpgrades, GameItem.Type.Hero);
				int backpackUpgradeIndex = GetUpgradeIndex(BACKPACK_UPGRADE_PARAMETER_NAME);
				backpackGameItem.SetUpgradeIndex(BACKPACK_UPGRADE_PARAMETER_NAME, backpackUpgradeIndex);
			}

			if (m_backpack == null)
				m_backpack = new Backpack(m_backpackUpgrades.GetUpgrade(0).slotCount);

			if (m_quickPanel == null)
				m_quickPanel = new QuickPanel(QUICK_SLOT_COUNT);

			if (this.skills == null)
				this.skills = new Dictionary<SkillType, Skill>();

			if (this.quickSkills == null)
				this.quickSkills = new SkillType[QUICK_SKILL_SLOT_COUNT];

			if (this.backpacks == null)
				this.backpacks = new Dictionary<BackpackType, Backpack>();

			if (this.newSkillUpgrades == null)
				this.newSkillUpgrades = new List<SkillType>();
		}

		/// <summary>
		/// Must run after construction or deserialization before skills are used. Existing skills
		/// are rebound to their data rows, keeping their serialized levels, so every saved skill
		/// type must have an entry in skillsData.skills or the indexer throws. Each other type
		/// found in the data is then added at level 0.
		/// </summary>
		public void InitHero(SkillsData skillsData)
		{
			m_skillsData = skillsData;
			this.skills.ForEach(kv => kv.Value.Init(kv.Key, skillsData.skills[kv.Key]));
			foreach (SkillType st in Enum.GetValues(typeof(SkillType)))
			{
				SkillsData.Skill skillData;
				if (!this.skills.ContainsKey(st) && m_skillsData.skills.TryGetValue(st, out skillData))
				{
					Skill skill = new Skill(st, skillData);
					this.skills.Add(st, skill);
				}
			}
		}

		public void SetCustomisation(Customisation c)
		{
			this.customisation = c;
		}

		public bool UnequipWeapon()
		{
			return UnequipItem(ref this.equippedWeapon, this.defaultWeapon);
		}

		/// <summary>
		/// Unlike UnequipWeapon, drops the item without returning it to the backpack.
		/// </summary>
		public void DropWeapon()
		{
			this.equippedWeapon = null;
			QHEvents.SendS2S_ItemEquipped(instanceID, this.defaultWeapon ? this.defaultWeapon.instanceID : null);
		}

		public bool EquipWeapon(int backpackSlot)
		{
			return EquipItem(ref this.equippedWeapon, GameItem.Type.Weapon, backpackSlot, this.defaultWeapon);
		}

		public bool UnequipHat()
		{
			return UnequipItem(ref this.equippedHat, null);
		}

		public void DropHat()
		{
			this.equippedHat = null;
			QHEvents.SendS2S_ItemEquipped(instanceID, null);
		}

		public bool EquipHat(int backpackSlot)
		{
			return EquipItem(ref this.equippedHat, GameItem.Type.Hat, backpackSlot, null);
		}

		public bool UnequipShield()
		{
			return UnequipItem(ref this.equippedShield, null);
		}

		public void DropShield()
		{
			this.equippedShield = null;
			QHEvents.SendS2S_ItemEquipped(instanceID, null);
		}

		public bool EquipShield(int backpackSlot)
		{
			return EquipItem(ref this.equippedShield, GameItem.Type.Shield, backpackSlot, null);
		}

		/// <summary>
		/// Needs an empty main-backpack slot to return the item to. The equip event then reports
		/// the default item's ID, or null when there is none.
		/// </summary>
		private bool UnequipItem<T>(ref T equipped, T defaultItem) where T: GameItemInstance
		{
			if (!(bool)(GameItem)equipped)
				return false;

			if (!m_backpack.HasEmptySlot())
				return false;

			m_backpack.Put(equipped, 1);
			equipped = null;
			QHEvents.SendS2S_ItemEquipped(instanceID, (bool)defaultItem ? defaultItem.instanceID : null);

			return true;
		}

		/// <summary>
		/// An empty slot passes the type check, so equipping from it simply unequips. The previous
		/// item goes back into the freed slot unless it is the default item. Example: equipping a
		/// sword from slot 2 while wearing an axe clears slot 2 and puts the axe there.
		/// </summary>
		private bool EquipItem<T>(ref T equipped, GameItem.Type type, int backpackSlot, T defaultItem) where T:GameItemInstance
		{
			IBackpackSlot slot = m_backpack.GetSlot(backpackSlot);
			if (slot == null)
				return false;
			GameItem gi = slot.item;
			if (gi && gi.type != type)
				return false;

			m_backpack.ClearSlot(backpackSlot);

			if (((GameItem)equipped) && (!(GameItem)defaultItem || (GameItem)equipped != ((GameItem)defaultItem)))
				m_backpack.Put(equipped, 1, backpackSlot);

			equipped = gi as T;
			QHEvents.SendS2S_ItemEquipped(instanceID, (bool)gi ? gi.instanceID : (bool)defaultItem ? defaultItem.instanceID : null);

			return true;
		}

		/// <summary>
		/// Two sentinel IDs clear the shield or the hat. Any other ID creates a fresh item instance
		/// and equips it by type. Types other than weapon, hat and shield are not equipped, but the
		/// event still reports the new instance.
		/// </summary>
		public void EquipCoop(string itemID)
		{
			if(itemID == UNEQUIPPED_SHIELD_ITEMID)
			{
				equippedShield = null;
				QHEvents.SendS2S_ItemEquipped(instanceID, null);
				return;
			}
			if( itemID == UNEQUIPPED_HAT_ITEMID)
			{
				equippedHat = null;
				QHEvents.SendS2S_ItemEquipped(instanceID, null);
				return;
			}

			var item = GameItemManager.CreateGameItem(itemID);

			if (!item)
				return;

			switch (item.type)
			{
				case GameItem.Type.Weapon: this.equippedWeapon = item as Weapon; break;
				case GameItem.Type.Hat: this.equippedHat = item as Hat; break;
				case GameItem.Type.Shield: this.equippedShield = item as Shield; break;
			}

			QHEvents.SendS2S_ItemEquipped(instanceID, item.instanceID);
		}

		public void SetHealth(float _health)
		{
			this.health = _health;
		}

		/// <summary>
		/// Does nothing to a dead hero and caps health at maxHealth; there is no lower bound, so
		/// large damage can take health below zero.
		/// </summary>
		public void ChangeHealth(float _health, DamageType cause)
		{
			if(!this.alive)
				return;

			this.health += _health;
			if (this.health > this.maxHealth)
				this.health = this.maxHealth;
		}

		/// <summary>
		/// Always returns true. A positive value is recorded as Common and any other value as
		/// Magic.
		/// </summary>
		public bool Heal(float healValue, string healer)
		{
			ChangeHealth(healValue, healValue > 0 ? DamageType.Common : DamageType.Magic);
			QHEvents.SendS2S_Healed(instanceID, new QHEvents.HealParam() { value = healValue, healer = healer });
			return true;
		}

		/// <summary>
		/// Changes no health here; it only sends the heal request event with the item's value and
		/// an item-used event. UseBackpackItem removes the unit before calling this.
		/// </summary>
		private bool Heal(GameItem gi)
		{
			int healValue = 0;
			if ((bool)gi.asItem && gi.asItem.itemType == Item.ItemType.Heal)
				healValue = gi.asItem.itemValue;
			else
				return false;

			QHEvents.SendA2A_Heal(instanceID, new QHEvents.HealParam() { value = healValue, healer = gi.itemID });
			QHEvents.SendS2S_ItemUsed(instanceID, gi.instanceID);
			return true;
		}

		/// <summary>
		/// Spends one unused point. A health point also raises current health by the gain in
		/// maxHealth. Example: maxHealth 100 becoming 105 heals 5, but only while the hero is
		/// alive, because ChangeHealth does nothing otherwise.
		/// </summary>
		public bool UsePoint(PointType type)
		{
			if (this.unusedPoints <= 0)
				return false;
			switch (type)
			{
				case PointType.Health:
					int maxHealthBefore = this.maxHealth;
					this.healthPoints = UsePoint(this.healthPoints);
					if (this.maxHealth > maxHealthBefore)
						ChangeHealth(this.maxHealth - maxHealthBefore, DamageType.Unknown);
					break;
				case PointType.Damage:
					this.damagePoints = UsePoint(this.damagePoints);
					break;
				case PointType.Armor:
					this.armorPoints = UsePoint(this.armorPoints);
					break;
				case PointType.Block:
					this.blockPoints = UsePoint(this.blockPoints);
					break;
				default:
					return false;
			}
			return true;
		}

		/// <summary>
		/// Zero or negative amounts are ignored.
		/// </summary>
		public void AddHeroPoints(int points)
		{
			if (points > 0)
				unusedPoints += points;
		}

		/// <summary>
		/// Returns the increased counter; the caller must write it back to the matching field.
		/// </summary>
		private int UsePoint(int points)
		{
			if (this.unusedPoints <= 0)
				return points;
			--this.unusedPoints;
			return ++points;
		}

		public ISkill GetSkill(SkillType skill)
		{
			return GetSkillInt(skill);
		}

		public ISkill[] GetSkills()
		{
			return this.skills.Values.ToArray();
		}

		public const string UPGRADE_PARAMETER_NAME = "heroLevel";

		/// <summary>
		/// Needs a living hero and a learned skill that is not on cooldown. The cooldown starts and
		/// the effect window opens at the same moment.
		/// </summary>
		public bool UseSkill(SkillType skillType)
		{
			if (!alive)
				return false;

			Skill skill = GetSkillInt(skillType);
			if (skill == null || !skill.hasSkill || skill.onCooldown)
				return false;

			skill.ResetCooldown();
			skill.skillEndTime = GameTime.gameTime + skill.duration;
			QHEvents.SendS2S_HeroSkillUsed(instanceID, skillType);
			return true;
		}

		public void ClearSkillCoodowns()
		{
			this.skills.Values.ForEach(s => s.ClearCooldown());
		}

		/// <summary>
		/// Skills unlock as a tree with RoundAttack at the root: a skill is available only once its
		/// prerequisite has at least level 1. Invul, None and any type not listed are never
		/// available. Example: Freeze needs Aura, and Aura needs RoundAttack. The level check uses
		/// the skill's current row, which for an unlearned skill is the first level's requirement.
		/// </summary>
		public bool IsSkillAvailable(SkillType skillType)
		{
			SkillType prevSkillType;
			switch (skillType)
			{
				case SkillType.RoundAttack:
					prevSkillType = SkillType.None;
					break;
				case SkillType.Aura:
					prevSkillType = SkillType.RoundAttack;
					break;
				case SkillType.PowerAttack:
					prevSkillType = SkillType.Aura;
					break;
				case SkillType.FireAttack:
					prevSkillType = SkillType.PowerAttack;
					break;
				case SkillType.Freeze:
					prevSkillType = SkillType.Aura;
					break;
				case SkillType.LightingAttack:
					prevSkillType = SkillType.Freeze;
					break;
				case SkillType.TornadoAttack:
					prevSkillType = SkillType.LightingAttack;
					break;
				case SkillType.Speed:
					prevSkillType = SkillType.LightingAttack;
					break;
				case SkillType.PoisonAttack:
					prevSkillType = SkillType.Speed;
					break;
				case SkillType.Invisible:
					prevSkillType = SkillType.PoisonAttack;
					break;
				case SkillType.UnleashHounds:
					prevSkillType = SkillType.PoisonAttack;
					break;
				case SkillType.Ghosts:
					prevSkillType = SkillType.PoisonAttack;
					break;
				case SkillType.Duplicate:
					prevSkillType = SkillType.PoisonAttack;
					break;
				default:
					return false;
			}

			if (prevSkillType != SkillType.None)
			{
				if (GetSkill(prevSkillType) == null || !GetSkill(prevSkillType).hasSkill)
					return false;
			}

			Skill skill = GetSkillInt(skillType);
			return skill != null && skill.heroLevel <= this.level;
		}

		/// <summary>
		/// Adds to IsSkillAvailable the next level's hero-level requirement, and checks that the
		/// main backpack holds every upgradeCost amount. A skill already at its last level returns
		/// false.
		/// </summary>
		public bool CanUpgradeSkill(SkillType skillType)
		{
			if (!IsSkillAvailable(skillType))
				return false;

			Skill skill = GetSkillInt(skillType);
			if (skill == null)
				return false;
			SkillsData.Skill.SkillLevelParams nextLvlParams = skill.GetNextLevelParams();
			if (nextLvlParams == null || this.level < nextLvlParams.hero_level)
				return false;

			foreach (var cost in nextLvlParams.upgradeCost)
			{
				if (this.backpack.GetAmount(cost.Key) < cost.Value)
					return false;
			}

			return true;
		}

		/// <summary>
		/// Checks only that a next level exists and the hero level requirement. A newly learned
		/// skill (level 1) goes into the first empty quick skill slot, if there is one.
		/// </summary>
		public bool UpgradeSkill(SkillType skillType)
		{
			Skill skill = GetSkillInt(skillType);
			if (skill == null)
				return false;
			SkillsData.Skill.SkillLevelParams nextLvlParams = skill.GetNextLevelParams();
			if (nextLvlParams == null || this.level < nextLvlParams.hero_level)
				return false;

			if (!skill.SetSkillLevel(skill.skillLevel + 1))
				return false;

			if (skill.skillLevel == 1) // New skill
			{
				int newIndex = System.Array.IndexOf(this.quickSkills, SkillType.None);
				if (newIndex != -1)
					SetQuickSkill(skillType, newIndex);
			}

			return true;
		}
		public SkillType GetQuickSkill(int index)
		{
			if (index < 0 || index >= this.quickSkills.Length)
				return SkillType.None;
			return this.quickSkills[index];
		}

		public int GetQuickSkillIndex(SkillType skillType)
		{
			return System.Array.IndexOf(this.quickSkills, skillType);
		}

		/// <summary>
		/// Removes the skill from any other slot first, so it appears only once. Example: [Aura,
		/// None, None] with SetQuickSkill(Aura, 2) becomes [None, None, Aura]. Passing None clears
		/// that slot and every slot holding None.
		/// </summary>
		public bool SetQuickSkill(SkillType skillType, int index)
		{
			if (index < 0 || index >= this.quickSkills.Length)
				return false;
			for (int i = 0; i < this.quickSkills.Length; ++i)
			{
				if (this.quickSkills[i] == skillType)
					this.quickSkills[i] = SkillType.None;
			}
			this.quickSkills[index] = skillType;
			QHEvents.SendS2S_QuickPanelSkillSet(instanceID, new QHEvents.SetQuickPanelSkillParams() { skillType = skillType, slot = index });
			return true;
		}

		/// <summary>
		/// Returns null for types that InitHero has not added.
		/// </summary>
		private Skill GetSkillInt(SkillType type)
		{
			this.skills.TryGetValue(type, out Skill skill);
			return skill;
		}

		public void DropNewLevelFlag()
		{
			this.newLevel = false;
		}

		public void DropBetterItemFlag()
		{
			this.betterItem = false;
		}

		/// <summary>
		/// Clears only the notice flag; newSkillUpgrades keeps its entries until UpdateNewSkills
		/// removes them.
		/// </summary>
		public void DropNewSkillUpgradeFlag()
		{
			this.newSkillUpgrade = false;
		}

		/// <summary>
		/// Only checks while the flag is clear, comparing the item just put in with the hero's
		/// effective weapon (default included), hat or shield. A stronger item, or a slot with
		/// nothing equipped, raises the flag.
		/// </summary>
		private void UpdateBetterItemsOnPut(string itemID)
		{
			if (this.betterItem || string.IsNullOrEmpty(itemID))
				return;

			IBackpackSlot slot = backpack.GetSlot(itemID);
			if (slot == null)
				return;

			Weapon weapon = slot.item.asWeapon;
			if ((bool)weapon)
			{
				if (!(bool)this.weapon || this.weapon.damage < weapon.damage)
					this.betterItem = true;
				return;
			}

			Hat hat = slot.item.asHat;
			if(hat)
			{
				if (!(bool)this.hat || this.hat.armor < hat.armor)
					this.betterItem = true;
				return;
			}

			Shield shield = slot.item.asShield;
			if (shield)
			{
				if (!(bool)this.shield || this.shield.block < shield.block)
					this.betterItem = true;
				return;
			}
		    
		}

		/// <summary>
		/// Runs only while the flag is set. It rescans the whole main backpack and clears the flag
		/// when no remaining weapon, hat or shield beats what is equipped.
		/// </summary>
		private void UpdateBetterItemsOnTake()
		{
			if (this.betterItem == false)
				return;


			bool found = false;
			foreach(IBackpackSlot slot in backpack.slots)
			{
				if(slot.empty == false)
				{
					Weapon weapon = slot.item.asWeapon;
					if ((bool)weapon)
					{
						if (!(bool)this.weapon || this.weapon.damage < weapon.damage)
						{
							found = true;
							break;
						}
						continue;
					}

					Hat hat = slot.item.asHat;
					if (hat)
					{
						if (!(bool)this.hat || this.hat.armor < hat.armor)
						{
							found = true;
							break;
						}
						continue;
					}

					Shield shield = slot.item.asShield;
					if (shield)
					{
						if (!(bool)this.shield || this.shield.block < shield.block)
						{
							found = true;
							break;
						}
					}
				}
			}

			if (!found)
				this.betterItem = false;
		}

		/// <summary>
		/// Adds newly upgradable skills and removes ones no longer upgradable. newSkillUpgrade
		/// turns on only when a type is added, and turns off once the list is empty.
		/// </summary>
		private void UpdateNewSkills()
		{
			foreach (var pair in this.skills)
			{
				SkillType skillType = pair.Key;
				if (CanUpgradeSkill(skillType))
				{
					if (!this.newSkillUpgrades.Contains(skillType))
					{
						this.newSkillUpgrades.Add(skillType);
						this.newSkillUpgrade = true;
					}
				}
				else
				{
					int index = this.newSkillUpgrades.IndexOf(skillType);
					if(index != -1)
						this.newSkillUpgrades.RemoveAt(index);
				}
			}
			if (this.newSkillUpgrades.Count == 0)
				this.newSkillUpgrade = false;
		}
    }
}
