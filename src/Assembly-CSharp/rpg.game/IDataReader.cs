/*
 * Checks whether an id exists and loads its data as type T.
 */
namespace rpg.game {

    public interface IDataReader {
        bool Exist(string id);
        T Load<T>(string id);
    }
}
