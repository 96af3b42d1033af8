/*
 * Looks up objects by loid, checks whether one exists or is deleted, and fetches its typed
 * behavior or GameItem.
 */
using pellavel;
using rpg.gameitem;

namespace rpg.location {
    public interface ILocation {
        ILocationObject GetObject(string loid);
        bool Exist(string loid);
        bool IsDeleted(string loid);
        T GetBehavior<T>(string loid) where T : class;
        T GetGameItem<T>(string loid) where T : GameItem;
    }
}
