/*
 * Loads the game's balance tables once from the Core/GameParamManager resource and indexes them in
 * static collections, mostly keyed by gameItemType, which the getters then read. Until Init
 * succeeds, the collections are empty, so lookups log "no params" and return null. Weapon, hat,
 * shield and hero rows are grouped by item type into ordered level lists wrapped in
 * UpgradeParameter, and drop rows are split into groups. Prices are built by reflection from int
 * columns whose names match an item, so items must be indexed before any upgrade with a price is
 * built.
 */
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

using pellavel;
using pellavel.unity;
using store = pellavel.store;
using i32 = System.Int32;

using xlsdata;

namespace rpg
{
	public static class GameParamManager
	{
		public interface IParams
		{
			Weapons weapons { get; }
			Hats hats { get; }
			Shields shields { get; }
			Items items { get; }
			Buildings buildings { get; }
			Heroes heroes { get; }
			HeroBackpack heroBackpack { get; }
			Enemies enemies { get; }
			Pets pets { get; }
			Islands islands { get; }
			Drops drops { get; }
			DropItems dropItems { get; }
			Interactables interactables { get; }
			HP hp { get; }
		}

		/// <summary>
		/// These two constants set only the starting capacity of the drop lists in Init. They do
		/// not limit how many rows or groups are kept.
		/// </summary>
		private const int MAX_ITEMS_IN_DROP = 16;
		private const int MAX_DROPS = 64;
		private const int MAX_LEVELS = 16;

		/// <summary>
		/// Set only after the resource has loaded, so a failed load leaves Init free to try again
		/// on a later call.
		/// </summary>
		private static bool m_initialized;

		/// <summary>
		/// Groups rows by gameItemType and orders each group by the row's int field "upgrade", read
		/// by reflection. Upgrade numbers are one-based: a sword with rows upgrade=1 and upgrade=2
		/// becomes a two-element array with level 1 at index 0. Rows with an empty gameItemType are
		/// skipped.
		/// </summary>
		private static void CreateParams<P, U>(List<P> param, Dictionary<string, store.helpers.UpgradeParameter<U>> dic, string paramName) where P : XLSDataParam where U : store.helpers.Upgrade
		{
			FieldInfo upgradeIndexField = typeof(P).GetField("upgrade");
			if (upgradeIndexField == null)
			{
				LOG.ErrorF("type {0} has no 'upgrade' field", typeof(P).Name);
				return;
			}
			Dictionary<string, Upgrades<P, U>> upgradeParams = new Dictionary<string, Upgrades<P, U>>();
			foreach (P p in param)
			{
				if (string.IsNullOrEmpty(p.gameItemType)) continue;
				Upgrades<P, U> upg;
				if (!upgradeParams.TryGetValue(p.gameItemType, out upg))
				{
					upg = new Upgrades<P, U>();
					upgradeParams.Add(p.gameItemType, upg);
				}
				// Unboxing to i32 needs the "upgrade" field to be declared as int. Passing false
				// makes AddUpgrade subtract one from the value.
				upg.AddUpgrade((i32)upgradeIndexField.GetValue(p), p, false);
			}

			dic.Clear();
			foreach (var m in upgradeParams)
				dic.Add(m.Key, new store.helpers.UpgradeParameter<U>(paramName, m.Value.GetUpgrades()));
		}
		/// <summary>
		/// One row per item type. Dictionary.Add throws if two rows share a gameItemType.
		/// </summary>
		private static void CreateParams<P>(List<P> param, Dictionary<string, P> dic) where P : XLSDataParam
		{
			dic.Clear();
			foreach (P p in param)
			{
				if(!string.IsNullOrEmpty(p.gameItemType))
					dic.Add(p.gameItemType, p);
			}
		}

