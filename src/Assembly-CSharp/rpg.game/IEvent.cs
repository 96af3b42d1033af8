/*
 * An event with a type, a receiver string and a payload object. The payload can be read as string,
 * bool, int, float or any T, or by named parameters, either through an out value or with a
 * default.
 */
namespace rpg.game {
    
    public interface IEvent {
        QHEventType eventType { get; }
        string receiver { get; }
        object data{get;}
        string asString { get; }
        bool asBool { get; }
        int asInt { get; }
        float asFloat { get; }
        T As<T>();
        bool Get<T>(string paramName, out T param);
        T Get<T>(string paramName, T _default);
    }
}	
