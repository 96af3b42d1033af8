/*
 * Saves typed data under a string id and deletes data by id.
 */
namespace rpg.game {
    public interface IDataWriter {
        void Save<T>(string id, T data);
        void Delete(string id);
    }
}
