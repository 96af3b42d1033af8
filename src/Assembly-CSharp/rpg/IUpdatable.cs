/*
 * Public update hook taking a float dt, with no needUpdate flag, unlike the internal update
 * interfaces.
 */
namespace rpg {
    public interface IUpdatable {
        void OnUpdate(float dt);
    }
}
