/*
 * Loot rule on death, exposed per difficulty through IGameDifficulty.lootWhenDie: Keep, Drop or
 * Lose.
 */
namespace rpg.game {
    public enum LootWhenDie {
        Keep,
        Drop,
        Lose
    }
}
