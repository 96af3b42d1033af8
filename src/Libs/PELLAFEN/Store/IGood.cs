namespace pellavel.store {

  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Товар.
  /// </summary>
  public interface IGood: IItem{

    /// <summary>
    /// Время жизни.
    /// </summary>
    /// <value><c>true</c> if lifetime.</value>
    bool lifetime { get; }

    /// <summary>
    /// Цена для покупки.
    /// </summary>
    /// <value>The price.</value>
    IPrice price { get; }

    /// <summary>
    /// Цена для продажи.
    /// </summary>
    /// <value>The sell price.</value>
    IStorePrice sellPrice { get; }
  }
}
