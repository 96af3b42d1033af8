/*
 * Supplies a float freeze duration, the kind of value ITarget.OnFreeze takes.
 */
using rpg.game;

namespace rpg.location {
    public interface IFreezer {
        float GetFreezeDuration();
    }
}
