/*
 * Stores named parameters for a behavior's initialization as plain objects and converts them on
 * read through Serializer.GetSerializedParam. A missing name or a failed conversion makes Get
 * report false with default(T); the overload taking a default returns that default instead. Set
 * overwrites any earlier value of the same name.
 */
using System.Collections.Generic;
using pellavel;

namespace rpg.location
{
    public class LocationObjectParams : ILocationObjectParams
    {
        private Dictionary<string, object>  param { get; set; }

        public LocationObjectParams()
        {
            param = new Dictionary<string, object>();
        }
        
        public bool Has(string paramName)
        {
            return param.ContainsKey(paramName);
        }
        public bool Get<T>(string paramName, out T param)
        {
            object serialized;
            if (this.param.TryGetValue(paramName, out serialized) == true && Serializer.GetSerializedParam<T>(serialized, out param))
                return true;
                
            param = default(T);
            return false;
        }
        public T Get<T>(string paramName, T _default)
        {
            T t;
            return Get<T>(paramName, out t) == false ? _default : t;
        }
        public static implicit operator bool(LocationObjectParams r)
        {
            return r != null;
        }

        public int paramCount { get { return param.Count; } }
        public void Set(string paramName, object param)
        {
            this.param[paramName] = param;
        }
    }
}
