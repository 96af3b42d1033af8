/*
 * On Awake, places a banner for the current full-game sale at _BannerPoint; without server config,
 * null is passed instead.
 */
using UnityEngine;
using UnityEngine.UI;

using pellavel.unity;

namespace rpg.ui
{
	/// <summary>
	/// Покупка полной версии.
	/// </summary>
	public class BuyFullVersionWindow : Window
	{
		[SerializeField]
		private Transform _BannerPoint;

		protected override void Awake()
		{
			base.Awake();

			SaleBanner.CreateSaleBanner(
				App.serverConfigData?.GetCurrentSale(App.ServerConfigData.Sale.SaleType.FullGame),
				_BannerPoint);
		}

		public void BuyFullVersion()
		{

		}
	}
}
