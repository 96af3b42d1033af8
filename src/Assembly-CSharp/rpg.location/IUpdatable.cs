/*
 * Internal update contract with a needUpdate flag, separate from rpg.IUpdatable.
 */
namespace rpg.location {
    internal interface IUpdatable {
        bool needUpdate { get; }
        void Update(float dt);
    }
}
