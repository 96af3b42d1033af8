/*
 * Base for item instances with upgrades: subclasses supply the upgrade parameters, and the chosen
 * index of each is kept in a saved dictionary keyed by parameter ID. GetUpgradeIndex reads that
 * dictionary and SetUpgradeIndex checks the index against the parameter's upgradeCount before
 * storing it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using pellavel.store;

namespace rpg.gameitem {

	// An item instance with upgradable parameters; the upgrade index of each parameter is saved with it.
	[DataContract]
	public abstract class UpgradableGameItem : GameItemInstance, IUpgradableGood {

		[DataMember]
		private Dictionary<string, int> m_upgradeIndices = new Dictionary<string, int>();

		public abstract IUpgradeParameter[] parameters { get; }
		public abstract IUpgradeParameter GetParameter(string parameterID);
		public abstract string upgradeParameterName { get; }
		public abstract int upgradeIndex { get; }

		public int upgradeCount {
			get {
				IUpgradeParameter param = GetParameter(upgradeParameterName);
				return param != null ? param.upgradeCount : 0;
			}
		}

		protected UpgradableGameItem() {}
		protected UpgradableGameItem(string itemID, string instanceID) : base(itemID, instanceID) {}

		public int GetUpgradeIndex(string parameterID) {
			int index;
			// Empty ID, no dictionary or no entry all read as 0, the first upgrade.
			if (string.IsNullOrEmpty(parameterID) || m_upgradeIndices == null || !m_upgradeIndices.TryGetValue(parameterID, out index))
				return 0;
			return index;
		}

		public bool SetUpgradeIndex(string parameterID, int upgradeIndex) {
			IUpgradeParameter param = GetParameter(parameterID);
			// Accepts 0 to upgradeCount - 1: with 3 upgrades, 2 is stored and 3 is refused.
			if (param == null || upgradeIndex < 0 || upgradeIndex >= param.upgradeCount)
				return false;
			if (m_upgradeIndices == null)
				m_upgradeIndices = new Dictionary<string, int>();
			m_upgradeIndices[parameterID] = upgradeIndex;
			return true;
		}
	}
}
