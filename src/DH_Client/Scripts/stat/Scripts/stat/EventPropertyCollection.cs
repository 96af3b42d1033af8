/*
 * Builds the property set of one statistics event: typed values go into properties and named
 * nested collections into subproperties, both keyed by name. Every addition passes through
 * CheckName, which keeps names unique across both maps, so the first entry under a name wins and
 * later ones are logged and dropped. The properties and subproperties getters hand out the
 * dictionaries directly.
 */
using System;
using System.Collections.Generic;

namespace pellavel.stat
{
    public class EventPropertyCollection
    {
        private Dictionary<string, EventProperty> m_properties = new Dictionary<string, EventProperty>();
        private Dictionary<string, EventPropertyCollection> m_subproperties = new Dictionary<string, EventPropertyCollection>();

        public void AddProperty(string propertyName, string value)
        {
            // String values must also be non-empty, so an empty string is skipped without a log,
            // while numeric and bool values are always kept.
            if (!string.IsNullOrEmpty(propertyName) && !string.IsNullOrEmpty(value))
            {
                Add(new EventProperty(propertyName, value));
            }
        }

        public void AddProperty(string propertyName, Int32 value)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                Add(new EventProperty(propertyName, value));
            }
        }

        public void AddProperty(string propertyName, float value)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                Add(new EventProperty(propertyName, value));
            }
        }

        public void AddProperty(string propertyName, bool value)
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                Add(new EventProperty(propertyName, value));
            }
        }

        /// <summary>
        /// The collection itself is not checked, so a null sub can be stored under a valid name.
        /// </summary>
        public void AddSubproperties(string name, EventPropertyCollection sub)
        {
            if (!CheckName(name))
            {
                return;
            }
            m_subproperties.Add(name, sub);
        }

        public Dictionary<string, EventProperty> properties
        {
            get { return m_properties; }
        }

        public Dictionary<string, EventPropertyCollection> subproperties
        {
            get { return m_subproperties; }
        }

        private void Add(EventProperty ep)
        {
            if (!CheckName(ep.name))
            {
                return;
            }

            m_properties.Add(ep.name, ep);
        }

        /// <summary>
        /// Rejects empty names silently and duplicates with a logged error. A name used for a
        /// property cannot be reused for a subcollection, or the reverse.
        /// </summary>
        private bool CheckName(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            if (m_properties.ContainsKey(name))
            {
                LOG.Error("stat: properties " + name + " already exists");
                return false;
            }
            if (m_subproperties.ContainsKey(name))
            {
                LOG.Error("stat: subproperties " + name + " already exists");
                return false;
            }
            return true;
        }
    }
}
