/*
 * Makes a shield an upgradable item with a single upgrade parameter, "shieldUpgrade", built by
 * Init from GameParamManager.GetShield. The saved index of that parameter picks the current
 * upgrade, whose block and hero level the properties return; with no saved index the first upgrade
 * is used.
 */
using System.Runtime.Serialization;
using pellavel.store;
using pellavel.store.helpers;

namespace rpg.gameitem {

	[DataContract]
	public class Shield : UpgradableGameItem {

		private UpgradeParameter<GameParamManager.ShieldUpgrade>[] m_upgrades;

		public const string UPGRADE_PARAMETER_NAME = "shieldUpgrade";

		public override Type type {
			get {
				return Type.Shield;
			}
		}

		/// <summary>
		/// The price of upgrade 0, whatever upgrade the shield is at now.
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
		/// Any other parameter name gives null, which makes SetUpgradeIndex refuse it.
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

		public GameParamManager.ShieldUpgrade shieldParams {
			get {
				return GetUpgrade(upgradeIndex);
			}
		}

		public int block {
			get {
				return shieldParams.block;
			}
		}
		public override int minHeroLevel {
			get {
				return shieldParams.heroLevel;
			}
		}

		public GameParamManager.ShieldUpgrade GetUpgrade(int index) {
			return m_upgrades[0].GetUpgrade(index);
		}

		public Shield(string itemID, string instanceID) : base(itemID, instanceID) {
			Init();
		}

		private Shield() {}
		protected override void OnDeserialized() {
			Init();
		}

		private void Init() {
			// Rebuilt after deserialization too, since the array is not a data member.
			m_upgrades = new UpgradeParameter<GameParamManager.ShieldUpgrade>[] {GameParamManager.GetShield(itemID)};
		}
	}
}
