namespace pellavel.ads {
  /// <summary>
  /// Интерфейс рекламной системы.
  /// </summary>
  internal interface IAdSystem {
    /// <summary>
    /// Инициализирует рекламную систему.
    /// </summary>
    /// <param name="dismissCallback">Функция для вызова при закрытии рекламы.</param>
    /// <param name="testMode">Если <c>true</c> - включен режим тестирования.</param>
    /// <param name="enableLogging">Если <c>true</c> - включво логгирование рекламной системы.</param>
    void Init( OnDismissAds dismissCallback, bool testMode, bool enableLogging );

    /// <summary>
    /// Загружает рекламу.
    /// </summary>
    /// <returns><c>true</c>, если загрузка произведена.</returns>
    /// <param name="adPlace">Ключ для макета для показа рекламы.</param>
    bool LoadAd( string adPlace );

    /// <summary>
    /// Показывает рекламу.
    /// </summary>
    /// <returns><c>true</c>, если показ произведен.</returns>
    /// <param name="adPlace">Ключ для макета для показа рекламы.</param>
    bool ShowAd( string adPlace );
  }
}
