/*
 * Difficulty levels Easy (1) through Madness (4), with None as the zero default.
 */
namespace rpg.game {
    public enum GameDifficulty {
        None = 0,
        Easy,
        Normal,
        Hard,
        Madness
    }
}
