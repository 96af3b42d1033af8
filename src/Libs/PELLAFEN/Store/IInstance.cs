namespace pellavel.store {
  
  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Экземпляр.
  /// </summary>
  public interface IInstance {

    /// <summary>
    /// ID экземпляра.
    /// </summary>
    /// <value>The instance I.</value>
    string instanceID{ get; }
  }
}
