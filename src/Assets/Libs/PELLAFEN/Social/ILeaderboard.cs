namespace pellavel.social {
  /// <summary>
  /// Интерфейс для таблицы рекордов.
  /// </summary>
  public interface ILeaderboard: ILeaderboardParams {

    /// <summary>
    /// Идентификатор игрока.
    /// </summary>
    /// <value>The user I.</value>
    string userID{ get; }

    /// <summary>
    /// Значение таблицы результатов.
    /// </summary>
    /// <value>The value.</value>
    long value { get; }

    /// <summary>
    /// Результат для системного лидерборда.
    /// </summary>
    /// <value>The platform specific I.</value>
    object platformSpecificID{ get; }
  }

  /// <summary>
  /// Интерфейс параметров, для описания лидерборда.
  /// </summary>
  public interface ILeaderboardParams {

    /// <summary>
    /// Игровой идентификатор лидерборда.
    /// </summary>
    /// <value>The game I.</value>
    string gameID{ get; }

    /// <summary>
    /// Идентификатор лидерборда на внешней платформе.
    /// </summary>
    /// <value>The platform I.</value>
    string platformID{ get; }

    /// <summary>
    /// Заголовок лидерборда.
    /// </summary>
    /// <value>The title.</value>
    string title{ get; }

    /// <summary>
    /// Описание лидерборда.
    /// </summary>
    /// <value>The description.</value>
    string description{ get; }
  }

}
