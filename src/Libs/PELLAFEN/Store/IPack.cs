namespace pellavel.store {

  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Интерфейс для пакета.
  /// </summary>
  public interface IPack: IItem{

    /// <summary>
    /// Время жизни.
    /// </summary>
    /// <value><c>true</c> if lifetime.</value>
    bool lifetime { get; }

    /// <summary>
    /// Пакет предметов.
    /// </summary>
    /// <value>The item packs.</value>
    IItemPack[] itemPacks { get; }

    /// <summary>
    /// Цена.
    /// </summary>
    /// <value>The price.</value>
    IPrice price { get; }
  }
}
