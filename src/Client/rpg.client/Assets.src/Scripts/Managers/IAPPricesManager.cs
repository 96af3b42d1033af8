/*
 * Points a serialized MarketPrice at a product id made by prepending a fixed prefix to the given
 * id, and returns that same instance, so each call re-targets it.
 */
using System;
using UnityEngine;
using pellavel;
using pellavel.store;
using pellavel.store.helpers;

namespace rpg
{
    [Serializable]
    public class IAPPrice
    {
        [SerializeField]
        private MarketPrice _IAPPrice;

        public IPrice GetPrice(string id)
        {
            string productID = "com.galrenex.quest_hunter." + id;

            _IAPPrice.SetMarketID(productID);
            return _IAPPrice;
        }
    }
}
