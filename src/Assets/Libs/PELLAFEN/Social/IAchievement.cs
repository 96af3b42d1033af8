namespace pellavel.social {
  /// <summary>
  /// Типы статистического достижения.
  /// </summary>
  public enum AchievementStatType {
    /// <summary>
    /// Int is 0, so an unset statType field defaults to Int.
    /// </summary>
    Int = 0, 
    /// <summary>
    /// value and currentValue are double for both stat types, so this member does not change how
    /// they are stored.
    /// </summary>
    Float = 1
  }

  /// <summary>
  /// Интерфейс для социальных достижений.
  /// </summary>
  public interface IAchievement: IAchievementParams {

    /// <summary>
    /// Если <c>true</c> - то достижение выполнено.
    /// </summary>
    /// <value><c>true</c> если достижение выполнено.</value>
    bool achieved{ get; }

    /// <summary>
    /// Процентный показатель завершения.
    /// </summary>
    /// <value>The percent completed.</value>
    double percentCompleted { get; }

    /// <summary>
    /// Тукущее значение параметра достижения.
    /// </summary>
    /// <value>The current value.</value>
    double currentValue { get; }
  }

  /// <summary>
  /// Интерфейс параметров для описания достижения.
  /// </summary>
  public interface IAchievementParams {

    /// <summary>
    /// Идентификатор достижения, иопользуемый внутри игры.
    /// </summary>
    /// <value>The game I.</value>
    string gameID{ get; }

    /// <summary>
    /// Идентификатор достижения, используемый на внешней платформе.
    /// </summary>
    /// <value>The platform I.</value>
    string platformID{ get; }

    /// <summary>
    /// Значение для отображения для выполненного достижения.
    /// </summary>
    /// <value>The value.</value>
    double value{ get; }

    /// <summary>
    /// Заголовок достижения.
    /// </summary>
    /// <value>The title.</value>
    string title{ get; }

    /// <summary>
    /// Описание достижения.
    /// </summary>
    /// <value>The description.</value>
    string description{ get; }

    /// <summary>
    /// Тип для статистики достижений.
    /// </summary>
    /// <value>The type of the stat.</value>
    AchievementStatType statType { get; }

    /// <summary>
    /// Идентификатор статистики, для отправки результата.
    /// </summary>
    /// <value>The stat I.</value>
    string statID{ get; }
  }

}
