/*
 * Only the USD cents are serialized. The market ID, the price fields and availability start empty,
 * zero or false and keep those values until their setters are called, so available should be
 * checked before they are shown.
 */
using System;
using UnityEngine;

namespace pellavel.store.helpers {

  /// <summary>
  /// Цена в рыночном эквиваленте: цена в USD задается в редакторе, остальное сообщает магазин платформы.
  /// </summary>
  [Serializable]
  public class MarketPrice: IMarketPrice {

    [SerializeField]
    private int _USDCents;

    public bool available { get; private set; }
    public string marketID { get; private set; }
    public int usdCents { get { return _USDCents; } }
    public float price { get; private set; }
    public string currency { get; private set; }
    public string priceString { get; private set; }
    public string title { get; private set; }
    public string description { get; private set; }

    public void SetMarketID( string marketID ) {
      this.marketID = marketID;
    }

    /// <summary>
    /// Set replaces all five display fields at once and leaves availability and the market ID
    /// unchanged.
    /// </summary>
    public void Set( float price, string currency, string priceString, string title, string description ) {
      this.price = price;
      this.currency = currency;
      this.priceString = priceString;
      this.title = title;
      this.description = description;
    }

    public void SetAvailable( bool available ) {
      this.available = available;
    }
  }
}
