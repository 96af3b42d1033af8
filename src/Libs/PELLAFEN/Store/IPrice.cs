namespace pellavel.store {

  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Цена: в предметах магазина (IStorePrice) или в рыночном эквиваленте (IMarketPrice).
  /// </summary>
  public interface IPrice {
  }
}
