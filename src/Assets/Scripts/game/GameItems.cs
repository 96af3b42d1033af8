/*
 * Sets up the base for everything the game treats as a store good, from weapons to enemies. An
 * item ID's prefix decides the item's kind, equality goes by instance ID, and localized text,
 * icons and prefabs are loaded from Resources under a folder chosen by that kind. GameItemInstance
 * adds a separate instance ID, so copies of one item compare as different and always need saving.
 * Enemy and HP look up their tuning parameters from GameParamManager by item ID, both when
 * constructed and after data-contract deserialization, because those parameter fields are not data
 * members.
 */
using System;
using UnityEngine;
using System.Runtime.Serialization;
using pellavel;
using pellavel.store;
using pellavel.store.helpers;

using rpg.game;

using rpg.gameobject;


namespace rpg.gameitem {
	/// <summary>
	/// Under this data contract only DataMember fields are serialized, and here that is just the
	/// item ID field ii.
	/// </summary>
	[DataContract]
	public abstract class GameItem : IGood {
		public enum Type {
			None,
			Weapon,
			Hat,
			Shield,
			Item,
			Hero,
			Enemy,
			Interactable,
			HP,
			LocObject,
			Pet,
		}
		/// <summary>
		/// Each subclass reports its kind, and GetPrefabPath switches on it to pick the resources
		/// folder.
		/// </summary>
		public abstract Type type {get;}
		
		[DataMember]
		private string ii;

		/// <summary>
		/// Explicit IItem implementation, so store code sees the item ID rather than the instance
		/// ID.
		/// </summary>
		string IItem.id {
			get {
				return itemID;
			}
		}
		public virtual bool lifetime {
			get {
				return false;
			}
		}
		public virtual IPrice price {
			get {
				return null;
			}
		}	
		public virtual IStorePrice sellPrice {
			get {
				return null;
			}
		}
		
		
		public string itemID {
			get {
				return ii;
			}
		}
		/// <summary>
		/// This is the identity used by ==, Equals and GetHashCode. For plain items it equals the
		/// item ID, so two objects with the same item ID are equal.
		/// </summary>
		public virtual string instanceID {
			get {
				return itemID;
			}
		}
		public virtual bool instance {
			get {
				return false;
			}
		}
		public virtual int minHeroLevel {
			get {
				return 0;
			}
		}
		
		/// <summary>
		/// Base items need saving only when changed, which defaults to false; GameItemInstance
		/// overrides this to always return true.
		/// </summary>
		public virtual bool needSave {
			get {
				return changed;
			}
		}
		public virtual bool changed {
			get {
				return false;
			}
		}
		

		/// <summary>
		/// These as helpers return null when the runtime type differs, which the implicit bool
		/// conversion lets callers test directly in an if.
		/// </summary>
		public UpgradableGameItem asUpgradable {
			get {
				return this as UpgradableGameItem;
			}
		}
		
		public Hero asHero {
			get {
				return this as Hero;
			}
		}
		public Weapon asWeapon {
			get {
				return this as Weapon;
			}
		}
		public Hat asHat {
			get {
				return this as Hat;
			}
		}
		public Shield asShield {
			get {
				return this as Shield;
			}
		}
		public HP asHP {
			get {
				return this as HP;
			}
		}
		public Item asItem {
			get {
				return this as Item;
			}
		}
		public Enemy asEnemy {
			get {
				return this as Enemy;
			}
		}
		public Pet asPet {
			get {
				return this as Pet;
			}
		}
		public Interactable asInteractable {
			get {
				return this as Interactable;
			}
		}
		
		
		/// <summary>
		/// This is the name part of prefab and icon paths; subclasses can override it to point at a
		/// different resource name than the item ID.
		/// </summary>
		protected virtual string prefabPath {
			get {
				return itemID;
			}
		}

		/// <summary>
		/// The serializer calls this after filling the object; it forwards to the virtual hook so
		/// subclasses can rebuild fields that are not serialized.
		/// </summary>
		[OnDeserialized] private void _OnDeserialized(StreamingContext context) {
			OnDeserialized();
		}

