/*
 * Reflection helpers: an enum test that accepts null, and the public instance fields of a type.
 */
using System;
using System.Reflection;

namespace pellavel
{
	public static class Reflection
	{
		public static bool IsEnum(this Type type)
		{
			return type != null && type.IsEnum;
		}

		public static FieldInfo[] GetFields(Type type)
		{
			return type.GetFields(BindingFlags.Public | BindingFlags.Instance);
		}
	}
}
