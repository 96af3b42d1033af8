/*
 * Attaches a text to an enum member, which GetStringValue reads back.
 */
using System;

namespace pellavel
{
	[AttributeUsage(AttributeTargets.Field)]
	public class StringEnumAttribute : Attribute
	{
		public string value { get; private set; }

		public StringEnumAttribute(string value)
		{
			this.value = value;
		}
	}
}
