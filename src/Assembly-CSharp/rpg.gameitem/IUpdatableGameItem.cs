/*
 * Internal contract: a needUpdate flag plus an Update method that takes a float dt.
 */
using pellavel;
using rpg.gameitem;
using rpg.game;

namespace rpg.gameitem {
    internal interface IUpdatableGameItem {
        bool needUpdate { get; }
        void Update(float dt);
    }
}
