namespace pellavel.stat {

  /// <summary>
  /// Интерфейс системы статитистиися.
  /// </summary>
  public interface IStatisticsSystem {

    // --------------------------------------- Statistics System ---------------------------------------

    /// <summary>
    /// Вызывает при поставновке системы на паузу.
    /// </summary>
    /// <param name="pause">Если <c>true</c>, то пауза.</param>
    void OnPause( bool pause);
    
    /// <summary>
    /// Вызывает при ручном закрытии системы.
    /// </summary>
    void OnQuit();



    /// <summary>
    /// Отправляет событие вычисления.
    /// </summary>
    /// <param name="eventName">Название события.</param>
    /// <param name="properties">Свойства события.</param>
    void SendEvent( string eventName, EventPropertyCollection properties );

    /// <summary>
    /// Обнуляет отправку событий на сервер.
    /// </summary>
    void FlushEvents(); // send events immediately
  }
}
