namespace pellavel.ads {
  /// <summary>
  /// Интерфейс для реламы с вознаграждением.
  /// </summary>
  internal interface IRewardedVideoAdSystem {
    /// <summary>
    /// Инициализирует рекламную систему.
    /// </summary>
    /// <param name="dismissCallback">Функция для вызова при закрытии рекламы.</param>
    /// <param name="testMode">Если <c>true</c> - включен режим тестирования.</param>
    /// <param name="enableLogging">Если <c>true</c> - включво логгирование рекламной системы.</param>
    void Init( OnDismissAds dismissCallback, bool testMode, bool enableLogging );

    /// <summary>
    /// Возвращает, выполнен ли просмотр рекламы для получения награды.
    /// </summary>
    /// <value><c>true</c> если onVideo = true.</value>
    bool onVideo { get; }

    /// <summary>
    /// Проверяет, доступно ли видео для награды.
    /// </summary>
    /// <returns><c>true</c> если видро доступно.</returns>
    /// <param name="reward">Награда.</param>
    bool IsVideoAvailable( string reward );

    /// <summary>
    /// Получить награду.
    /// </summary>
    /// <returns>Количество награды.</returns>
    /// <param name="reward">Награда.</param>
    int GetVideoReward( string reward );

    /// <summary>
    /// Сбрасывает награду.
    /// </summary>
    /// <param name="reward">Награда.</param>
    void DropVideoReward( string reward );

    /// <summary>
    /// Получает название награды.
    /// </summary>
    /// <returns>Название награды.</returns>
    /// <param name="reward">Название награды.</param>
    string GetVideoRewardCurrencyName( string reward );

    /// <summary>
    /// Получает количество награды.
    /// </summary>
    /// <returns>Количество награды.</returns>
    /// <param name="reward">Название награды.</param>
    int GetVideoRewardAmount( string reward );

    /// <summary>
    /// Показывает рекламу с вознаграждением.
    /// </summary>
    /// <returns><c>true</c>, если реклама показалась.</returns>
    /// <param name="reward">Награда.</param>
    bool ShowRewardedVideo( string reward );

    /// <summary>
    /// Ручное обновление.
    /// </summary>
    void ManualUpdate();

  }
}
