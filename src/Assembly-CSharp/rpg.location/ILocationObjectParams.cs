/*
 * Named parameter lookup: a presence check, an out-style get, or a get with a default.
 */
namespace rpg.location {

    public interface ILocationObjectParams {
        bool Has(string paramName);
        bool Get<T>(string paramName, out T param);
        T Get<T>(string paramName, T _default);
    }
}