		/// <summary>
		/// A level-indexed list that may have gaps. It wraps each row in an upgrade object of type
		/// P.
		/// </summary>
		private class Upgrades<T, P> where T : XLSDataParam where P : store.helpers.Upgrade
		{
			public void AddUpgrade(int index, T p, bool zeroBased = true)
			{
				if (!zeroBased) index--;
				if (p == null) return;
				// Checked after the one-based shift, so upgrade=0 becomes -1 and is rejected along
				// with anything above 100.
				if (index < 0 || index > 100)
				{
					LOG.ErrorF("invalid param index {0}  itemID={1}", index, p.gameItemType);
					return;
				}

				// Pads the list with default(P) up to the index. A later row with the same index
				// replaces the earlier one.
				for (int i = m_upgrades.Count; i < index + 1; ++i) m_upgrades.Add(default(P));
				// Activator picks a public constructor that takes the row, so each upgrade type
				// used here needs one, such as WeaponUpgrade(Weapons.Params).
				m_upgrades[index] = (P)System.Activator.CreateInstance(typeof(P), p);
			}
			public P[] GetUpgrades()
			{
				// Cuts the list at the first gap. Levels [L1, empty, L3] give [L1], and L3 is
				// lost.
				var i = m_upgrades.IndexOf(default(P));
				return i == -1 ? m_upgrades.ToArray() : m_upgrades.GetRange(0, i).ToArray();
			}
			private List<P> m_upgrades = new List<P>();
		}

		public class Upgrade<T> : store.helpers.Upgrade where T : XLSDataParam
		{
			protected T m_params;

			public Upgrade(T param)
			{
				m_params = param;
				m_price = GameParamManager.CreatePrice(param);
			}

		}
		public class BackpackUpgrade : Upgrade<HeroBackpack.Params>
		{
			public int slotCount { get { return m_params.slot_count; } }

			public BackpackUpgrade(HeroBackpack.Params param) : base(param) { }
		}

		/// <summary>
		/// Builds its levels in the order of the given array, without the index handling that
		/// Upgrades uses.
		/// </summary>
		public class BackpackUpgradeParameter : store.helpers.UpgradeParameter<BackpackUpgrade>
		{
			public BackpackUpgradeParameter(string upgrade_id, HeroBackpack.Params[] param) : base(upgrade_id)
			{
				foreach (var p in param) m_upgrades.Add(new BackpackUpgrade(p));
			}
		}

		public class WeaponUpgrade : store.helpers.Upgrade
		{
			private Weapons.Params m_params;

			public int damage { get { return m_params.damage; } }
			public float pushBack { get { return m_params.push_back; } }
			public int heroLevel { get { return m_params.hero_level; } }

			public WeaponUpgrade(Weapons.Params param)
			{
				m_params = param;
				m_price = GameParamManager.CreatePrice(param);
			}
		}

		public class HatUpgrade : store.helpers.Upgrade
		{
			private Hats.Params m_params;

			public int armor { get { return m_params.armor; } }
			public int heroLevel { get { return m_params.hero_level; } }

			public HatUpgrade(Hats.Params param)
			{
				m_params = param;
				m_price = GameParamManager.CreatePrice(param);
			}
		}

		public class ShieldUpgrade : store.helpers.Upgrade
		{
			private Shields.Params m_params;

			public int block { get { return m_params.block; } }
			public int heroLevel { get { return m_params.hero_level; } }

			public ShieldUpgrade(Shields.Params param)
			{
				m_params = param;
				m_price = GameParamManager.CreatePrice(param);
			}
		}

		public class HeroUpgrade : store.helpers.Upgrade
		{
			private Heroes.Params m_params;

			public int experience { get { return m_params.experience; } }
			public int points { get { return m_params.points; } }
			public int health { get { return m_params.health; } }
			public int damage { get { return m_params.damage; } }
			public int armor { get { return m_params.armor; } }
			public string defaultWeapon { get { return m_params.default_weapon; } }

			/// <summary>
			/// Unlike the weapon, hat and shield upgrades, this constructor sets no price.
			/// </summary>
			public HeroUpgrade(Heroes.Params param)
			{
				m_params = param;
			}
		}
		private static Dictionary<string, store.helpers.UpgradeParameter<WeaponUpgrade>> m_weapons = new Dictionary<string, store.helpers.UpgradeParameter<WeaponUpgrade>>();
		private static Dictionary<string, store.helpers.UpgradeParameter<HatUpgrade>> m_hats = new Dictionary<string, store.helpers.UpgradeParameter<HatUpgrade>>();
		private static Dictionary<string, store.helpers.UpgradeParameter<ShieldUpgrade>> m_shields = new Dictionary<string, store.helpers.UpgradeParameter<ShieldUpgrade>>();
		private static Dictionary<string, store.helpers.UpgradeParameter<HeroUpgrade>> m_heroes = new Dictionary<string, store.helpers.UpgradeParameter<HeroUpgrade>>();

