namespace pellavel.store {

  // --------------------------------------- Interfaces ---------------------------------------

  /// <summary>
  /// Цена в рыночном эквиваленте.
  /// </summary>
  public interface IMarketPrice: IPrice{

    /// <summary>
    /// Возвращает, доступен ли предмет.
    /// </summary>
    /// <value><c>true</c> if available.</value>
    bool available { get; }

    /// <summary>
    /// Идентификатор магазина.
    /// </summary>
    /// <value>The market I.</value>
    string marketID{ get; }

    /// <summary>
    /// Цена в USD (в центах).
    /// </summary>
    /// <value>The usd cents.</value>
    int usdCents{ get; }

    /// <summary>
    /// Цена с конвертацией.
    /// </summary>
    /// <value>The price.</value>
    float price{ get; }

    /// <summary>
    /// Валюта.
    /// </summary>
    /// <value>The currency.</value>
    string currency{ get; }

    /// <summary>
    /// Цена для отображения.
    /// </summary>
    /// <value>The price string.</value>
    string priceString{ get; }

    /// <summary>
    /// Название.
    /// </summary>
    /// <value>The title.</value>
    string title{ get; }

    /// <summary>
    /// Описание.
    /// </summary>
    /// <value>The description.</value>
    string description{ get; }

    /// <summary>
    /// Задает параметры.
    /// </summary>
    /// <param name="price">Цена.</param>
    /// <param name="currency">Название валюты.</param>
    /// <param name="priceString">Отображаемый вариант цены.</param>
    /// <param name="title">Название.</param>
    /// <param name="description">Описание.</param>
    void Set( float price, string currency, string priceString, string title, string description );

    /// <summary>
    /// Задает доступность товара.
    /// </summary>
    /// <param name="available">Если <c>true</c>, то доступен.</param>
    void SetAvailable( bool available );
  }
}
