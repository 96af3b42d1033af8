using System;

namespace pellavel.social {
  /// <summary>
  /// Интерфейс для внешней социальной платформы.
  /// </summary>
  public interface ISocialProvider {

    // --------------------- Properties ---------------------

    /// <summary>
    /// Возвращает <c>true</c> если внещняя платформа авторизовала пользователя.
    /// </summary>
    /// <value><c>true</c> если авторизована</value>
    bool authenticated{ get; }

    /// <summary>
    /// Возвращает профиль текущего пользователя.
    /// </summary>
    /// <value>The profile.</value>
    IUserProfile profile{ get; }

    /// <summary>
    /// Возвращает друзей текущего пользователя.
    /// </summary>
    /// <value>The friends.</value>
    IUserProfile[] friends{ get; }

    // ------------------ Common methods --------------------

    /// <summary>
    /// Инициализирует социальную сеть.
    /// </summary>
    /// <param name="achievements">Параметры достижений.</param>
    /// <param name="leaderboardParams">Параметры таблицы рекордов.</param>
    /// <param name="param">Параметры настроек.</param>
    /// <param name="state">Состояние сохранения.</param>
    void Init( IAchievementParams[] achievements, ILeaderboardParams[] leaderboardParams, object param, object state );

    /// <summary>
    /// Возвращает текущее состояние профиля.
    /// </summary>
    /// <returns>The state.</returns>
    object GetState();

    /// <summary>
    /// Выполняет авторизацию пользователя на платформе.
    /// </summary>
    /// <param name="handler">Handler to call on completition.</param>
    void Authenticate( Action<string> handler);

    /// <summary>
    /// Загружает друзей текущего пользователя с платформы.
    /// </summary>
    /// <param name="handler">Handler to call on completition.</param>
    void LoadFriends( Action<string> handler);

    /// <summary>
    /// Загружает настройки достижений для текущего пользователя.
    /// </summary>
    /// <param name="ids">IDs of achievement to load. Passing null equlas to request all.</param>
    /// <param name="handler"> Handler to call on completition.</param>
    void LoadAchievements( string[] ids, Action<IAchievement[],string> handler );

    /// <summary>
    /// Загружает рекорды для текущего пользователя.
    /// </summary>
    /// <param name="id">ID of score to load.</param>
    /// <param name="handler">Handler to call on completition.</param>
    void LoadLeaderboard( string id, Action<ILeaderboard,string> handler );

    /// <summary>
    /// Отправляет результат достижения.
    /// </summary>
    /// <param name="id">ID of achievement.</param>
    /// <param name="percent">Percent completed, pass 0.0 to just reveal achievement.</param>
    /// <param name="currentValue">Current value to stats.</param>
    /// <param name="handler">Handler to call on completition.</param>
    void SubmitAchievement( string id, double percent, double currentValue, Action<string> handler );

    /// <summary>
    /// Отправляет результат таблицы рекордов.
    /// </summary>
    /// <param name="id">ID of score.</param>
    /// <param name="value">Value to submit.</param>
    /// <param name="handler">Handler to call on completition.</param>
    void SubmitLeaderboard( string id, long value, Action<string> handler );

    /// <summary>
    /// Выводит на экран таблицу достижений.
    /// </summary>
    void ShowAchievementsUI();

    /// <summary>
    /// Выводит на экран таблицу рекордов.
    /// </summary>
    void ShowLeaderboardUI();

    /// <summary>
    /// Вызывает обновлние разнообразных очередей.
    /// </summary>
    void Update();

    /// <summary>
    /// Сбрасывает все состояние на диск.
    /// </summary>
    void Flush();


  }
}
