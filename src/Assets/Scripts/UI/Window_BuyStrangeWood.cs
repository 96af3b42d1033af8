using UnityEngine;

namespace rpg.ui
{
    /// <summary>
    /// Оповещение о нехватки предмета чтобы завершить задачу.
    /// </summary>
    public class BuyStrangeWoodWindow : Window
    {
        public void BuyStrangeWood()
        {
            // The purchase itself is handled by App.
            App.PurchaseStrangeWood();
        }
    }
}
