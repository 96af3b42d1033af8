/*
 * One location object: its loid, game item, behavior and behavior type, active flag and transform.
 */
using rpg.gameitem;
using rpg.game;

namespace rpg.location {
    public interface ILocationObject {
        string loid { get; }
        GameItem gameItem { get; }
        Behavior behavior { get; }
        BehaviorType behaviorType { get; }
        bool active { get; }
        ITransformation transform { get; }
    }
}
