/*
 * Keeps a place string set from the UI and passes it to GameHelpers.OpenRateUs when the rate
 * action fires.
 */
namespace rpg.ui
{
    public class RateUsWindow : Window
    {
        public string place { get; set; }

        public void UI_SetPlace(string place)
        {
            this.place = place;
        }

        public void UI_RateUs()
        {
            GameHelpers.OpenRateUs(place);
        }
    }
}