		protected GameItem(string itemID) {
			ii = itemID;
		}
		protected GameItem() {}
		
		protected virtual void OnDeserialized() {}
		

		public static bool IsGameItemID(string itemID) {
			return GetGameItemType(itemID) != Type.None;
		}
		
		/// <summary>
		/// Prefixes are checked in a fixed order and StartsWith is case-sensitive, so "hat_cap"
		/// gives Hat while "Hat_cap", an unknown prefix, null or empty gives None.
		/// </summary>
		public static Type GetGameItemType(string itemID) {
			if (string.IsNullOrEmpty(itemID))
				return Type.None;
			if (itemID.StartsWith("weapon_")) return Type.Weapon;
			if (itemID.StartsWith("hat_")) return Type.Hat;
			if (itemID.StartsWith("shield_")) return Type.Shield;
			if (itemID.StartsWith("hero_")) return Type.Hero;
			if (itemID.StartsWith("item_")) return Type.Item;
			if (itemID.StartsWith("locobj_")) return Type.LocObject;
			if (itemID.StartsWith("enemy_")) return Type.Enemy;
			if (itemID.StartsWith("pet_")) return Type.Pet;
			if (itemID.StartsWith("hp_")) return Type.HP;
			if (itemID.StartsWith("inter_")) return Type.Interactable;
			return Type.None;
		}
		
		/// <summary>
		/// Two nulls are equal and one null is not; otherwise items match when their instance IDs
		/// match, even across different subclasses.
		/// </summary>
		public static bool operator == (GameItem r1, GameItem r2) {
			if (ReferenceEquals(r1, null) || ReferenceEquals(r2, null)) {
				return ReferenceEquals(r1, null) && ReferenceEquals(r2, null);
			}
			return r1.instanceID == r2.instanceID;
		}

		public static bool operator !=(GameItem r1, GameItem r2) { 
			return ! (r1 == r2);
		}

		public override bool Equals(System.Object obj) {
            if (ReferenceEquals(obj, null)) {
                return false;
            }
            GameItem asGameItem = obj as GameItem;
            if (ReferenceEquals(asGameItem, null)) {
                return false;
            }
			else {
				return this == asGameItem;
			}

        }
        
        public override int GetHashCode() {
            return instanceID.GetHashCode();
        }

		/// <summary>
		/// Lets an item be tested like a Unity object: true for any non-null reference.
		/// </summary>
		public static implicit operator bool (GameItem r) {
			return !ReferenceEquals(r, null);
		}
    	
    	/// <summary>
    	/// The localized name is keyed by the item ID, and description uses the same key with
    	/// "_desc" appended, e.g. "weapon_axe_desc".
    	/// </summary>
    	public string title {
    		get {
    			return Localization.GetSubstitution(itemID);
    		}
    	}
    	
    	public string description {
    		get {
    			return Localization.GetSubstitution(itemID + "_desc");
    		}
    	}
    	
    	public Sprite LoadIcon() {
			return LoadIcon(-1);
		}
		
		/// <summary>
		/// An index of -1 means no upgrade suffix; e.g. a Hat "hat_cap" with index 2 loads
		/// "Icons/Hats/hat_cap_2". A failed load is logged with its path and null is returned.
		/// </summary>
		public Sprite LoadIcon(int upgradeIndex) {
			string path = GetIconPath(upgradeIndex);
			Sprite obj = Resources.Load<Sprite>(path);
			if (!obj) {
				LOG.ErrorF("unable to load icon for game item '{0}' path={1}", itemID, path);
			}
			return obj;
		}
		
		public Texture LoadIconTexture() {
			return LoadIconTexture(-1);
		}
		
		public Texture LoadIconTexture(int upgradeIndex) {
			Texture obj = Resources.Load<Texture>(GetIconPath(upgradeIndex));
			if (!obj)
				LOG.Error("unable to load icon texture for game item '" + itemID + "'");
			return obj;
		}
		
		public T LoadGameObjectPrefab<T>(int upgradeIndex) where T : GameItemObject {
			return LoadGameObjectPrefab<T>(upgradeIndex, false);
		}
		
