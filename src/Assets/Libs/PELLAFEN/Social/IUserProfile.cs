using System.Collections.Generic;

namespace pellavel.social {
  /// <summary>
  /// Интерфейс профиля пользователя.
  /// </summary>
  public interface IUserProfile {

    /// <summary>
    /// Идентификатор пользователя.
    /// </summary>
    /// <value>The I.</value>
    string id{ get; }

    /// <summary>
    /// Игровое название пользователя.
    /// </summary>
    /// <value>The name.</value>
    string name{ get; }

    /// <summary>
    /// Возвращает рекорд для лидерборда.
    /// </summary>
    /// <returns>The score.</returns>
    /// <param name="leaderboardID">Leaderboard I.</param>
    long GetScore( string leaderboardID );

    /// <summary>
    /// Возвращает результаты пользователя для всех таблиц результатов.
    /// </summary>
    /// <returns>The scores.</returns>
    Dictionary<string, long> GetScores();
  }

}
