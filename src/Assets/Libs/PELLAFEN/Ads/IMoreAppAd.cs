namespace pellavel.ads {
  /// <summary>
  /// Интерфейс реламы перехода по приложениям.
  /// </summary>
  internal interface IMoreAppAd {
    /// <summary>
    /// Инициализирует рекламную систему.
    /// </summary>
    /// <param name="dismissCallback">Функция для вызова при закрытии рекламы.</param>
    /// <param name="testMode">Если <c>true</c> - включен режим тестирования.</param>
    /// <param name="enableLogging">Если <c>true</c> - включво логгирование рекламной системы.</param>
    void Init( OnDismissAds dismissCallback, bool testMode, bool enableLogging );

    /// <summary>
    /// Получить количество показов рекламы перехода по приложениям.
    /// </summary>
    /// <returns>The amount of.</returns>
    /// <param name="adPlace">Ключ для макета для показа рекламы.</param>
    int GetMoreAppBadges( string adPlace );

    /// <summary>
    /// Возвращает, доступны ли внешние приложения для показа рекламы.
    /// </summary>
    /// <returns><c>true</c>, если доступны внешние приложения для показа рекламы.</returns>
    /// <param name="adPlace">Ключ для макета для показа рекламы.</param>
    bool MoreAppAvailableWhenZero( string adPlace );

    /// <summary>
    /// Загружает рекламу перехода по приложениям.
    /// </summary>
    /// <returns><c>true</c>, если загрузка произведена.</returns>
    /// <param name="adPlace">Ключ для макета для показа рекламы.</param>
    bool LoadMoreApp( string adPlace );

    /// <summary>
    /// Показывает рекламу перехода по приложениям.
    /// </summary>
    /// <returns><c>true</c>, если показ завершен.</returns>
    /// <param name="adPlace">Ключ для макета для показа рекламы.</param>
    bool ShowMoreApp( string adPlace );

  }
}
