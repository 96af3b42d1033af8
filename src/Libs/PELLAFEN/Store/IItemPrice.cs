namespace pellavel.store {
  
  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Интерфейс для цены предмета.
  /// </summary>
  public interface IItemPrice {

    /// <summary>
    /// Идентификатор предмета.
    /// </summary>
    /// <value>The item I.</value>
    string itemID{ get; }

    /// <summary>
    /// Количество.
    /// </summary>
    /// <value>The amount.</value>
    int amount { get; }
  }
}
