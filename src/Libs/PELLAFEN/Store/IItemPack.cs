namespace pellavel.store {

  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Показатели товара из пакета предметов.
  /// </summary>
  public interface IItemPack: IItem{

    /// <summary>
    /// Товар.
    /// </summary>
    /// <value>The item.</value>
    IItem item { get; }

    /// <summary>
    /// Количество товаров.
    /// </summary>
    /// <value>The amount.</value>
    int amount { get; }
  }
}
