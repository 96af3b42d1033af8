/*
 * Derives a coarse game state on each Update call and pushes rich presence through SteamHelper
 * only when that state changes. No game means Menu, a location map means Map, and anything else
 * means Location; Update never chooses None or Final.
 */
using pellavel;
using pellavel.unity;

namespace rpg
{
    public static class RichPresence
    {
        private enum GameState
        {
            None = 0,
            Menu,
            Location,
            Map,
            Final
        }

        /// <summary>
        /// Starts as None, so the first Update always pushes a status.
        /// </summary>
        private static GameState m_currentState;

        public static void Init()
        {
        }

        public static void Update()
        {
            
            GameState nextState;

            var game = App.game;
            if (game == null)
                nextState = GameState.Menu;
            else if (game.currentLocationMap)
                    nextState = GameState.Map;
            else
                nextState = GameState.Location;

            // Skipping unchanged states avoids resending the same values on every call.
            if (m_currentState == nextState)
                return;

            m_currentState = nextState;
            switch (nextState)
            {
                case GameState.None:
                case GameState.Final:
                default:
                    break;
                case GameState.Menu:
                    SetStatus("#on_menu");
                    break;
                case GameState.Location:
                    // The hero level and the localized location name are set as key-value pairs
                    // before the status key that refers to them.
                    SetPair("hero_level", game.firstHero.level.ToString());
                    SetPair("location", Localization.GetSubstitution(game.currentLocationID));
                    SetStatus("#on_location");
                    break;
                case GameState.Map:
                    SetPair("hero_level", game.firstHero.level.ToString());
                    SetStatus("#on_map");
                    break;
            }
        }

        private static void SetPair(string key, string value)
        {
            SteamHelper.SetRichPresence(key, value);
        }

        private static void SetStatus(string status)
        {
            SteamHelper.SetRichPresence_Status(status);
        }
    }
}