		private static Dictionary<string, Items.Params> m_items = new Dictionary<string, Items.Params>();
		private static Dictionary<string, Enemies.Params> m_enemies = new Dictionary<string, Enemies.Params>();
		private static Dictionary<string, Pets.Params> m_pets = new Dictionary<string, Pets.Params>();
		/// <summary>
		/// Each inner array is one drop group: its header row first, then that group's following
		/// rows.
		/// </summary>
		private static Drops.Params[][] m_drops = new Drops.Params[0][];
		private static DropItems.Params[] m_dropItems = new DropItems.Params[0];
		private static Dictionary<string, HP.Params> m_hps = new Dictionary<string, HP.Params>();
		private static Dictionary<string, Interactables.Params> m_interactables = new Dictionary<string, Interactables.Params>();
		private static Dictionary<string, BackpackUpgradeParameter> m_heroBackpack = new Dictionary<string, BackpackUpgradeParameter>();

		public static void Init()
		{
			if (m_initialized) return;
			IParams p = ResourceHelper.Load<GameParamManager_Params>("Core/GameParamManager", false);
			if (p == null) return;
			m_initialized = true;

			// Items go first because CreatePrice, called by the upgrade constructors below, keeps
			// only price columns whose item_ key is already in m_items.
			CreateParams(p.items.data, m_items);
			CreateParams(p.enemies.data, m_enemies);
			CreateParams(p.pets.data, m_pets);
			CreateParams(p.hp.data, m_hps);
			CreateParams(p.interactables.data, m_interactables);
			foreach (var id in p.heroBackpack.GetIDs())
			{
				HeroBackpack.Params[] bp_param = p.heroBackpack.GetParams(id);
				if (bp_param != null) m_heroBackpack.Add(id, new BackpackUpgradeParameter(id, bp_param));
			}

			CreateParams(p.weapons.data, m_weapons, "weaponUpgrade");
			CreateParams(p.hats.data, m_hats, "hatUpgrade");
			CreateParams(p.shields.data, m_shields, "shieldUpgrade");
			CreateParams(p.heroes.data, m_heroes, "heroLevel");

			// Drop rows form groups. A row with a non-empty id starts a new group and flushes the
			// previous one. Rows with an empty id extend the current group. If a header row is
			// dropped (prob <= 0, or it fails the checks below), the group stays empty and its
			// following rows are skipped too. Example: (id=A, prob=5, item=x, count=1, always=1),
			// (id empty, item=y, count=2, always=1), (id=B, prob=0), (id empty, item=z) gives one
			// group [A row, y row].
			List<Drops.Params> drop = new List<Drops.Params>(MAX_ITEMS_IN_DROP);
			List<Drops.Params[]> r = new List<Drops.Params[]>(MAX_DROPS);

			
			foreach (var d in p.drops.data)
			{
				if (!string.IsNullOrEmpty(d.id))
				{
					if (drop.Count > 0)
					{
						r.Add(drop.ToArray());
						drop.Clear();
					}
					if (d.prob <= 0) continue;
				}
				else if (drop.Count == 0) continue;
				
				// A row is kept only if it can drop something: sub_prob or always must be
				// positive, and it needs an item name and a positive count.
				if (d.sub_prob <= 0 && d.always <= 0) continue;
				if (string.IsNullOrEmpty(d.item) || d.count <= 0) continue;
				drop.Add(d);
			}
			// The last group has no following header to flush it.
			if(drop.Count > 0) r.Add(drop.ToArray());

			m_drops = r.ToArray();

			// Drop-item rows without an item name are discarded.
			List<DropItems.Params> li = new List<DropItems.Params>(p.dropItems.data.Count);
			foreach (var d in p.dropItems.data)
			{
				if (!string.IsNullOrEmpty(d.item))
					li.Add(d);
			}
			m_dropItems = li.ToArray();

		}

		public static BackpackUpgradeParameter GetHerobackpack(string id)
		{
			// Every single-id getter goes through GetParams, which logs and returns null for an
			// empty or unknown id.
			return GetParams<BackpackUpgradeParameter>(id, m_heroBackpack, "hero backpack");
		}
		public static store.helpers.UpgradeParameter<WeaponUpgrade> GetWeapon(string id)
		{
			return GetParams<store.helpers.UpgradeParameter<WeaponUpgrade>>(id, m_weapons, "weapon");
		}
		public static string[] GetWeapons()
		{
			// ToArray copies the keys into a new array on each call.
			return m_weapons.Keys.ToArray();
		}

