namespace pellavel.store {

  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Интерфейс для хранилища Mарketplace.
  /// </summary>
  public interface IStoreStorage{

    /// <summary>
    /// Добавляет товар с идентификатором и номером.
    /// </summary>
    /// <returns><c>true</c>, если добавлен.</returns>
    /// <param name="id">Идентификатор.</param>
    /// <param name="amount">Количество.</param>
    bool AddGoods( string id, int amount );

    /// <summary>
    /// Извлекает товар с указанным идентификатором в указанном числе.
    /// </summary>
    /// <returns><c>true</c> если взятие произведено.</returns>
    /// <param name="id">Идентификатор взятия.</param>
    /// <param name="amount">Количество взятия.</param>
    bool TakeGoods( string id, int amount );

    /// <summary>
    /// Возвращает количество товаров из идентификатора + экземпляра.
    /// </summary>
    /// <returns>The good amount.</returns>
    /// <param name="id">ID of good or pack.</param>
    int GetGoodAmount( string id );

    /// <summary>
    /// Возвращает экземпляр товара с указанным идентификатором.
    /// </summary>
    /// <returns>Экземпляр товара.</returns>
    /// <param name="instanceID">ID of instance.</param>
    IGoodInstance GetGoodInstance( string instanceID );

    /// <summary>
    /// Добавляет экземпляр товара.
    /// </summary>
    /// <returns><c>true</c>, если удачно.</returns>
    /// <param name="instance">Экземпляр товара.</param>
    bool AddGoodInstance( IGoodInstance instance );

    /// <summary>
    /// Извлекает экземпляр товара по ID экземпляра.
    /// </summary>
    /// <returns><c>true</c>, если удачно.</returns>
    /// <param name="instanceID">ID of instance.</param>
    bool TakeGoodInstance( string instanceID );



    /// <summary>
    /// Проверяет бессрочность параметра с указанным ID.
    /// </summary>
    /// <returns><c>true</c>, если не срочный.</returns>
    /// <param name="id">Идентификатор параметра.</param>
    bool HasLifetime( string id );

    /// <summary>
    /// Добавляет аттрибут бессрочности.
    /// </summary>
    /// <param name="id">Идентификатор.</param>
    void SetLifetime( string id );
  }




  // --------------------------------------- Upgradable

  /// <summary>
  /// Interface upgradable good.
  /// </summary>
  public interface IUpgradableGood: IGoodInstance, IGood, IItem, IInstance{

    /// <summary>
    /// Gets the parameters.
    /// </summary>
    /// <value>The parameters.</value>
    IUpgradeParameter[] parameters{ get; }

    /// <summary>
    /// Gets the upgradable parameter.
    /// </summary>
    /// <returns>The parameter.</returns>
    /// <param name="parameterID">Parameter I.</param>
    IUpgradeParameter GetParameter( string parameterID );

    /// <summary>
    /// Gets the index of the upgradable.
    /// </summary>
    /// <returns>The upgradable index.</returns>
    /// <param name="parameterID">Parameter I.</param>
    int GetUpgradeIndex( string parameterID );

    /// <summary>
    /// Sets the index of the upgradable parameter.
    /// </summary>
    /// <returns><c>true</c>, if upgradable index was set, <c>false</c> otherwise.</returns>
    /// <param name="parameterID">Parameter I.</param>
    /// <param name="upgradeIndex">Upgradable index.</param>
    bool SetUpgradeIndex( string parameterID, int upgradeIndex );
  }

  /// <summary>
  /// One upgradable parameter of an IUpgradableGood. It holds a chain of upgrades, and each step
  /// carries its own price through IUpgrade.price.
  /// </summary>
  public interface IUpgradeParameter{

    /// <summary>
    /// This key is what IUpgradableGood.GetParameter, GetUpgradeIndex and SetUpgradeIndex take to
    /// find this parameter. It must be unique within one good's parameters.
    /// </summary>
    string parameterID{ get; }

    /// <summary>
    /// The interface does not tie this count to upgrades.Length. Code that bounds an index for
    /// GetUpgrade or SetUpgradeIndex relies on implementations keeping the two consistent.
    /// </summary>
    int upgradeCount{ get; }

    /// <summary>
    /// Gets the upgrades.
    /// </summary>
    /// <value>The upgrades.</value>
    IUpgrade[] upgrades{ get; }

    /// <summary>
    /// Gets the upgrade.
    /// </summary>
    /// <returns>The upgrade.</returns>
    /// <param name="upgradeIndex">Upgradable index.</param>
    IUpgrade GetUpgrade( int upgradeIndex );
  }

  /// <summary>
  /// Interface upgrade.
  /// </summary>
  public interface IUpgrade{

    /// <summary>
    /// Gets the price.
    /// </summary>
    /// <value>The price.</value>
    IPrice price{ get; }
  }
}
