namespace pellavel.behaviordesigner.unity {

  // --------------------------------------- Enums ---------------------------------------

  /// <summary>
  /// Поведенческие типы.
  /// </summary>
  public enum BehaviourType {

    /// <summary>
    /// Метод не используется.
    /// </summary>
    None = 0,



    /// <summary>
    /// Компонент агента.
    /// </summary>
    NavMeshAgent = 1,

    /// <summary>
    /// Компонент рендера.
    /// </summary>
    Renderer = 2,

    /// <summary>
    /// Компонент препятствия.
    /// </summary>
    NavMeshObstacle = 3,

    /// <summary>
    /// Компонент коллайдера.
    /// </summary>
    Collider = 4
  }

}
