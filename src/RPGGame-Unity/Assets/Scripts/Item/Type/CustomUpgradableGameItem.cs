/*
 * Wraps a single upgrade parameter as an upgradable game item whose type is supplied by the
 * caller. Price, parameter name and upgrade index all read that first and only parameter, so the
 * constructor's upgrade must be non-null and carry at least one upgrade level.
 */
using System;
using UnityEngine;
using pellavel;
using pellavel.store;

namespace rpg.gameitem
{
    public class CustomUpgradableGameItem : UpgradableGameItem
    {
        GameItem.Type m_type;
        IUpgradeParameter[] m_upgrades;
        public override GameItem.Type type
        {
            get
            {
                return m_type;
            }
        }
        public override IPrice price
        {
            get
            {
                return m_upgrades[0].upgrades[0].price;
            }
        }
        public override IUpgradeParameter[] parameters
        {
            get
            {
                return m_upgrades;
            }
        }
        public override IUpgradeParameter GetParameter(string parameterID)
        {
            // Only the wrapped parameter's ID matches; any other ID yields null.
            if (parameterID != m_upgrades[0].parameterID)
                return null;
            return m_upgrades[0];
        }
        public override string upgradeParameterName
        {
            get
            {
                return m_upgrades[0].parameterID;
            }
        }
        public override int upgradeIndex
        {
            get
            {
                return GetUpgradeIndex(m_upgrades[0].parameterID);
            }
        }
        public CustomUpgradableGameItem(string itemID, string instanceID, IUpgradeParameter upgrade, GameItem.Type gameType) : base(itemID, instanceID)
        {
            m_type = gameType;
            m_upgrades = new IUpgradeParameter[] { upgrade };
        }
    }
}
