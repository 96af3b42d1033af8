/*
 * Gives the text that StringEnumAttribute puts on an enum member, or null when the member has
 * none, and caches each answer, null included, under a lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace pellavel
{
	public static class StringEnum
	{
		private static readonly Dictionary<Enum, string> m_values = new Dictionary<Enum, string>();

		public static string GetStringValue(this Enum value)
		{
			if (value == null)
				return null;
			lock (m_values)
			{
				string result;
				if (m_values.TryGetValue(value, out result))
					return result;
				// A value that matches no named member, such as a combination of flags, finds no
				// field and gives null.
				var field = value.GetType().GetField(value.ToString(), BindingFlags.Public | BindingFlags.Static);
				var attr = field != null ? field.GetCustomAttribute<StringEnumAttribute>(false) : null;
				result = attr != null ? attr.value : null;
				m_values[value] = result;
				return result;
			}
		}
	}
}
