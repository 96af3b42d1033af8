/*
 * Holds one named value for a statistics event, tagged with its type. Each constructor overload
 * stores its value in the matching field and sets valueType, and the other fields keep their
 * defaults. Readers switch on valueType to pick the right getter, or call GetValueAsString for a
 * text form.
 */
using System;

namespace pellavel.stat
{
    /// <summary>
    /// Represents a property for the statistic event
    /// </summary>
    public class EventProperty
    {
        public enum ValueType
        {
            None = 0,
            String,
            Float,
            Int,
            Bool
        }
        public EventProperty(string propertyName, string value)
        {
            m_name = propertyName;
            m_stringValue = value;
            m_valueType = ValueType.String;
        }

        public EventProperty(string propertyName, float value)
        {
            m_name = propertyName;
            m_floatValue = value;
            m_valueType = ValueType.Float;
        }

        public EventProperty(string propertyName, Int32 value)
        {
            m_name = propertyName;
            m_intValue = value;
            m_valueType = ValueType.Int;
        }

        public EventProperty(string propertyName, bool value)
        {
            m_name = propertyName;
            m_boolValue = value;
            m_valueType = ValueType.Bool;
        }

        public string name
        {
            get { return m_name; }
        }

        public ValueType valueType
        {
            get { return m_valueType; }
        }

        public string stringValue
        {
            get { return m_stringValue; }
        }

        public float floatValue
        {
            get { return m_floatValue; }
        }

        public Int32 intValue
        {
            get { return m_intValue; }
        }

        public bool boolValue
        {
            get { return m_boolValue; }
        }

        /// <summary>
        /// Float and int use the current culture's default formatting, and bool gives True or
        /// False. None, which no constructor sets, yields an empty string.
        /// </summary>
        public string GetValueAsString()
        {
            switch (m_valueType)
            {
                case ValueType.String:
                    return m_stringValue;
                case ValueType.Float:
                    return m_floatValue.ToString();
                case ValueType.Int:
                    return m_intValue.ToString();
                case ValueType.Bool:
                    return m_boolValue.ToString();
                default:
                    return "";
            }
        }

        private string m_name;
        /// <summary>
        /// Starts empty so that stringValue on a non-string property returns an empty string rather
        /// than null.
        /// </summary>
        private string m_stringValue = "";
        private float m_floatValue;
        private Int32 m_intValue;
        private bool m_boolValue;
        private ValueType m_valueType;
    }
}
