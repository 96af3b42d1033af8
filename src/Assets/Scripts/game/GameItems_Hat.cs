/*
 * Hat is an upgradable store item whose stats come from a single upgrade track, "hatUpgrade",
 * built from GameParamManager by item ID on construction and after deserialization. The current
 * level comes from the base class's GetUpgradeIndex, and armor and the minimum hero level are read
 * from that level's entry.
 */
using System;
using UnityEngine;
using pellavel;
using pellavel.store;
using pellavel.store.helpers;

namespace rpg.gameitem {

	public class Hat : UpgradableGameItem {

		/// <summary>
		/// Always a one-element array, so parameters and GetParameter both expose the single hat
		/// track.
		/// </summary>
		private UpgradeParameter<GameParamManager.HatUpgrade>[] m_upgrades;
		
		public override Type type {
			get {
				return Type.Hat;
			}
		}

		/// <summary>
		/// The purchase price is the price of the first level of that track.
		/// </summary>
		public override IPrice price {
			get {
				return m_upgrades[0].upgrades[0].price;
			}
		}

		public const string UPGRADE_PARAMETER_NAME = "hatUpgrade";

		public override IUpgradeParameter[] parameters { 
			get {
				return m_upgrades;
			}
		}
		
		/// <summary>
		/// Any name other than UPGRADE_PARAMETER_NAME gives null.
		/// </summary>
		public override IUpgradeParameter GetParameter(string parameterID) {
			if (parameterID != UPGRADE_PARAMETER_NAME)
				return null;
			return m_upgrades[0];
		}

		public override string upgradeParameterName {
			get {
				return	UPGRADE_PARAMETER_NAME;
			}
		}
		
		public override int upgradeIndex {
			get {
				return GetUpgradeIndex(UPGRADE_PARAMETER_NAME);
			}
		}

		public GameParamManager.HatUpgrade hatParams {
			get {
				return GetUpgrade(upgradeIndex);
			}
		}
		
		public int armor {
			get {
				return hatParams.armor;
			}
		}
		public override int minHeroLevel {
			get {
				return hatParams.heroLevel;
			}
		}
		
		public GameParamManager.HatUpgrade GetUpgrade(int index) {
			return m_upgrades[0].GetUpgrade(index);
		}

		public Hat(string itemID, string instanceID) : base(itemID, instanceID) {
			Init();
		}
		
		private Hat() {}
		protected override void OnDeserialized() {
			Init();
		}
		
		private void Init() {
			m_upgrades = new UpgradeParameter<GameParamManager.HatUpgrade>[] {GameParamManager.GetHat(itemID)};
		}
	}
}
