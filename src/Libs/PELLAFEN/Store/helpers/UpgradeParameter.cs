/*
 * Holds a parameter ID and its upgrades in order. GetUpgrade returns null for an index outside the
 * list, and upgrades returns a new array copy on each read.
 */
using System.Collections.Generic;

namespace pellavel.store.helpers {

  public class UpgradeParameter<U>: IUpgradeParameter where U: Upgrade {

    protected List<U> m_upgrades = new List<U>();

    public string parameterID { get; private set; }

    public int upgradeCount { get { return m_upgrades.Count; } }

    public IUpgrade[] upgrades { get { return m_upgrades.ToArray(); } }

    /// <summary>
    /// Subclasses can use this constructor and fill m_upgrades themselves.
    /// </summary>
    protected UpgradeParameter( string parameterID ) {
      this.parameterID = parameterID;
    }

    public UpgradeParameter( string parameterID, U[] upgrades ): this( parameterID ) {
      m_upgrades.AddRange( upgrades );
    }

    public U GetUpgrade( int upgradeIndex ) {
      if( upgradeIndex < 0 || upgradeIndex >= m_upgrades.Count )
        return null;
      return m_upgrades[upgradeIndex];
    }

    IUpgrade IUpgradeParameter.GetUpgrade( int upgradeIndex ) {
      return GetUpgrade( upgradeIndex );
    }
  }
}
