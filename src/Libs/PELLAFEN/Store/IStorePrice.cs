namespace pellavel.store {

  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Цена для магазина предметов.
  /// </summary>
  public interface IStorePrice: IPrice{

    /// <summary>
    /// Список предметов цен.
    /// </summary>
    /// <value>The prices.</value>
    IItemPrice[] prices{ get; }
  }
}
