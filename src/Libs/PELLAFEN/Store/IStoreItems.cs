namespace pellavel.store {

  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Интерфейс для магазина предметов.
  /// </summary>
  public interface IStoreItems{

    /// <summary>
    /// Товар.
    /// </summary>
    /// <value>The goods.</value>
    IGood[] goods { get; }

    /// <summary>
    /// Пакет.
    /// </summary>
    /// <value>The packs.</value>
    IPack[] packs { get; }
  }
}
