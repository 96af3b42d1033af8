/*
 * Holds named event parameters as string-to-object pairs and reads them back typed, falling back
 * to a default when a name is absent or its value has another type.
 */
using System.Collections.Generic;

namespace rpg.game
{
	public class EventParams
	{
		private Dictionary<string, object> m_params;

        public EventParams()
        {
            m_params = new Dictionary<string, object>();
        }
		
		/// <summary>
		/// Keeps the given dictionary itself rather than a copy, so later Set calls also write into
		/// the caller's dictionary.
		/// </summary>
		public EventParams(Dictionary<string, object> _params)
		{
			m_params = _params;
		}

        public bool Get<T>(string paramName, out T param)
        {
            object value;

            if (m_params.TryGetValue(paramName, out value))
            {
                // For a reference type T, a key stored as null counts as found and yields null, so
                // the defaulting overload below returns null rather than its fallback.
                if ((value == null) || (value is T))
                {
                    param = (T)value;
                    return true;
                }
            }

            param = default(T);

            return false;
        }

        public T Get<T>(string paramName, T _default)
        {
            T param;

            if (!Get<T>(paramName, out param))
            {
                return _default;
            }

            return param;
        }

        public void Set(string paramName, object param)
        {
            m_params[paramName] = param;
        }
    }
}