		public GameItemObject InstantiateGIObject(string loid, ITransformation transform = null, bool initialize = true) {
			return InstantiateGIObject<GameItemObject>(loid, -1, transform, initialize);
		}

		public T InstantiateGIObject<T>(string loid, ITransformation transform = null, bool initialize = true) where T : GameItemObject {
			UpgradableGameItem upgradable = this as UpgradableGameItem;
			return InstantiateGIObject<T>(loid, upgradable ? upgradable.upgradeIndex : -1, transform, initialize);
		}

		/// <summary>
		/// The upgrade-specific prefab is tried quietly first, then the base prefab with no suffix,
		/// and only that second miss is logged. Any exception is logged and turned into a default
		/// (null) result.
		/// </summary>
		public T InstantiateGIObject<T>(string loid,  int upgradeIndex, ITransformation transform, bool initialize = true) where T : GameItemObject {
			try {
				T prefab = LoadGameObjectPrefab<T>(upgradeIndex, true);
				if (!prefab) {
					prefab = LoadGameObjectPrefab<T>(-1, false);
					if (!prefab)
						return default(T);
				}
				T obj;
				// Without a transformation the prefab's own position and rotation are kept.
				if (transform != null) {
					obj = UnityEngine.Object.Instantiate<T>(prefab, transform.position.asVector, transform.rotation.asQuaternion);
				} else {
					obj = UnityEngine.Object.Instantiate<T>(prefab);
				}
				GameItemObject asGIObject = obj.GetComponent<GameItemObject>();
				// With initialize the object is bound to this item and the given loid; otherwise
				// only the loid is set on it.
				if (initialize) {
					asGIObject.InitGameItemObject(this, loid);
				} else {
					asGIObject.SetLOID(loid);
				}
				return obj;
			} catch (Exception ex) {
				LOG.Exception("GameItem.InstantiateGIObject:", ex);
				return default(T);
			}
		}

		private T LoadGameObjectPrefab<T>(int upgradeIndex, bool silent) where T : GameItemObject {
			string path = GetPrefabPath(upgradeIndex);
			T obj = Resources.Load<T>(path);
			if (!obj && !silent) {
				LOG.Error("unable to load prefab for game item '" + itemID + "' path=" + path);
			}
			return obj;
		}
		
		/// <summary>
		/// Builds the folder, then prefabPath, then an optional "_index", e.g.
		/// "Weapons/weapon_axe_1". A type with no folder returns an empty string with neither name
		/// nor suffix.
		/// </summary>
		private string GetPrefabPath(int upgradeIndex) {
			
			string dirname;
			switch (type) {
				case GameItem.Type.Hero:
					dirname = "Heroes/";
					break;	
				case GameItem.Type.Weapon:
					dirname = "Weapons/";
					break;
				case GameItem.Type.Hat:
					dirname = "Hats/";
					break;
				case GameItem.Type.Shield:
					dirname = "Shields/";
					break;

				case GameItem.Type.Item:
					dirname = "Items/";
					break;
					
				case GameItem.Type.Interactable:
					dirname = "Interactables/";
					break;
				case GameItem.Type.HP:
					dirname = "HPs/";
					break;
				case GameItem.Type.Enemy:
					dirname = "Enemies/";
					break;
				case GameItem.Type.Pet:
					dirname = "Pets/";
					break;

				case GameItem.Type.LocObject:
					dirname = "LocObjects/";
					break;

				default:
					return "";
			}
			string upgradeLevel = (upgradeIndex != -1) ? ("_" + upgradeIndex) : "";
			string path = dirname + prefabPath + upgradeLevel;
			return path;
		}

		/// <summary>
		/// Icons mirror the prefab layout under "Icons/"; for a type with no folder the result is
		/// just "Icons/".
		/// </summary>
		private string GetIconPath(int upgradeIndex) {
			return "Icons/" + GetPrefabPath(upgradeIndex);
		}
    }
	
	
	

	// Items
	public abstract class GameItemInstance : GameItem, IGoodInstance {
		
