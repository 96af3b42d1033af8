/*
 * Settings for one difficulty: float multipliers for enemy health, damage, spawns and XP, healing
 * and prices, a death-loot rule, and flags. The co-op methods take the player count and return the
 * multiplier for that count.
 */
namespace rpg.game {
    public interface IGameDifficulty {
        float enemyHealthMultiplier { get; }
        float enemyDamageMultiplier { get; }
        float enemySpawnMultiplier { get; }
        float healerMultiplier { get; }
        float priceMultiplier { get; }
        float enemyXPMultiplier { get; }
        bool saveBossHP { get; }
        LootWhenDie lootWhenDie { get; }
        bool showGuidePointer { get; }
        bool canBeChanged { get; }

        float GetCoopEnemyHealthMultiplier(int playerCount);
        float GetCoopEnemyDamageMultiplier(int playerCount);
        float GetCoopEnemySpawnMultiplier(int playerCount);
        float GetCoopCrystalDropMultiplier(int playerCount);
    }
}
