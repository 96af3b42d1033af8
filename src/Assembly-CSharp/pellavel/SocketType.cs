namespace pellavel {
  /// <summary>
  /// Тип поддерживаемых соцсетевых платформ.
  /// </summary>
  public enum SocialNetworkType {
    /// <summary>
    /// None is 0, so an unset SocialNetworkType field means None.
    /// </summary>
    None = 0,
    Steam = 1,
    XboxLive = 2,
    PSN = 3
  }
}
