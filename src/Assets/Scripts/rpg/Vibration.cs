/*
 * Routes vibration requests to player input: by hero ID to that hero's local player input, or by
 * vibration ID to every assigned input. A hero whose local index is -1 is skipped, as is a null
 * input.
 */
namespace rpg
{
    public static class Vibration
    {
        public static void PlayVibration(Vibrations vibration, string heroID)
        {
            int heroIndex = App.game.GetLocalHeroIndex(heroID);
            if (heroIndex != -1)
            {
                var input = GameInput.GetPlayerInput(heroIndex);
                // The enum member's name is passed as the vibration ID string.
                input?.PlayVibration(vibration.ToString());
            }
        }

        public static void PlayVibrationForAllPlayers(string vibrationID)
        {
            pellavel.PELLAVELExtensions.ForEach(GameInput.assignedPlayerInputs, i => { i?.PlayVibration(vibrationID); });
        }

        public static void StopVibration(string heroID)
        {
            int heroIndex = App.game.GetLocalHeroIndex(heroID);
            if (heroIndex != -1)
            {
                var input = GameInput.GetPlayerInput(heroIndex);
                input?.StopVibration();
            }
        }
    }
}