		/// <summary>
		/// This per-copy identifier is separate from the shared item ID and drives equality, so two
		/// copies of the same item differ.
		/// </summary>
		[DataMember]
		private string iid;

		public override bool instance {
			get {
				return true;
			}
		}

		public override string instanceID {
			get {
				return iid;
			}
		}
		/// <summary>
		/// Instances always need saving, whatever changed reports.
		/// </summary>
		public override bool needSave {
			get {
				return true;
			}
		}
		
		
		protected GameItemInstance() {}
		protected GameItemInstance(string itemID, string instanceID) : base(itemID) {
			this.iid = instanceID;
		}
		
		/// <summary>
		/// Equality and the hash code follow the new ID, so an instance kept in a hashed collection
		/// has to be removed before this call and re-added after.
		/// </summary>
		public void ReplaseInstanceID(string instanceID) {
			this.iid = instanceID;
		}
	}
	
	
	
	
	[DataContract]
	public class Enemy : GameItem {

		/// <summary>
		/// Not a data member: Init refills it from GameParamManager on construction and after
		/// deserialization.
		/// </summary>
		xlsdata.Enemies.Params m_params;

		public override Type type {
			get {
				return Type.Enemy;
			}
		}

		public float radius {
			get {
				return m_params.radius;
			}
		}

		
		public bool fearsLight {
			get {
				return m_params.fearLight != 0;
			}
		}
		public bool stationary {
			get {
				return m_params.stationary != 0;
			}
		}

		/// <summary>
		/// Sum of both health pools, each scaled by the shared multiplier; e.g. health 300,
		/// protection 200 and multiplier 1.5 give 750.
		/// </summary>
		public float fullHealth {
			get {
				return enemyHealth + protectionHealth;
			}
		}
		public float enemyHealth {
			get {
				return m_params.health * healthMultilier;
			}
		}
		public float protectionHealth {
			get {
				return m_params.protection_health * healthMultilier;
			}
		}
		public float speed {
			get {
				return m_params.speed;
			}
		}
		public float damage {
			get {
				return m_params.damage * damageMultilier;
			}
		}
		public float pushBack {
			get {
				return m_params.push_back;
			}
		}
		public float meleeAttackDistance {
			get {
				return m_params.melee_attack_distance;
			}
		}
		public float rangedAttackDistance {
			get {
				return m_params.ranged_attack_distance;
			}
		}
		public float attackInterval {
			get {
				return m_params.attack_interval;
			}
		}

		public bool isBoss {
			get; private set;
		}
		public int experience {
			get {
				return m_params.experience;
			}
		}
		public string drop {
			get {
				return m_params.drop;
			}
		}

		/// <summary>
		/// These multipliers are static and shared by all enemies and can be read only inside this
		/// class. If never set, the float default of 0 makes scaled health and damage 0.
		/// </summary>
		public static float healthMultilier {private get; set;}
		public static float damageMultilier {private get; set;}

		public Enemy(string itemID): base(itemID) {
			Init();
		}
		
		private Enemy() {}
		protected override void OnDeserialized() {
			Init();
		}
		
		/// <summary>
		/// isBoss uses unscaled values: 800 + 200 = 1000 marks a boss, while 800 + 199 does not.
		/// </summary>
		private void Init() {
			m_params = GameParamManager.GetEnemy(itemID);
			isBoss = (m_params.health + m_params.protection_health) >= 1000;
		}
	}








	[DataContract]
	public class HP : GameItem {

		/// <summary>
		/// Looked up by item ID in Init and not serialized.
		/// </summary>
		xlsdata.HP.Params m_hp;
		
		public override Type type {
			get {
				return Type.HP;
			}
		}


		public float health {
			get {
				return m_hp.health;
			}
		}

		public float radius {
			get {
				return m_hp.radius;
			}
		}
		public string drop {
			get {
				return m_hp.drop;
			}
		}

		public HP(string itemID): base(itemID) {
			Init();
		}
		
		private HP() {}
		protected override void OnDeserialized() {
			Init();
		}
		
		private void Init() {
			m_hp = GameParamManager.GetHP(itemID);
		}
		
	}








}
