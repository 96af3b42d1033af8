/*
 * Converts any T to a stored form of type ST and back.
 */
namespace rpg.game {

    public interface IDataSerializer<ST> {
        ST Serialize<T>(T data);
        T Deserialize<T>(ST data);
    }
}
