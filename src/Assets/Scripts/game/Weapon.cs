/*
 * Makes a weapon an upgradable item with one upgrade parameter, "weaponUpgrade", whose upgrade
 * list comes from GameParamManager.GetWeapon by item ID. Damage, push back and the minimum hero
 * level are read from the upgrade at the weapon's saved index, which is 0 until SetUpgradeIndex
 * stores another.
 */
using System.Runtime.Serialization;
using pellavel.store;
using pellavel.store.helpers;

namespace rpg.gameitem {

	[DataContract]
	public class Weapon : UpgradableGameItem {

		private UpgradeParameter<GameParamManager.WeaponUpgrade>[] m_upgrades;

		public const string UPGRADE_PARAMETER_NAME = "weaponUpgrade";

		public override Type type {
			get {
				return Type.Weapon;
			}
		}

		/// <summary>
		/// Always the price of the first upgrade, not of the current one.
		/// </summary>
		public override IPrice price {
			get {
				return m_upgrades[0].upgrades[0].price;
			}
		}

		public override IUpgradeParameter[] parameters {
			get {
				return m_upgrades;
			}
		}

		/// <summary>
		/// Only the weapon's own parameter name matches; SetUpgradeIndex returns false for any
		/// other.
		/// </summary>
		public override IUpgradeParameter GetParameter(string parameterID) {
			if (parameterID != UPGRADE_PARAMETER_NAME)
				return null;
			return m_upgrades[0];
		}

		public override string upgradeParameterName {
			get {
				return UPGRADE_PARAMETER_NAME;
			}
		}

		public override int upgradeIndex {
			get {
				return GetUpgradeIndex(UPGRADE_PARAMETER_NAME);
			}
		}

		public GameParamManager.WeaponUpgrade weaponParams {
			get {
				// Index 0 when nothing is saved, so a new weapon uses its first upgrade.
				return GetUpgrade(upgradeIndex);
			}
		}

		public int damage {
			get {
				return weaponParams.damage;
			}
		}
		public float pushBack {
			get {
				return weaponParams.pushBack;
			}
		}
		public override int minHeroLevel {
			get {
				return weaponParams.heroLevel;
			}
		}

		public GameParamManager.WeaponUpgrade GetUpgrade(int index) {
			return m_upgrades[0].GetUpgrade(index);
		}

		public Weapon(string itemID, string instanceID) : base(itemID, instanceID) {
			Init();
		}

		private Weapon() {}
		protected override void OnDeserialized() {
			Init();
		}

		private void Init() {
			m_upgrades = new UpgradeParameter<GameParamManager.WeaponUpgrade>[] {GameParamManager.GetWeapon(itemID)};
		}
	}
}
