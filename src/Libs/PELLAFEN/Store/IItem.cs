namespace pellavel.store {
  
  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Интерфейс предмета.
  /// </summary>
  public interface IItem {

    /// <summary>
    /// Идентификатор предмета.
    /// </summary>
    /// <value>The I.</value>
    string id{ get; }

    /// <summary>
    /// Заголовок предмета.
    /// </summary>
    /// <value>The title.</value>
    string title{ get; }
  }
}
