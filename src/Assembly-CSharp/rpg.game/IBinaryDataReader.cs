/*
 * Checks for and loads raw byte arrays stored under a string id.
 */
namespace rpg.game {

    public interface IBinaryDataReader {
        bool Exist(string id);
        byte[] Load(string id);
    }
}