		public static store.helpers.UpgradeParameter<HatUpgrade> GetHat(string id)
		{
			return GetParams<store.helpers.UpgradeParameter<HatUpgrade>>(id, m_hats, "hat");
		}
		public static string[] GetHats()
		{
			return m_hats.Keys.ToArray();
		}

		public static store.helpers.UpgradeParameter<ShieldUpgrade> GetShield(string id)
		{
			return GetParams<store.helpers.UpgradeParameter<ShieldUpgrade>>(id, m_shields, "shield");
		}
		public static string[] GetShields()
		{
			return m_shields.Keys.ToArray();
		}


		public static Items.Params GetItem(string id)
		{
			return GetParams<Items.Params>(id, m_items, "item");
		}
		public static Items.Params[] GetItems()
		{
			// Returns a new array in the dictionary's enumeration order.
			return GetParams<Items.Params>(m_items);
		}

		public static Enemies.Params GetEnemy(string id)
		{
			return GetParams<Enemies.Params>(id, m_enemies, "enemy");
		}
		public static Pets.Params GetPet(string id)
		{
			return GetParams<Pets.Params>(id, m_pets, "pet");
		}

		public static store.helpers.UpgradeParameter<HeroUpgrade> GetHero(string id)
		{
			return GetParams<store.helpers.UpgradeParameter<HeroUpgrade>>(id, m_heroes, "hero");
		}
		public static string[] GetHeroes()
		{
			return m_heroes.Keys.ToArray();
		}

		public static HP.Params GetHP(string id)
		{
			return GetParams<HP.Params>(id, m_hps, "hp");
		}

		public static Interactables.Params GetInteractable(string id)
		{
			return GetParams<Interactables.Params>(id, m_interactables, "interactables");
		}

		public static Drops.Params[][] GetDrops()
		{
			// Returns the stored array itself, not a copy.
			return m_drops;
		}
		public static DropItems.Params[] GetDropItems()
		{
			return m_dropItems;
		}



		/// <summary>
		/// Appends only when index equals the current count and is at most MAX_LEVELS, so rows must
		/// arrive as 0, 1, 2 and so on. With two entries, index 2 is added and index 3 is ignored.
		/// </summary>
		private static void AddParam<T>(List<T> list, int index, T p)
		{
			if (p == null || index < 0 || index > MAX_LEVELS || index != list.Count) return;
			list.Add(p);
		}

		/// <summary>
		/// With silent set, a missing or empty id still returns default(T) but logs nothing.
		/// </summary>
		private static T GetParams<T>(string id, Dictionary<string, T> d, string itemName, bool silent = false)
		{
			if (string.IsNullOrEmpty(id))
			{
				if (!silent) LOG.Error("empty " + itemName + " name");
				return default(T);
			}
			T res;
			if (!d.TryGetValue(id, out res))
			{
				if (!silent) LOG.Error("no params for " + itemName + " " + id);
				return default(T);
			}
			return res;
		}
		private static T[] GetParams<T>(Dictionary<string, T> d)
		{
			T[] r = new T[d.Count];
			d.Values.CopyTo(r, 0);
			return r;
		}

		/// <summary>
		/// Reads every int field of the row type that pellavel.Reflection.GetFields returns. A
		/// positive value becomes a cost in the item named "item_" plus the field name. For
		/// example, a column coin=50 adds 50 of item_coin if that item exists. Other int columns
		/// such as damage count only if a matching item exists. Returns null when no cost is found.
		/// </summary>
		public static Price CreatePrice<T>(T param) where T : XLSDataParam
		{
			if (param == null) return null;
			Price price = new Price();

			var fields = pellavel.Reflection.GetFields(typeof(T));
			foreach (var f in fields)
			{
				if (f.FieldType != typeof(i32)) continue;
				i32 count = (i32)f.GetValue(param);
				if (count <= 0) continue;

				var gameitem = "item_" + f.Name;
				if (!m_items.ContainsKey(gameitem)) continue;
				price.AddPrice(gameitem, count);
			}
			if (price.priceCount <= 0) return null;
			return price;
		}
	}
}
