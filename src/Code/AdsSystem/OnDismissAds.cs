namespace pellavel.ads {
  /// <summary>
  /// Метод, используеиый рекламной системой, для вызова функции при закрытии рекламы.
  /// </summary>
  public delegate void OnDismissAds();
}
