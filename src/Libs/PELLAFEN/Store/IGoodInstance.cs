namespace pellavel.store {

  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Экземпляр товара.
  /// </summary>
  public interface IGoodInstance: IGood, IInstance {
  }
}
