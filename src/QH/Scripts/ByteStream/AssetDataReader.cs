/*
 * Reads text assets from resources as strings or bytes. Each id is joined to a subpath, optionally
 * rewritten by a caller-supplied function, then loaded through ResourceHelper.Load. Nothing is
 * cached: every call loads again, and Exist loads the whole asset just to test for it. An empty or
 * null id gives null from every reader.
 */
using UnityEngine;
using System.IO;
using pellavel.unity;
using System;

namespace rpg.game
{
    /// <summary>
    /// This class reads data stored as text assets in resources
    /// </summary>
    public class AssetDataReader : IDataReader, IBinaryDataReader
    {
        private Func<string, string> m_pathModifier;

        private string m_subpath = "";
        
        public AssetDataReader(string subpath = "", Func<string, string> pathModifier = null)
        {
            m_subpath = subpath;
            m_pathModifier = pathModifier;            
        }

        TextAsset LoadAsset(string id)
        {
            if (string.IsNullOrEmpty(id))
            {                
                return null;
            }
            
            // With an empty subpath Path.Combine returns id unchanged; e.g. "Data" and "items"
            // give "Data" + the platform's separator + "items".
            var p = Path.Combine(m_subpath, id);

            if (m_pathModifier != null)
            {
                // The modifier sees the combined path, not the bare id.
                p = m_pathModifier(p);
            }

            return ResourceHelper.Load<TextAsset>(p, false);            
        }

        public bool Exist(string id)
        {
            return LoadAsset(id) != null;
        }

        public T Load<T>(string id)
        {
            // Only string is supported; any other T throws NotSupportedException.
            if (typeof(T) == typeof(string))
            {
                return (T)(object)LoadString(id);
            }
            else
            {
                throw new System.NotSupportedException();
            }
        }

        public string LoadString(string id)
        {
            var data = LoadAsset(id);
            // A missing asset gives null.
            return (data != null) ? data.text : null;
        }

        public byte[] Load(string id)
        {
            var data = LoadAsset(id);
            // Unity's object-to-bool conversion is false for a missing or destroyed asset, so that
            // case returns null.
            return data ? data.bytes : null;
        }
    }
}
